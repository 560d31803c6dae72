/*
 * Removes effects like RemoveEffectsEffect but ignores whether they are cleansable. It takes any
 * effect, of resistanceType when one is set, that is neither a permanent passive nor an aura
 * application.
 */
using UnityEngine;

public class StripEffectsEffect : RemoveEffectsEffect
{
    public StripEffectsEffect()
    {
    }

    protected override bool ShouldModifyEffect(Effect effect)
    {
        if (resistanceType != EffectType.None && effect.type != resistanceType)
        {
            return false;
        }

        return effect.isPermanentPassive == false && effect.isAuraApplication == false;
    }
}
