/*
 * An effect that renders its carrier as inactive.
 */
using UnityEngine;

public class StunEffect : Effect
{
    public StunEffect()
    {
    }

    public override bool rendersInactive
    {
        get { return true; }
    }
}
