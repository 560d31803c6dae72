/*
 * Shows a rank-up popup. Setup builds the same hero at the rank below and passes each before/after
 * pair to its stat row. StartStatsAnim then counts all three rows up at once over m_CountDuration.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Rank-up popup: the hero's name and new rank, and its power, health and attack counting up from
/// their values at the rank before.
/// </summary>
public class subMenu_RankUpgrade : SubMenu
{
    [SerializeField] Text m_TxtName;
    [SerializeField] RankStars m_Stars;
    [SerializeField] listItem_LevelUpStat m_PowerStat;
    [SerializeField] listItem_LevelUpStat m_HealthStat;
    [SerializeField] listItem_LevelUpStat m_AttackStat;
    [SerializeField] float m_CountDuration = 0.75f;

    public void Setup(Character c)
    {
        GSCharacter hero = GSCharacter.ByClassID(c.classID);
        // Same exp, unit and keys, one rank lower (for example, rank 3 compares with 2). Rank 1 is
        // clamped to 1 and so compares with itself.
        Character before = Character.FromCharacter(hero, c.displayExp, Mathf.Max(1, c.rank - 1), c.unitID, c.unitKeys);
        m_TxtName.text = c.localizedName.ToUpper();
        m_Stars.SetStars(c.rank);
        m_PowerStat.Setup(before.displayPower, c.displayPower);
        m_HealthStat.Setup(before.maxHP, c.maxHP);
        m_AttackStat.Setup(before.attackPower, c.attackPower);
        gameObject.SetActive(true);
    }

    public void StartStatsAnim()
    {
        StartCoroutine(CountUp());
    }

    IEnumerator CountUp()
    {
        // Power and health run as separate coroutines. Only attack is yielded, so CountUp ends
        // when attack does, about when the other two end.
        StartCoroutine(m_PowerStat.Animate(m_CountDuration));
        StartCoroutine(m_HealthStat.Animate(m_CountDuration));
        yield return m_AttackStat.Animate(m_CountDuration);
    }
}
