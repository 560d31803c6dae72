/*
 * Narrows the inherited removal filter to cleansable beneficial effects only.
 */
using UnityEngine;

public class PurgeEffect : RemoveEffectsEffect
{
    public PurgeEffect()
    {
    }

    protected override bool ShouldModifyEffect(Effect effect)
    {
        return base.ShouldModifyEffect(effect) && effect.isBeneficial;
    }
}
