/*
 * Ties an effect to the caster's or target's health. CheckThresholds checks, for each threshold
 * effect on a character, whether health is at or below the configured fraction of max and updates
 * its visibility. When the threshold is newly crossed, it rebuilds the cached sequence and applies
 * only effects that were not in it before. The sequence getter caches this effect followed by
 * either the met-threshold chain from effectID or the ordinary sequenceEffect chain, so clearing
 * _sequence switches between them.
 */
using Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts its threshold sequence once the health of the caster or target drops to a fraction of its maximum.
/// </summary>
public class ThresholdEffect : Effect
{
	private bool hidden = false;
	private bool thresholdMetLast;

	public ThresholdEffect() : base()
	{
	}

	public static void CheckThresholds(Character character)
	{
		IReadOnlyList<Effect> thresholdEffects = character.GetEffectsOfType(EffectType.Threshold);
		foreach (ThresholdEffect effect in thresholdEffects)
		{
			bool thresholdMet = effect.ThresholdMet();
			effect.isVisible = !effect.hidden && thresholdMet;

			// Fires only on the transition from not met to met, and only while the met chain is
			// absent from the cached sequence; this effect heads both lists, so it is filtered out
			// and not reapplied.
			if (!effect.thresholdMetLast && thresholdMet && effect.sequence.FirstOrDefault(x => x.id == effect.effectID) == null)
			{
				List<string> previousEffectIDs = effect.sequence.Select(x => x.effectID).ToList();
				effect._sequence = null;
				List<Effect> sequence = effect.sequence.Where(x => !previousEffectIDs.Contains(x.effectID)).ToList();

				foreach (Effect sequenceEffect in sequence)
				{
					if (sequenceEffect.RollForChance(-1))
					{
						sequenceEffect.Apply(-1);
					}
				}
			}

			effect.thresholdMetLast = thresholdMet;
		}
	}

	private GSEffect meetsThresholdSequenceEffectStatic
	{
		get
		{
			return !Str.IsEmpty(effectID) ? GSStaticData<GSEffect>.ByID(effectID) : null;
		}
	}

	private Effect meetsThresholdSequenceEffect
	{
		get
		{
			Effect meetsThresholdSequenceEffect = Effect.FromStaticEffect(meetsThresholdSequenceEffectStatic, sourceSkill, caster, target, 1f);
			meetsThresholdSequenceEffect.previousAmount = previousAmount;
			return meetsThresholdSequenceEffect;
		}
	}

	public override List<Effect> sequence
	{
		get
		{
			if (_sequence == null)
			{
				_sequence = new List<Effect> { this };
				Effect nextEffect = ThresholdMet() ? meetsThresholdSequenceEffect : sequenceEffect;
				while (nextEffect != null)
				{
					_sequence.Add(nextEffect);
					nextEffect = nextEffect.sequenceEffect;
				}
			}

			return _sequence;
		}
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);

		hidden = !isVisible;
		isVisible = !hidden && ThresholdMet();
	}

	public bool ThresholdMet()
	{
		if (statSourceTarget == EffectTargetType.Caster)
		{
			// Both sides are rounded to whole numbers; e.g. maxHP 100 with fraction 0.25 gives 25,
			// so hp 25.4 rounds to 25 and counts as met. Any other statSourceTarget always counts
			// as met.
			return Mathf.RoundToInt(caster.character.hp) <= Mathf.RoundToInt(caster.character.maxHP * statSourceFraction);
		}
		else if (statSourceTarget == EffectTargetType.Target)
		{
			return Mathf.RoundToInt(target.character.hp) <= Mathf.RoundToInt(target.character.maxHP * statSourceFraction);
		}

		return true;
	}

	protected override void PlayTextWhenApplied(string text = null, int hitNumber = -1) { }
}
