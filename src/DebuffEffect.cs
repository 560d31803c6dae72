/*
 * A stat-change effect that adds no behaviour of its own to StatChangeEffect.
 */
using UnityEngine;

public class DebuffEffect : StatChangeEffect
{
    public DebuffEffect()
    {

    }
}
