/*
 * Gives the carrier a chance to resist one effect type. A chance of 1, within
 * LOW_PRECISION_EPSILON, acts as immunity: it removes existing effects of that type when applied,
 * and the tooltip describes it as an immunity. The text on application shows the purge name when
 * the caster is on the opposing team, and the effect's own name otherwise.
 */
using UnityEngine;
using Core;
using System.Collections.Generic;

public class ResistanceEffect : Effect
{
    public ResistanceEffect()
    {
    }

    public override string tooltipDescription
    {
        get
        {
            // Values such as 0.9999 count as full immunity because of the epsilon.
            if (chanceToResist >= 1.0f - Util.LOW_PRECISION_EPSILON)
            {
                if (resistanceType == EffectType.Debuff)
                {
                    // override for debuff since there isn't a specific debuff type
                    return "Immune to STAT Debuffs!";
                }
                else
                {
                    return "Immune to " + GSEffectType.FirstByType(resistanceType).localizedDisplayName;
                }
            }
            else
            {
                // A chanceToResist of 0.35 puts "35" in the first placeholder and the resisted
                // type's display name in the second; Abs keeps negative chances positive.
                return string.Format(base.tooltipDescription, Mathf.Abs(chanceToResist * 100.0f).ToString("0.#"), GSEffectType.FirstByType(resistanceType).localizedDisplayName);
            }
        }
    }

    protected override void ApplyBuffOrDebuff(int hitNumber)
    {
        base.ApplyBuffOrDebuff(hitNumber);

        if (chanceToResist >= 1.0f - Util.LOW_PRECISION_EPSILON)
        {
            // Only full immunity removes effects already present, and each removal shows text with
            // that effect's icon.
            List<Effect> filteredEffects = applyTo.character.GetEffectsOfType(resistanceType);
            for (int i = 0; i < filteredEffects.Count; i++)
            {
                applyTo.character.RemoveEffect(filteredEffects[i]);
                PlayTextWhenApplied(filteredEffects[i].effectType.iconImage, hitNumber);
            }
        }
    }

    protected override void PlayTextWhenApplied(string icon, int hitNumber = -1)
    {
        BattleChar battleChar = applyTo.GetComponent<BattleChar>();

        Vector3 position = battleChar.GetFixedMidPoint();
        string prefabName = "status";
        // Caster and carrier on different teams count as an opponent's cast.
        bool castByOpponent = !(caster.isHeroTeam == applyTo.isHeroTeam);
        string text = castByOpponent ? I2.Loc.ScriptLocalization.Data_GSEffectType_displayName_purge : effectType.localizedDisplayName;
        // Negative hit numbers start the text at once; other hit numbers queue it under that hit.
        if (hitNumber < 0)
        {
            BattleTextManager.StartWorldText(position, prefabName, text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber, icon);
        }
        else
        {
            BattleTextManager.QueueWorldText(position, prefabName, text, applyTo.GetBattleTextQueueID(hitNumber), hitNumber, icon);
        }
    }
}
