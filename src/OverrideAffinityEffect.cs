/*
 * Replaces the affected character's current affinity when the buff or debuff is applied, and
 * resets it to null on cleanup.
 */
using UnityEngine;
using Core;

public class OverrideAffinityEffect : Effect
{
    public OverrideAffinityEffect()
    {

    }


    protected override void ApplyBuffOrDebuff(int hitNumber)
    {
        base.ApplyBuffOrDebuff(hitNumber);
        
        SetAffinity();
    }

    private void SetAffinity()
    {
        // With no property, the affinity is copied from the target when statSourceTarget is Target
        // and from the caster otherwise; a set property is used directly.
        if (Str.IsEmpty(property))
        {
            applyTo.character.currentAffinity = statSourceTarget == EffectTargetType.Target ? target.character.currentAffinity : caster.character.currentAffinity;
        }
        else
        {
            applyTo.character.currentAffinity = property;
        }    
    }

    public override void CleanUp(float delay = 0)
    {
        applyTo.character.currentAffinity = null; //set it back to null...
        base.CleanUp(delay);
    }
}
