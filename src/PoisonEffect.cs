/*
 * A damage-over-time effect whose power uses an AOE multiplier of 1.0.
 */
using UnityEngine;

public class PoisonEffect : DamageOverTimeEffect
{

    public PoisonEffect()
    {
    }

    protected override float effectPowerAOEMultiplier
    {
        get { return 1.0f; }
    }
}
