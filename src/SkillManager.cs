/*
 * Runs one skill use as a coroutine. It sets the cooldown and chooses hit targets. It then either
 * applies effects to every target at once, or instantiates the skill's ActionController prefab,
 * gives each distinct target its own EffectProcessor and waits for the controller to finish. After
 * the controller is destroyed, each processor's remaining queue is applied, opposing targets react
 * through Attacked, and dialogue hooks fire for newly wounded characters and for the end of the
 * action. The static helpers run in a fixed order: settings check, then controller setup, then
 * special-move overrides, then startAction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillManager : MonoBehaviour
{
	public BattleCharacter m_TargetedCharacter;

	public IEnumerator startSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, BattleManager bm, bool overrideNullController = false)
	{
		DialogueManager.Get().ActionStarting();

		// Only skills with skillIndex above 0 get a cooldown, and it is set one higher than the
		// configured value; e.g. cooldown 2 gives currentCooldown 3, while a cooldown of 0 leaves
		// currentCooldown untouched.
		if (skill.skillIndex > 0 && skill.cooldown > 0)
		{
			skill.currentCooldown = skill.cooldown + 1;
		}

		skill.SpawnEffects(battleCharacter, target);

		// If no controller, we do the effects on all targets and we're done
		if (skill.controller == null && overrideNullController)
		{
			// UseSkillOnAllTargets builds processors in hitTargets order, so processors[i] belongs
			// to hitTargets[i], and each one applies its whole queue immediately with no
			// controller involved.
			List<BattleCharacter> hitTargets = GetSkillHitTargets(skill, battleCharacter, target);
			List<EffectProcessor> processors = EffectProcessor.UseSkillOnAllTargets(skill, battleCharacter, hitTargets);

			for (int i = 0; i < hitTargets.Count; i++)
			{
				processors[i].processEverything(battleCharacter, hitTargets[i], true);
			}

			yield break;
		}

		// Without the override flag, a missing controller is an error and the skill does nothing
		// further.
		if (skill.controller == null)
		{
			Debug.LogError("SkillManager.startSkill: Skill " + skill.id + " is trying to play, but its controller is null.");
			yield break;
		}

		GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(skill.controller);

		if (prefab == null)
		{
			Debug.LogError("SkillManager.startSkill: Skill controller prefab " + skill.controller + " does not exist in assetbundles.");
			yield break;
		}

		ActionController actionControllerPrefab = prefab.GetComponent<ActionController>();
		// The prefab is instantiated so that the setup below changes a fresh copy rather than the
		// loaded asset.
		ActionController actionController = Object.Instantiate(actionControllerPrefab);

		// Any controller that has hits should deal damage
		AssertValidActionControllerSettings(skill, battleCharacter, target, actionController);

		// The returned list has duplicates removed and lines up index by index with
		// actionController.processors and targetChars.
		List<BattleCharacter> targetBattleCharacters = SetupActionController(skill, battleCharacter, target, actionController);

		// Store previous health amounts for target battle characters
		List<float> preActionHealthAmounts = new List<float>(targetBattleCharacters.Count);
		// Health is captured before any effect lands, so the wounded check can compare before and
		// after at the same index.
		for (int i = 0; i < targetBattleCharacters.Count; i++)
		{
			preActionHealthAmounts.Add(targetBattleCharacters[i].character.hp);
		}

		TrySetupSpecialAction(battleCharacter, target, actionController, skill, bm);
		// The controller runs as its own coroutine, and the wait below relies on Unity's
		// overloaded equality, under which a destroyed controller compares equal to null, yielding
		// one frame at a time until then.
		StartCoroutine(actionController.startAction());
		// Wait until the action controller has been destroyed
		while (actionController != null)
		{
			yield return null;
		}

		if (actionController.casterProcessor != null)
		{
			// Whatever the controller did not consume from the caster queue is applied here in one
			// batch.
			actionController.casterProcessor.processEverything(battleCharacter, target, true);
		}

		for (int i = 0; i < actionController.targetChars.Count; i++)
		{
			// Once any hit on this target was evaded during the action, none of its remaining
			// queued effects are applied.
			if (actionController.processors[i].WasEvaded())
			{
				continue;
			}

			// Read from the instance, so a getHitTrigger forced during setup takes effect here.
			bool canDeliverHit = actionController.actionSetup.getHitTrigger == getHitTriggerType.getHit;
			// processors[i] and targetBattleCharacters[i] are the same character because
			// SetupActionController adds to both lists together.
			actionController.processors[i].processEverything(battleCharacter, targetBattleCharacters[i], canDeliverHit);
		}

		// Trigger attacked ability after any damage has been applied
		for (int i = 0; i < targetBattleCharacters.Count; i++)
		{
			if (targetBattleCharacters[i].isHeroTeam != battleCharacter.isHeroTeam)
			{
				// Only targets on the other team react, and each reaction is yielded in turn.
				yield return targetBattleCharacters[i].Attacked(battleCharacter, skill);
			}
		}

		// Offensive versus defensive is decided by the primary target's team alone.
		if (battleCharacter.isHeroTeam != target.isHeroTeam)
		{
			for (int i = 0; i < targetBattleCharacters.Count; i++)
			{
				// A target counts as newly wounded only if it is alive and crossed the
				// WOUNDED_AMOUNT fraction during this action; e.g. with a fraction of 0.5 and
				// maxHP 100, going from 60 to 40 fires, while 45 to 30 does not because it was
				// already below half.
				if (!targetBattleCharacters[i].character.isDead
					&& preActionHealthAmounts[i] / targetBattleCharacters[i].character.maxHP > BattleCharacter.WOUNDED_AMOUNT
					&& targetBattleCharacters[i].character.hp / targetBattleCharacters[i].character.maxHP <= BattleCharacter.WOUNDED_AMOUNT)
				{
					DialogueManager.Get().CharacterWounded(targetBattleCharacters[i]);
				}
			}

			DialogueManager.Get().OffensiveActionFinished(battleCharacter, target);
		}
		else
		{
			DialogueManager.Get().DefensiveActionFinished(battleCharacter, target);
		}

		m_TargetedCharacter = null;
	}

	/// <summary>
	/// Mutates the instantiated controller: a cross-team direct-damage skill whose getHitTrigger is
	/// none is switched to getHit, a projectile count that differs from numTargets on a
	/// multi-target skill is only logged, and the controller is activated without auto-starting so
	/// startSkill decides when it runs.
	/// </summary>
	public static void AssertValidActionControllerSettings(Skill skill, BattleCharacter battleCharacter, BattleCharacter target, ActionController actionController)
	{
		if (actionController.actionSetup.getHitTrigger == getHitTriggerType.none &&
			battleCharacter.isHeroTeam != target.isHeroTeam && skill.doesDirectDamage)
		{
			actionController.actionSetup.getHitTrigger = getHitTriggerType.getHit;
			Debug.LogWarning(string.Format("SkillManager.startSkill: Skill with ID \"{0}\" deals damage but the action controller {1} getHitTrigger is {2}. Setting the getHitTrigger to getHit.",
				skill.id, actionController.gameObject.name, actionController.actionSetup.getHitTrigger));
		}

		if (skill.numTargets > 1 && actionController.projectileSettings.Length != skill.numTargets)
		{
			Debug.LogError(string.Format("SkillManager.startSkill: Multi-Target skill with ID \"{0}\" has {1} targets and {2} projectiles.", skill.id, skill.numTargets, actionController.projectileSettings.Length));
		}

		// Setup the action controller
		actionController.gameObject.SetActive(true);
		actionController.autoStart = false;
		// Per-target actions are on for every numTargets of 0 or more, so only negative values
		// turn them off.
		actionController.actionSetup.individualTargetActions = skill.numTargets >= 0;
	}

	/// <summary>
	/// Builds one EffectProcessor per distinct target and points projectile settings at that
	/// processor's index. E.g. hit targets [A, B, A] give targets [A, B]; processors[0] receives
	/// two SpawnEffects batches for A, projectileSettings[0] and [2] get targetIndex 0, and
	/// projectileSettings[1] gets 1.
	/// </summary>
	public static List<BattleCharacter> SetupActionController(Skill skill, BattleCharacter battleCharacter, BattleCharacter primaryTarget, ActionController actionController)
	{
		List<BattleCharacter> targetBattleCharacters = GetSkillHitTargets(skill, battleCharacter, primaryTarget);

		// If the skill spawns caster effects, they get their own processor
		if (skill.SpawnCasterEffects(battleCharacter, primaryTarget) != null)
		{
			// A new list is built from spawnedCasterEffects, so later changes to the skill's list
			// do not alter this processor's queue.
			actionController.casterProcessor = new EffectProcessor(new List<Effect>(skill.spawnedCasterEffects), skill.isPassive);
		}

		actionController.processors = new List<EffectProcessor>(targetBattleCharacters.Count);
		List<BattleCharacter> skillTargets = new List<BattleCharacter>();

		// Gather out the actual targets, and set project target indices to match
		List<GameObject> targets = new List<GameObject>(targetBattleCharacters.Count);
		for (int i = 0; i < targetBattleCharacters.Count; i++)
		{
			// Repeat entries were already handled by the inner loop of their first occurrence.
			if (targets.Contains(targetBattleCharacters[i].gameObject))
			{
				continue;
			}

			int targetIndex = targets.Count;
			targets.Add(targetBattleCharacters[i].gameObject);
			skillTargets.Add(targetBattleCharacters[i]);
			actionController.processors.Add(new EffectProcessor(new List<Effect>(), skill.isPassive));

			// Starting at i catches this entry and every later duplicate of the same character,
			// and each one adds another batch of effects.
			for (int j = i; j < targetBattleCharacters.Count; j++)
			{
				if (targetBattleCharacters[i] != targetBattleCharacters[j])
				{
					continue;
				}

				// Indices past the end of projectileSettings are skipped, so a short array only
				// leaves those extra entries unassigned.
				if (actionController.actionSetup.individualTargetActions && j < actionController.projectileSettings.Length)
				{
					actionController.projectileSettings[j].targetIndex = targetIndex;
				}

				actionController.processors[targetIndex].AddEffects(skill.SpawnEffects(battleCharacter, targetBattleCharacters[i]));
			}
		}

		actionController.targetChars = targets;
		actionController.character = battleCharacter.gameObject;
		return skillTargets;
	}

	/// <summary>
	/// numTargets 1 yields just the selected target, and 0 yields every possible target with the
	/// selected one moved to the front. Any other value yields the selected target plus numTargets
	/// - 1 random picks that may repeat and may include it again; e.g. 3 gives [target, random,
	/// random], and a negative value leaves only the selected target.
	/// </summary>
	public static List<BattleCharacter> GetSkillHitTargets(Skill skill, BattleCharacter source, BattleCharacter target)
	{
		if (skill.numTargets == 1)
		{
			return new List<BattleCharacter> { target };
		}

		List<BattleCharacter> possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(
			SkillTargetManager.GetAllPossibleTargets(source, skill));

		// ALL skills include the primary target as the first effect
		if (skill.numTargets == 0)
		{
			// Removing first keeps the primary target from appearing twice once it is inserted at
			// the front.
			if (possibleTargets.Contains(target))
				possibleTargets.Remove(target);

			possibleTargets.Insert(0, target);
			return possibleTargets;
		}

		// Wave abilities (x > 1) would iterate over the possible targets for the wave up to a max of x
		List<BattleCharacter> chosenTargets = new List<BattleCharacter>();
		int targetsRemaining = skill.numTargets;

		// First target is always the selected target
		chosenTargets.Add(target);

		// Subsequent targets are randomized
		targetsRemaining--;
		for (int p = 0; p < targetsRemaining; p++)
		{
			// Random.Range with int arguments excludes the maximum, so every index of
			// possibleTargets can be picked.
			chosenTargets.Add(possibleTargets[Random.Range(0, possibleTargets.Count)]);
		}

		return chosenTargets;
	}

	public static SkillManager createSkillManager()
	{
		GameObject obj = new GameObject("Skill Manager");
		return obj.AddComponent<SkillManager>();
	}

	/// <summary>
	/// Scans the effects in order. A ReuseLastSkill effect sets up the reuse override and returns
	/// at once, even if FullTeamCombo effects came before it. Otherwise any FullTeamCombo effects
	/// build a combo chain, and a direct-damage skill without them may pick up a friendship combo.
	/// </summary>
	private void TrySetupSpecialAction(BattleCharacter battleCharacter, BattleCharacter target, ActionController actionController, Skill skill, BattleManager battleManager)
	{
		List<Effect> fullTeamComboEffects = new List<Effect>(skill.spawnedEffects.Count);
		for (int i = 0; i < skill.spawnedEffects.Count; i++)
		{
			if (skill.spawnedEffects[i].type == EffectType.FullTeamCombo)
			{
				fullTeamComboEffects.Add(skill.spawnedEffects[i]);
			}

			// Reuse Last Skill is triggered by only one effect
			// no need to combine multiple of the effect type
			if (skill.spawnedEffects[i].type == EffectType.ReuseLastSkill)
			{
				SetupReuseLastSkill(target, actionController);
				return;
			}
		}

		if (fullTeamComboEffects.Count > 0)
		{
			SetupFullTeamCombo(fullTeamComboEffects, target, actionController);
		}
		else if (skill.doesDirectDamage)
		{
			actionController.acOverride = SpecialMoveStarter.TryFindFriendshipCombo(battleCharacter, target, actionController);
		}
	}

	private void SetupFullTeamCombo(List<Effect> fullTeamComboEffects, BattleCharacter target, ActionController actionController)
	{
		ActionController currentActionController = actionController;
		// Each qualifying character's combo controller is attached to the current controller, and
		// the chain then continues from that combo's overrideActionController, so combos follow
		// the order GetAllCurrentCharacters returns.
		foreach (BattleCharacter currentCharacter in BattleManager.GetAllCurrentCharacters())
		{
			bool meetsRequirements = false;
			for (int i = 0; i < fullTeamComboEffects.Count; i++)
			{
				// A character qualifies if the requirements of any one FullTeamCombo effect are
				// met.
				if (FullTeamComboEffect.MeetsRequirements(fullTeamComboEffects[i], currentCharacter))
				{
					meetsRequirements = true;
					break;
				}
			}

			if (meetsRequirements)
			{
				currentActionController.acOverride = SpecialMoveStarter.CreateFriendshipComboController(currentCharacter, target, currentActionController);
				if (currentActionController.acOverride == null)
				{
					// When no combo controller is created, the chain stays on the same controller,
					// so the next qualifying character is attached there instead.
					continue;
				}
				currentActionController.acOverride.playComboText = false;
				currentActionController = currentActionController.acOverride.overrideActionController;
			}
		}
	}

	private void SetupReuseLastSkill(BattleCharacter target, ActionController actionController)
	{
		actionController.acOverride = SpecialMoveStarter.CreateReuseLastSkillController(target, actionController);
		actionController.acOverride.playComboText = false;
	}
}
