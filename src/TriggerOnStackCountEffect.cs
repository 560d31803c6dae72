/*
 * After each stack is applied, counts same-type effects on applyTo. When the count equals
 * stacksRequired exactly, Trigger runs and every stack is removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public class TriggerOnStackCountEffect : Effect
{
	public TriggerOnStackCountEffect() : base()
	{
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);

		List<Effect> similarEffects = applyTo.character.GetEffectsOfType(type);
		StackAdded(similarEffects.Count);
		if (similarEffects.Count == stacksRequired)
		{
			Trigger(hitNumber);
			foreach (Effect effect in similarEffects)
			{
				applyTo.character.RemoveEffect(effect);
			}
		}
	}

	protected virtual void StackAdded(int stackCount)
	{

	}

	protected virtual void Trigger(int hitNumber)
	{

	}
}
