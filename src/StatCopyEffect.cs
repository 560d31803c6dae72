/*
 * Makes one character's stat match a fraction of another's, working from the difference between
 * the two values. For hp it heals or damages the carrier by that difference, both for real and in
 * preview. For other stats the difference becomes setAmount, and the inherited stat change applies
 * it. statSourceTarget and statAffectedTarget choose which characters supply the two values.
 */
using UnityEngine;
using Core;
using System.Collections.Generic;

public class StatCopyEffect : StatChangeEffect
{
    public StatCopyEffect()
    {
    }

    public override bool storesAmount
    {
        get { return true; }
    }

    public override void Apply(int hitNumber = -1)
    {
        if (statAffected == StatType.hp)
        {
            // Checked before anything is marked for update, so a missing character ends the apply
            // without any heal or damage.
            if (target == null)
            {
                Debug.LogError(Str.Build("StatCopyEffect.Apply: Cannot apply effect with id \"", id, "\" because its target is null."));
                return;
            }
            if (caster == null)
            {
                Debug.LogError(Str.Build("StatCopyEffect.Apply: Cannot apply effect with id \"", id, "\" because its caster is null."));
                return;
            }

            applyTo.SetValueUpdateRequired();
            float valueDifference = CalculateStatDifference();
            // A source of 800 × 0.5 = 400 against 300 current hp heals 100; against 500 current hp
            // it deals 100 damage instead.
            if (valueDifference >= 0)
            {
                ApplyHeal(applyTo, valueDifference, false, hitNumber);
            }
            else
            {
                // The carrier is passed as its own damage source.
                applyTo.ApplyDamage(applyTo, Mathf.Abs(valueDifference), false, "Copy hp");
            }
        }
        else
        {
            base.Apply(hitNumber);
        }
    }

    public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        if (statAffected == StatType.hp)
        {
            float valueDifference = CalculateStatDifference();
            if (valueDifference >= 0)
            {
                applyTo.character.ApplyHealPreview(valueDifference);
            }
            else
            {
                applyTo.character.ApplyDamagePreview(Mathf.Abs(valueDifference));
            }
        }

        return base.ApplyEffectPreview(possibleTargets, primaryTarget);
    }

    public override void InitializeBuffOrDebuff()
    {
        // The signed difference becomes the amount the inherited stat change applies.
        setAmount = CalculateStatDifference();
    }

    private float CalculateStatDifference()
    {
        if (target == null)
        {
            Debug.LogError(Str.Build("StatCopy.InitializeBuffOrDebuff: Cannot calculate utility value for effect with id \"", id, "\" because its target is null."));
            return 0;
        }
        if (caster == null)
        {
            Debug.LogError(Str.Build("StatCopy.InitializeBuffOrDebuff: Cannot calculate utility value for effect with id \"", id, "\" because its caster is null."));
            return 0;
        }

        // The source is the caster unless statSourceTarget is Target; the affected side is the
        // target unless statAffectedTarget is Caster.
        Character sourceCharacter = statSourceTarget == EffectTargetType.Target ? target.character : caster.character;
        Character affectedCharacter = statAffectedTarget == EffectTargetType.Caster ? caster.character : target.character;

        float statValue = sourceCharacter.GetStatValue(statSource) * statSourceFraction;
        float effectedValue = affectedCharacter.GetStatValue(statAffected);

        return statValue - effectedValue;
    }
}
