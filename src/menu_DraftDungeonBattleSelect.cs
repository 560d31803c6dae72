using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The draft dungeon pick in battle: offers heroes from the draft pool; the one the player picks
/// joins the team (filling an empty place before the battle, or taking a fallen hero's place).
/// The menu hides itself once a hero is picked, which the battle waits for.
/// </summary>
public class menu_DraftDungeonBattleSelect : MonoBehaviour
{
    [SerializeField] GameObject m_ChoiceTemplate;
    [SerializeField] Transform m_ChoiceList;
    [SerializeField] Text m_TxtTitle;
    [SerializeField] int m_ChoiceCount = 3;

    List<GameObject> m_Choices = new List<GameObject>();

    /// <summary>
    /// The picked hero is added to drafted and taken out of draftList.
    /// </summary>
    public void DraftForCharacterSetup(List<Character> drafted, List<Character> draftList)
    {
        m_TxtTitle.text = string.Empty;
        Show(draftList, c => drafted.Add(c));
    }

    public void ReplaceDeadCharacter(BattleCharacter dead, List<Character> draftList)
    {
        m_TxtTitle.text = dead.character.localizedDisplayName;
        Show(draftList, c =>
        {
            CharManager chars = BattleManager.Instance().characterManager;
            chars.removeHero(dead.character);
            chars.setupHero(c, BattleManager.Instance().map, dead.teamIndex);
        });
    }

    void Show(List<Character> draftList, System.Action<Character> onPicked)
    {
        foreach (GameObject choice in m_Choices)
            Destroy(choice);
        m_Choices.Clear();
        m_ChoiceTemplate.SetActive(false);
        // Shown first: a choice's parts are found only while it is active.
        gameObject.SetActive(true);

        foreach (Character c in draftList.OrderBy(x => Random.value).Take(m_ChoiceCount).ToList())
        {
            GameObject choice = Instantiate(m_ChoiceTemplate, m_ChoiceList);
            choice.SetActive(true);
            choice.GetComponentInChildren<Text>().text = c.localizedDisplayName;
            choice.GetComponentInChildren<SpriteSwapper>().SetSprite(c.image);
            Character picked = c;
            choice.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
                draftList.Remove(picked);
                DraftDungeonManager.Instance.DraftCharacter(picked);
                onPicked(picked);
                gameObject.SetActive(false);
            });
            m_Choices.Add(choice);
        }
    }
}
