using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives its holder a chance to evade hits from enemies: statSourceFraction is the chance, and
/// several evasion effects add up (at most certain evasion).
/// </summary>
public class EvasionEffect : Effect
{
	public EvasionEffect()
	{
	}

	public static bool AttackEvaded(List<Effect> evasions)
	{
		float chance = 0f;
		foreach (Effect evasion in evasions)
		{
			if (!evasion.isCleanedUp && evasion.isEnabled)
			{
				chance += evasion.statSourceFraction;
			}
		}
		return Random.value < Mathf.Clamp01(chance);
	}
}
