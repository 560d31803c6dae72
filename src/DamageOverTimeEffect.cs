using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stays on its holder and deals damage at the end of each of the holder's turns. The total
/// (amount) is spread over the duration and fixed when applied, e.g. 90 over 3 turns ticks 30.
/// </summary>
public class DamageOverTimeEffect : Effect
{
	public DamageOverTimeEffect()
	{
	}

	public override bool storesAmount
	{
		get { return true; }
	}

	protected override float durationFactor
	{
		get { return 1f / Mathf.Max(1, duration); }
	}

	public override float WaitForEndOfTurnAction(BattleCharacter activeCharacter)
	{
		if (activeCharacter.character.unitID != applyTo.character.unitID || applyTo.character.isDead || isCleanedUp)
		{
			return 0f;
		}
		ApplyDamage(applyTo, Mathf.Max(1f, setAmount), true, false, false);
		if (DoFX)
		{
			StatusEffects.PulseEffect(applyTo.gameObject, effectFXMaterialID);
			applyTo.StartCoroutine(PlayTickAnimation());
			PlayParticleSystem();
		}
		return DOT_TICK_SPACING;
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		applyTo.character.ApplyDamagePreview(setAmount);
		return -1f;
	}
}
