/*
 * Raises or lowers a character stat and keeps the character's cached max HP in step: it recaches
 * after applying, before previewing and after cleanup. InitializeBuffOrDebuff decides whether the
 * change is a stored flat amount or a fraction, which drives storesAmount and how tooltips show
 * the value. Tooltips fill in a race or affinity name for property-based stats. The effect type
 * row is looked up by stat when the type ID is the plain type name.
 */
using UnityEngine;
using Core;
using System.Collections.Generic;
using System.Linq;

public class StatChangeEffect : Effect
{
    /// <summary>
    /// Stats whose tooltips take a race or affinity name from property.
    /// </summary>
    private static List<StatType> propertyStatAffected = new List<StatType>() { StatType.raceBonus, StatType.raceDefense, StatType.affinityBonus, StatType.affinityDefense };
    /// <summary>
    /// Stats stored as fractions, which tooltips show multiplied by 100.
    /// </summary>
    private static List<StatType> percentStats = new List<StatType>() { StatType.affinityBonus, StatType.affinityDefense, StatType.crit, StatType.critDamage, StatType.defense, StatType.raceBonus, StatType.raceDefense };
    /// <summary>
    /// Set only by InitializeBuffOrDebuff; while false, the change is a fraction of the source
    /// stat.
    /// </summary>
    private bool flatValue = false;

    public StatChangeEffect()
    {

    }

    public override bool storesAmount
    {
        get { return flatValue; }
    }

    public override string tooltipTitle
    {
        get
        {
            string toolTip = base.tooltipTitle;
            if (propertyStatAffected.Contains(statAffected))
            {
                string prop = property;
                // When the carrier has more than one visible race or affinity effect, the title
                // uses a generic plural instead of a single name.
                if (applyTo.character.GetAllEffects().Count(x => x.isVisible && propertyStatAffected.Contains(x.statAffected)) > 1)
                {
                    if (statAffected == StatType.raceBonus || statAffected == StatType.raceDefense)
                    {
                        prop = "races";
                    }
                    else
                    {
                        prop = "affinities";
                    }
                }
                toolTip = toolTip.Replace("{1}", prop);
            }

            return toolTip;
        }
    }

    public override string tooltipDescription
    {
        get
        {
            string extraText = Str.EMPTY;
            float value = 0;
            // A stored crit amount of 0.15 shows as "15", while an unstored fraction of 0.2 on
            // maxHp shows as "20%".
            if (storesAmount)
            {
                value = setAmount;
                if (percentStats.Contains(statAffected))
                {
                    value *= 100;
                }
            }
            else
            {
                if (statAffected == StatType.maxHp)
                {
                    extraText = "%";
                }
                value = statSourceFraction * 100;
            }

            string toolTip = null;
            if (propertyStatAffected.Contains(statAffected))
            {
                toolTip = string.Format(base.tooltipDescription, Str.Build(value.ToString(), extraText), property);
            }
            else
            {
                toolTip = string.Format(base.tooltipDescription, Str.Build(value.ToString(), extraText));
            }

            return toolTip;
        }
    }

    protected override GSEffectType LookupEffectType()
    {
        // A custom typeID uses the base lookup; only the plain type name is resolved by
        // statAffected.
        if (!Str.Equals(typeID, type.ToString()))
        {
            return base.LookupEffectType();
        }

        foreach (GSEffectType effectType in GSEffectType.AllByType(type))
        {
            if (effectType.statAffected == statAffected)
            {
                return effectType;
            }
        }
        Debug.LogError("Could not find the " + (type == EffectType.Buff ? "Buff" : "Debuff") + " entry in the EffectType table with statAffected \"" + statAffected + "\".  Please add a row there for this.", null);
        return null;
    }

    protected override void ApplyBuffOrDebuff(int hitNumber)
    {
        base.ApplyBuffOrDebuff(hitNumber);
        // Recached after the base change, so max HP reflects the new stat value.
        applyTo.character.CacheMaxHP();
    }

    public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        applyTo.character.CacheMaxHP();
        return base.ApplyEffectPreview(possibleTargets, primaryTarget);
    }

    public override void CleanUp(float delay = 0)
    {
        // The base cleanup runs first, so the recache sees the stat without this effect.
        base.CleanUp(delay);
        applyTo.character.CacheMaxHP();
    }

    public override void InitializeBuffOrDebuff()
    {
        if (statSource == StatType.flatValue)
        {
            // A flatValue source uses the fraction itself as the amount; 25 stays 25.
            setAmount = statSourceFraction;
            flatValue = true;
        }
        else if (statSource == StatType.result)
        {
            // A result source adds a share of previousAmount to any existing setAmount; for
            // example, 0 + 80 × 0.5 = 40.
            setAmount += previousAmount * statSourceFraction;
            flatValue = true;
        }
        else if (statSource != StatType.fractionValue)
        {
            // A fractionValue source leaves flatValue false; every other source stores amount as a
            // flat value.
            setAmount = amount;
            flatValue = true;
        }
    }
}
