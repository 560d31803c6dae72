/*
 * Sets the cooldown to zero for each of the carrier's active skills that cannot itself produce a
 * ResetCooldowns effect. The applied text is shown only if at least one skill was reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResetCooldownsEffect : Effect
{
    public ResetCooldownsEffect()
    {
    }

    public override void Apply(int hitNumber = -1)
    {
        applyTo.SetValueUpdateRequired();

        bool cooldownResetSuccessfully = false;
        for (int i = 0; i < applyTo.activeSkills.Count; i++)
        {
            bool reset = false;
            List<GSEffect> staticEffects = applyTo.activeSkills[i].FindAllPossibleStaticEffects();
            for (int j = 0; j < staticEffects.Count; j++)
            {
                // A skill that can produce ResetCooldowns keeps its cooldown, so such a skill
                // never resets its own cooldown.
                if (staticEffects[j].type == EffectType.ResetCooldowns)
                {
                    reset = true;
                    break;
                }
            }
            if (!reset)
            {
                // Counts as a success even when the cooldown was already zero.
                cooldownResetSuccessfully = true;
                applyTo.activeSkills[i].currentCooldown = 0;
            }
        }

        if (cooldownResetSuccessfully)
        {
            PlayTextWhenApplied(null);
        }
    }
}
