/*
 * Turns a hero's experience total into a level and a fill fraction, and can animate that total
 * through a gain. Both entry methods store the hero and a starting total. Update then moves the
 * shown total toward the end each frame. Show turns any total into level and fill. One of the
 * entry methods must run first, because Show reads the stored hero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's level bar. ShowExp shows the hero as it was before a pending gain; ShowExpGainAnimated
/// runs the bar up through that gain, reporting each level reached and the end. The level is
/// capped at the hero's max level, where the bar stays full.
/// </summary>
public class RewardXPBar : MonoBehaviour
{
    public static readonly float BASE_ANIMATION_DURATION = 1f;

    [SerializeField] private Image m_Fill;

    public event Action<int> OnLevelUp;
    public event Action<int, int> OnExpAnimationComplete;

    private Character m_Character;
    private int m_CurrentLevel;
    private float m_ShownExp;
    private int m_StartExp;
    private int m_EndExp;
    private bool m_Animating;

    public int GetCurrentLevel()
    {
        return m_CurrentLevel;
    }

    public bool IsAnimating()
    {
        return m_Animating;
    }

    public void ShowExp(Character character, int pendingExp = 0)
    {
        m_Character = character;
        m_Animating = false;
        Show(character.displayExp - pendingExp);
    }

    public void ShowExpGainAnimated(Character character, int gainedExp)
    {
        m_Character = character;
        m_EndExp = character.displayExp;
        // The start is the total before the gain. For example, a displayExp of 500 and a gain of
        // 120 start the bar at 380.
        m_StartExp = m_EndExp - gainedExp;
        Show(m_StartExp);
        m_Animating = true;
    }

    private void Update()
    {
        if (!m_Animating)
        {
            return;
        }
        // The step is sized so that any gain takes about BASE_ANIMATION_DURATION seconds. The
        // floor of 1 on the next line lets a zero gain, or a very short frame, still reach the
        // end.
        float step = (m_EndExp - m_StartExp) * Time.deltaTime / BASE_ANIMATION_DURATION;
        int levelBefore = m_CurrentLevel;
        Show(Mathf.Min(m_ShownExp + Mathf.Max(step, 1f), m_EndExp));
        if (m_CurrentLevel > levelBefore && OnLevelUp != null)
        {
            OnLevelUp(m_CurrentLevel);
        }
        if (m_ShownExp >= m_EndExp)
        {
            m_Animating = false;
            if (OnExpAnimationComplete != null)
            {
                OnExpAnimationComplete(m_StartExp, m_EndExp);
            }
        }
    }

    private void Show(float exp)
    {
        m_ShownExp = exp;
        int rarity = m_Character.rarity;
        int maxLevel = m_Character.maxLevel;
        // The total is cut down to whole points before the lookup.
        int level = Mathf.Min(GSLevelExperience.levelFromExperience(rarity, (int)exp), maxLevel);
        m_CurrentLevel = level;
        if (level >= maxLevel)
        {
            m_Fill.fillAmount = 1f;
            return;
        }
        int toNext = GSLevelExperience.toNext(level, rarity);
        // Fill is the progress into the current level divided by the points needed for the next
        // one. For example, a level starting at 300 with 100 to next, and an exp of 350, gives
        // 0.5. If toNext is zero or less, the bar shows full.
        m_Fill.fillAmount = toNext > 0 ? (exp - GSLevelExperience.total(level, rarity)) / toNext : 1f;
    }
}
