/*
 * Narrows the strip filter to beneficial effects that are neither permanent passives nor aura
 * applications.
 */
using UnityEngine;

public class StripBeneficialEffectsEffect : StripEffectsEffect
{
    public StripBeneficialEffectsEffect()
    {
    }

    protected override bool ShouldModifyEffect(Effect effect)
    {
        return base.ShouldModifyEffect(effect) && effect.isBeneficial;
    }
}
