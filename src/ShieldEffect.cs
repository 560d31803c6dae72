/*
 * A shield that stores its amount and counts as an action-controller hit only while visible. Its
 * preview adds setAmount to the carrier's preview shield and returns that amount.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShieldEffect : Effect
{
    public ShieldEffect()
    {
    }

    public override bool storesAmount
    {
        get { return true; }
    }

    public override bool countsAsActionControllerHit
    {
        get { return isVisible; }
    }

    public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        applyTo.character.AddPreviewShield(setAmount);
        return setAmount;
    }
}
