using UnityEngine;

/// <summary>
/// Utility value is the number of effects of the resistance type on the character, times the amount.
/// </summary>
public class UtilizeEffectsEffect : UtilizeEffect
{
	public UtilizeEffectsEffect() : base()
	{
	}

	/// <summary>
	/// Returns the base value of 1 when the target or caster is missing, with an error logged.
	/// </summary>
	public override float CalculateUtilityValue()
	{
		if (target == null)
		{
			Debug.LogError("UtilizeEffectsEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"" + id + "\" because its target is null.");
			return base.CalculateUtilityValue();
		}

		if (caster == null)
		{
			Debug.LogError("UtilizeEffectsEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"" + id + "\" because its caster is null.");
			return base.CalculateUtilityValue();
		}

		// Counts are read from applyTo even though target and caster are checked; for example 3
		// such effects with amount 0.5 give 1.5.
		return applyTo.character.GetEffectsOfType(resistanceType).Count * amount;
	}
}
