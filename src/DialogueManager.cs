using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battle banter: at moments of the battle a character may speak a GSDialogue line of the right type
/// (a battle cry and its comeback, an insult and its comeback, thanks and welcome, wounded, idle,
/// transition comments), shown one after another in the speech text, each for a while. Sits in the
/// battle scene; Get is null elsewhere.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public Text m_SpeechText;
    public float m_LineDuration = 2.5f;
    public float m_BanterChance = 0.3f;

    static DialogueManager s_Instance;

    readonly Queue<string> m_Lines = new Queue<string>();
    float m_LineTime;
    float m_TimeLeft;
    bool m_Hidden;

    public static DialogueManager Get()
    {
        return s_Instance;
    }

    void Awake()
    {
        s_Instance = this;
        m_LineTime = m_LineDuration;
    }

    void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
    }

    /// <summary>
    /// Queues a line of the type for the speaker (about the other character, if any); false when the
    /// speaker is gone or has no such line.
    /// </summary>
    bool Say(BattleCharacter speaker, BattleCharacter about, GSDialogue.DialogueType type)
    {
        if (speaker == null || speaker.character.isDead)
        {
            return false;
        }
        List<GSDialogue> options = GSDialogue.GetCharacterDialogueOptions(speaker, about, type);
        if (options.Count == 0)
        {
            return false;
        }
        m_Lines.Enqueue(options[Random.Range(0, options.Count)].m_LocalizedText);
        return true;
    }

    static BattleCharacter AnyLiving(bool heroTeam, BattleCharacter except)
    {
        List<BattleCharacter> all = BattleManager.GetAllCurrentCharacters();
        List<BattleCharacter> team = all == null ? new List<BattleCharacter>() : all.FindAll(c => c.isHeroTeam == heroTeam && c != except && !c.character.isDead);
        return team.Count == 0 ? null : team[Random.Range(0, team.Count)];
    }

    bool Chance()
    {
        return Random.value < m_BanterChance;
    }

    void Show()
    {
        m_SpeechText.gameObject.SetActive(!m_Hidden && m_TimeLeft > 0f);
    }

    public void BattleStarting()
    {
        BattleCharacter hero = AnyLiving(true, null);
        if (Say(hero, null, GSDialogue.DialogueType.BattleCry))
        {
            Say(AnyLiving(false, null), hero, GSDialogue.DialogueType.BattleCryComeback);
        }
    }

    /// <summary>
    /// A comment and its answer while the heroes move on, the pair fitting in the move's duration.
    /// </summary>
    public void TransitionStarting(float duration)
    {
        BattleCharacter hero = AnyLiving(true, null);
        if (Say(hero, null, GSDialogue.DialogueType.TransitionComment))
        {
            Say(AnyLiving(true, hero), hero, GSDialogue.DialogueType.TransitionResponse);
            m_LineTime = Mathf.Min(m_LineDuration, duration / m_Lines.Count);
        }
    }

    public void TurnStarting()
    {
        m_LineTime = m_LineDuration;
        if (Chance())
        {
            Say(BattleManager.GetActiveCharacter(), null, GSDialogue.DialogueType.Idle);
        }
    }

    /// <summary>
    /// Talk stops while a skill plays.
    /// </summary>
    public void ActionStarting()
    {
        m_Lines.Clear();
        m_TimeLeft = 0f;
        Show();
    }

    public void CharacterWounded(BattleCharacter wounded)
    {
        Say(wounded, null, GSDialogue.DialogueType.Wounded);
    }

    public void OffensiveActionFinished(BattleCharacter attacker, BattleCharacter target)
    {
        if (Chance() && Say(attacker, target, GSDialogue.DialogueType.Insult))
        {
            Say(target, attacker, GSDialogue.DialogueType.Comeback);
        }
    }

    public void DefensiveActionFinished(BattleCharacter actor, BattleCharacter target)
    {
        if (actor != target && Chance() && Say(target, actor, GSDialogue.DialogueType.ThankYou))
        {
            Say(actor, target, GSDialogue.DialogueType.YoureWelcome);
        }
    }

    public void Hide()
    {
        m_Hidden = true;
        Show();
    }

    public void UnHide()
    {
        m_Hidden = false;
        Show();
    }

    void Update()
    {
        m_TimeLeft -= Time.deltaTime;
        if (m_TimeLeft <= 0f && m_Lines.Count > 0)
        {
            m_SpeechText.text = m_Lines.Dequeue();
            m_TimeLeft = m_LineTime;
        }
        Show();
    }
}
