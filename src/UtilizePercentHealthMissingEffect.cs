/*
 * Returns the fraction of health applyTo is missing, clamped to 0..1, times amount, or the base
 * value 1 when target or caster is null.
 */
using UnityEngine;

/// <summary>
/// Utility value is the fraction of health the character is missing, times the amount.
/// </summary>
public class UtilizePercentHealthMissingEffect : UtilizeEffect
{
	public UtilizePercentHealthMissingEffect() : base()
	{
	}

	public override float CalculateUtilityValue()
	{
		if (target == null)
		{
			Debug.LogError("UtilizePercentHealthMissingEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"" + id + "\" because its target is null.");
			return base.CalculateUtilityValue();
		}

		if (caster == null)
		{
			Debug.LogError("UtilizePercentHealthMissingEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"" + id + "\" because its caster is null.");
			return base.CalculateUtilityValue();
		}

		// E.g. maxHP 200 and hp 50 give 0.75 times amount, and hp above max clamps to 0.
		return Mathf.Clamp01((applyTo.character.maxHP - applyTo.character.hp) / applyTo.character.maxHP) * amount;
	}
}
