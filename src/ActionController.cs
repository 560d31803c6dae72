using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one use of a skill (instantiated from the skill's controller prefab): the caster's action
/// animation, then hitCount hits, each applying the effects that the target's processor releases
/// for that hit (the last hit releases the rest), then any follow-up (acOverride), then it
/// destroys itself; SkillManager waits for that.
/// </summary>
public class ActionController : MonoBehaviour
{
	[Serializable]
	public class ActionSetup
	{
		public getHitTriggerType getHitTrigger = getHitTriggerType.getHit;
		/// <summary>Each target is hit by its own projectile rather than all at once.</summary>
		public bool individualTargetActions;
		public int actionNum;
		public int hitCount = 1;
		/// <summary>Seconds from the start of the action to the first hit, and between hits.</summary>
		public float firstHitTime = 0.5f;
		public float hitSpacing = 0.25f;
		public float recoverTime = 0.5f;
	}

	[Serializable]
	public class ProjectileSettings
	{
		public int targetIndex;
		public float travelTime = 0.3f;
	}

	public ActionSetup actionSetup = new ActionSetup();
	public ProjectileSettings[] projectileSettings = new ProjectileSettings[0];
	public bool autoStart = true;
	/// <summary>Whether the camera punches in on the final hit.</summary>
	public bool playCutScene = true;
	public float cutScenePunchFOV = 6.0f;

	[NonSerialized] public GameObject character;
	[NonSerialized] public List<GameObject> targetChars = new List<GameObject>();
	[NonSerialized] public List<EffectProcessor> processors = new List<EffectProcessor>();
	[NonSerialized] public EffectProcessor casterProcessor;
	[NonSerialized] public ACOverride acOverride;

	private void Start()
	{
		if (autoStart)
		{
			StartCoroutine(startAction());
		}
	}

	public IEnumerator startAction()
	{
		ShardOfWhispersMaskSwitcher maskSwitcher = GetComponent<ShardOfWhispersMaskSwitcher>();
		if (maskSwitcher != null && character != null)
		{
			yield return maskSwitcher.PerformMaskSwitch(this);
		}

		BattleCharacter caster = character != null ? character.GetComponent<BattleCharacter>() : null;
		if (caster != null)
		{
			caster.battleChar.SetAnimatorActionNum(actionSetup.actionNum);
			caster.battleChar.SetAnimatorTriggerByHash(BattleChar.ANIMATOR_TRIGGER_ACTION);
		}
		yield return new WaitForSeconds(actionSetup.firstHitTime);

		int hits = Mathf.Max(1, actionSetup.hitCount);
		for (int hit = 0; hit < hits; ++hit)
		{
			bool finalHit = hit == hits - 1;
			yield return new WaitForSeconds(TravelTime());
			for (int t = 0; t < targetChars.Count && t < processors.Count; ++t)
			{
				BattleCharacter target = targetChars[t] != null ? targetChars[t].GetComponent<BattleCharacter>() : null;
				if (caster == null || target == null)
				{
					continue;
				}
				bool wasAlive = !target.character.isDead;
				processors[t].processActionQueue(caster, target, finalHit, finalHit && acOverride == null);
				if (actionSetup.getHitTrigger == getHitTriggerType.getHit && wasAlive && target.isHeroTeam != caster.isHeroTeam && !processors[t].WasEvaded())
				{
					target.battleChar.TriggerAnimatorHit();
				}
			}
			if (finalHit && playCutScene && CameraMovementController.Instance() != null)
			{
				CameraMovementController.Instance().StartPunch(cutScenePunchFOV, actionSetup.recoverTime);
			}
			if (!finalHit)
			{
				yield return new WaitForSeconds(actionSetup.hitSpacing);
			}
		}

		if (acOverride != null)
		{
			yield return acOverride.Play();
		}
		yield return new WaitForSeconds(actionSetup.recoverTime);
		Destroy(gameObject);
	}

	/// <summary>The longest projectile flight, when each target has its own projectile.</summary>
	private float TravelTime()
	{
		float time = 0f;
		if (actionSetup.individualTargetActions)
		{
			foreach (ProjectileSettings projectile in projectileSettings)
			{
				time = Mathf.Max(time, projectile.travelTime);
			}
		}
		return time;
	}
}
