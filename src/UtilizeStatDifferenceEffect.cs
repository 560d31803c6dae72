/*
 * Returns the source stat scaled by statSourceFraction minus the affected stat, or the base value
 * 1 when target or caster is null.
 */
using UnityEngine;

/// <summary>
/// Utility value is the difference between a fraction of the source stat and the affected stat.
/// </summary>
public class UtilizeStatDifferenceEffect : UtilizeEffect
{
	public UtilizeStatDifferenceEffect() : base()
	{
	}

	public override float CalculateUtilityValue()
	{
		if (target == null)
		{
			Debug.LogError("UtilizeStatDifferenceEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"" + id + "\" because its target is null.");
			return base.CalculateUtilityValue();
		}

		if (caster == null)
		{
			Debug.LogError("UtilizeStatDifferenceEffect.CalculateUtilityValue: Cannot calculate utility value for effect with id \"" + id + "\" because its caster is null.");
			return base.CalculateUtilityValue();
		}

		// The source defaults to the caster unless statSourceTarget is Target, while the affected
		// side defaults to the target unless statAffectedTarget is Caster.
		Character sourceChar = statSourceTarget == EffectTargetType.Target ? target.character : caster.character;
		Character affectedChar = statAffectedTarget == EffectTargetType.Caster ? caster.character : target.character;
		// E.g. source 100, fraction 0.5 and affected 30 give 20, and the result is negative when
		// the affected stat is larger.
		return sourceChar.GetStatValue(statSource) * statSourceFraction - affectedChar.GetStatValue(statAffected);
	}
}
