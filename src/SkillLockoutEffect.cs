/*
 * Locks one randomly chosen active skill other than the first, and records its ID and icon.
 * LocksSkill uses the ID to block that skill, and the applied text shows the icon. When there is
 * no skill beyond the first, nothing is locked and an immune message is shown instead.
 */
using UnityEngine;
using I2.Loc;

public class SkillLockoutEffect : Effect
{
    public string lockedSkillID;
    public string lockedSkillIcon;

    public SkillLockoutEffect()
    {

    }

    public override bool LocksSkill(Skill skill)
    {
        return lockedSkillID == skill.id;
    }

    public override void Apply(int hitNumber)
    {
        int activeSkillCount = target.activeSkills.Count;
        if (activeSkillCount > 1) // exclude attack
        {
            // Integer Random.Range excludes its upper bound, so with 3 skills the pick is index 1
            // or 2 and never index 0.
            int skillNum = UnityEngine.Random.Range(1, activeSkillCount);
            lockedSkillID = applyTo.activeSkills[skillNum].id;   //first special or second special
            lockedSkillIcon = applyTo.activeSkills[skillNum].img;
            base.Apply(hitNumber);
        }
        else // no skills that can be locked INCLUDES silence
        {
            // Negative hit numbers start the immune text at once; other hit numbers queue it under
            // that hit.
            if (hitNumber < 0)
            {
                BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", effectType.localizedDisplayName + " " + ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
            }
            else
            {
                BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", effectType.localizedDisplayName + " " + ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
            }
        }
    }

    protected override void PlayTextWhenApplied(string text, int hitNumber = -1)
    {
        // A null text falls back to the effect type's display name, and either text is shown with
        // the locked skill's icon.
        if (text == null)
        {
            text = effectType.localizedDisplayName;
        }
        if (hitNumber < 0)
        {
            BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber, lockedSkillIcon);
        }
        else
        {
            BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(), "status", text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber, lockedSkillIcon);
        }
    }
}
