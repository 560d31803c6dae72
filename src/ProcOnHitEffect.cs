/*
 * Carries the ID of an effect to trigger. Each time the carrier is hit by a direct-damage,
 * non-passive skill, it builds that effect and rolls its chance. On success it shows the skill
 * activation and applies the effect, with the carrier as caster and the attacker as target.
 */
using UnityEngine;
using Core;

public class ProcOnHitEffect : Effect
{
    public ProcOnHitEffect()
    {
    }

    public override bool appliesNonSequenceEffects
    {
        get { return true; }
    }

    public GSEffect procEffectStatic
    {
        get { return !Str.IsEmpty(effectID) ? GSStaticData<GSEffect>.ByID(effectID) : null; }
    }

    public Effect procEffect
    {
        // Builds a new Effect on each read, so each hit rolls and applies its own instance.
        get { return FromStaticEffect(procEffectStatic, sourceSkill, caster, target); }
    }

    protected override GSEffectType LookupEffectType()
    {
        // Picks the effect type row whose procEffect matches effectID, not just the first row of
        // this type.
        foreach (GSEffectType effectType in GSEffectType.AllByType(type))
        {
            if (effectType.procEffect == effectID)
            {
                return effectType;
            }
        }
        Debug.LogError("Could not find the ProcOnHit entry in the EffectType table with procEffect \"" + effectID + "\".  Please add a row there for this.", null);
        return null;
    }

    public override bool SanityCheck()
    {
        if (Str.IsEmpty(effectID))
        {
            Debug.LogError("ProcOnHitEffect \"{0}\" has no effect ID to proc");
            return false;
        }
        return true;
    }

    public override float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack)
    {
        if (!skill.doesDirectDamage || skill.isPassive)
        {
            return 0;
        }

        Effect effect = procEffect;

        if (effect.RollForChance())
        {
            BattleUIManager.Instance().ShowSkillActivation(sourceSkill);
            // Reassigned so the triggered effect comes from the carrier and lands on the attacker.
            effect.caster = applyTo;
            effect.target = attacker;
            effect.Apply();

            return 0.5f;
        }

        return 0;
    }
}
