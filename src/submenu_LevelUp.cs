/*
 * Shows a hero's stats before and after gaining experience. ShowLevelUp builds two copies of the
 * hero, one at the starting and one at the ending total experience, and hands each stat row both
 * values. It plays a buff animation on the model if one is given and pops the panel in. Only when
 * the pop-in finishes does CountUp run the three counting animations together.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hero collection popup after potions raised a hero's level: the new level, and the hero's
/// power, health and attack counting up from their values at the experience before.
/// </summary>
public class submenu_LevelUp : MonoBehaviour
{
    [SerializeField] Text m_TxtLevel;
    [SerializeField] listItem_LevelUpStat m_PowerStat;
    [SerializeField] listItem_LevelUpStat m_HealthStat;
    [SerializeField] listItem_LevelUpStat m_AttackStat;
    [SerializeField] float m_CountDuration = 0.75f;

    public void ShowLevelUp(Character unit, GameObject modelObj, int startingTotalExp, int endingTotalExp)
    {
        // Both copies share class, rank and keys, so any difference between them comes from
        // experience alone.
        Character before = Character.FromCharacter(GSCharacter.ByClassID(unit.classID), startingTotalExp, unit.rank, unit.unitID, unit.unitKeys);
        Character after = Character.FromCharacter(GSCharacter.ByClassID(unit.classID), endingTotalExp, unit.rank, unit.unitID, unit.unitKeys);

        m_TxtLevel.text = after.level.ToString();
        m_PowerStat.Setup(before.displayPower, after.displayPower);
        m_HealthStat.Setup(before.maxHP, after.maxHP);
        m_AttackStat.Setup(before.attackPower, after.attackPower);

        if (modelObj != null)
        {
            Animator animator = modelObj.GetComponentInChildren<Animator>();
            if (animator != null)
                animator.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
        }

        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_text_overlay_01");
        // The count starts in the pop-in's callback, so the numbers move only once the panel is in
        // view.
        ZoopAnimation.StartZoop(gameObject, true, () => StartCoroutine(CountUp()));
    }

    IEnumerator CountUp()
    {
        StartCoroutine(m_PowerStat.Animate(m_CountDuration));
        StartCoroutine(m_HealthStat.Animate(m_CountDuration));
        // Power and health run alongside; the coroutine ends when the attack count ends, and all
        // three use the same duration.
        yield return m_AttackStat.Animate(m_CountDuration);
    }

    public void Close()
    {
        ZoopAnimation.StartZoop(gameObject, false);
    }
}
