/*
 * Narrows the inherited removal filter so that only cleansable detrimental effects, of
 * resistanceType when one is set, are removed.
 */
using UnityEngine;

public class CleanseEffect : RemoveEffectsEffect
{
    public CleanseEffect()
    {
    }

    protected override bool ShouldModifyEffect(Effect effect)
    {
        return base.ShouldModifyEffect(effect) && effect.isDetrimental;
    }
}
