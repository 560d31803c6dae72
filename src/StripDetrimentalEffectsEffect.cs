/*
 * Narrows the strip filter to detrimental effects that are neither permanent passives nor aura
 * applications.
 */
using UnityEngine;

public class StripDetrimentalEffectsEffect : StripEffectsEffect
{
    public StripDetrimentalEffectsEffect()
    {
    }

    protected override bool ShouldModifyEffect(Effect effect)
    {
        return base.ShouldModifyEffect(effect) && effect.isDetrimental;
    }
}
