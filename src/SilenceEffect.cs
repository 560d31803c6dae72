/*
 * An effect that adds no behaviour of its own to Effect.
 */
using UnityEngine;

public class SilenceEffect : Effect
{
    public SilenceEffect()
    {

    }
}
