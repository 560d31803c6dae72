using Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Queues the effects of a skill on one target and applies them hit by hit.
/// </summary>
public class EffectProcessor
{
	private Queue<Effect> effectQueue;
	private List<Effect> effects;
	private List<Effect> effectsThisHit;
	private bool m_WasEvaded = false;
	private bool m_Passive;
	private int m_HitNumber = 0;

	public EffectProcessor(List<Effect> effects, bool passive)
	{
		this.effects = effects;
		m_Passive = passive;
		effectQueue = new Queue<Effect>();

		// Marks each effect passive or not before OnQueue runs.
		foreach (Effect e in effects)
		{
			e.isPassive = m_Passive;
			effectQueue.Enqueue(e);
			e.OnQueue();
		}

		effectsThisHit = new List<Effect>(effectQueue.Count);
	}

	/// <summary>
	/// Creates a list of effect processors, one for each target in the targetBattleCharacters list.
	/// </summary>
	/// <returns>A list of effect processors.</returns>
	public static List<EffectProcessor> UseSkillOnAllTargets(Skill skill, BattleCharacter caster, List<BattleCharacter> targetBattleCharacters)
	{
		// Gives one processor per target, in the same order as the target list, with freshly
		// spawned effects for each.
		return targetBattleCharacters.Select(x => new EffectProcessor(skill.SpawnEffects(caster, x), skill.isPassive)).ToList();
	}

	public void AddEffects(List<Effect> effects)
	{
		this.effects.AddRange(effects);

		foreach (Effect e in effects)
		{
			e.isPassive = m_Passive;
			effectQueue.Enqueue(e);
			e.OnQueue();
		}
	}

	public bool WasEvaded()
	{
		return m_WasEvaded;
	}

	/// <summary>
	/// Applies every effect still in the queue to the target at once.
	/// </summary>
	public void processEverything(BattleCharacter caster, BattleCharacter target, bool canDeliverHit)
	{
		if (caster == null)
		{
			Debug.LogError("SkillActionProcessor.processEverything: Cannot process action queue, null caster.");
			return;
		}
		if (target == null)
		{
			Debug.LogError("SkillActionProcessor.processEverything: Cannot process action queue, null target.");
			return;
		}

		BattleChar bc = target.gameObject.GetComponentInChildren<BattleChar>();
		// Recorded before applying, so the death animation plays only for a target this call
		// kills.
		bool targetStartedLiving = !target.character.isDead;

		List<Effect> queuedEffects = effectQueue.ToList();
		processActionGroup(queuedEffects, caster, target);

		if (canDeliverHit && targetStartedLiving && target.character.isDead)
		{
			bc.SetAnimatorDead(true);
			target.battleChar.TriggerAnimatorHit();
		}
	}

	/// <summary>
	/// Drops one effect without applying it; an empty queue does nothing.
	/// </summary>
	public void dequeueAction()
	{
		if (effectQueue.Count > 0)
		{
			effectQueue.Dequeue();
		}
	}

	/// <summary>
	/// Dequeues effects up to the next one that counts as a hit and applies them, unless the hit is evaded.
	/// </summary>
	public void processActionQueue(BattleCharacter caster, BattleCharacter target, bool finalActionHit, bool finalSequenceHit)
	{
		if (caster == null)
		{
			Debug.LogError("SkillActionProcessor.processActionQueue: Cannot process action queue, null caster.");
			return;
		}
		if (target == null)
		{
			Debug.LogError("SkillActionProcessor.processActionQueue: Cannot process action queue, null target.");
			return;
		}

		BattleChar bc = target.gameObject.GetComponentInChildren<BattleChar>();
		bool hasDamaged = false;

		effectsThisHit.Clear();
		// The count is taken before dequeuing; the loop ends at the first effect that counts as a
		// hit unless this is the final hit, which drains the queue.
		for (int i = effectQueue.Count, j = 0; j < i; j++)
		{
			effectsThisHit.Add(effectQueue.Dequeue());
			hasDamaged = hasDamaged || effectsThisHit[j].isDetrimental || effectsThisHit[j].doesDirectDamage;

			// Break on first non-exempt effect found
			if (!finalActionHit && effectsThisHit[j].countsAsActionControllerHit)
			{
				break;
			}
		}

		// Evasion is rolled only between opposing teams, only when something harms, and never when
		// the caster has TrueStrike or the target has Mark.
		bool prepareForEvasion = !caster.character.HasEffect(EffectType.TrueStrike) && !target.character.HasEffect(EffectType.Mark);
		if (caster.isHeroTeam != target.isHeroTeam && hasDamaged && prepareForEvasion && target.character.RollForEvasion())
		{
			// An evaded hit discards all of its dequeued effects and the flag stays set for later
			// hits.
			m_WasEvaded = true;
			target.ShowMissTextTargetingThis(m_HitNumber);
		}
		else
		{
			processActionGroup(effectsThisHit, caster, target);
		}

		if (finalSequenceHit && target.character.isDead)
		{
			bc.SetAnimatorDead(true);
		}

		// Advances even after an evasion, so text queue IDs stay in step with the animation hits.
		m_HitNumber++;
	}

	public void processActionGroup(List<Effect> effects, BattleCharacter caster, BattleCharacter target)
	{
		// Keep effects in their current order except that Freeze and Chill are applied last
		for (int i = 0; i < effects.Count; i++)
		{
			if (effects[i].type == EffectType.Freeze || effects[i].type == EffectType.Chill)
			{
				continue;
			}
			else
			{
				processSingleAction(effects[i]);
			}
		}

		for (int i = 0; i < effects.Count; i++)
		{
			if (effects[i].type != EffectType.Freeze && effects[i].type != EffectType.Chill)
			{
				continue;
			}

			processSingleAction(effects[i]);
		}

		// Text for this hit is released only after every effect has queued its text.
		BattleTextManager.TriggerQueue(caster.GetBattleTextQueueID(m_HitNumber));
		BattleTextManager.TriggerQueue(target.GetBattleTextQueueID(m_HitNumber));
	}

	/// <summary>
	/// A failed chance roll skips the effect with no reflect and no text.
	/// </summary>
	private void processSingleAction(Effect effect)
	{
		if (!effect.RollForChance(m_HitNumber))
		{
			return;
		}

		// A reflected effect is turned back on its caster, and the old target is kept for the
		// reflected text.
		if (effect.isReflectable && effect.applyTo.character.HasEffect(EffectType.ReflectDetrimentalEffects))
		{
			effect.reflectedFromTarget = effect.target;
			effect.target = effect.caster;
			effect.reflectedFromTarget.ShowReflectedTextTargetingThis(effect.effectType.iconImage, m_HitNumber);
		}

		effect.Apply(m_HitNumber);
	}
}
