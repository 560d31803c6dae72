/*
 * Decides whether a teammate joins an attack with a friendship combo and builds the override
 * controller that runs it, and can also build a controller that replays a character's last skill.
 * TryFindFriendshipCombo checks that the action hit and that a BattleManager exists, then
 * GetFriendForCombo gathers eligible teammates with their proc chances and rolls once for one of
 * them. CreateFriendshipComboController instantiates that friend's skill controller and links it
 * to the original ActionController.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using DB;

public class SpecialMoveStarter
{
	/// <summary>
	/// Single.MinValue leaves chances alone; any value zero or above replaces every candidate's
	/// proc chance, e.g. 0 makes the roll never succeed.
	/// </summary>
	public static float tutorialFriendComboForceVal = Single.MinValue;

	public class AvailableCombo
	{
		public float m_ProcChance;
		public BattleCharacter m_Character;
	}

	/// <summary>
	/// Returns null for an action with no hit trigger, with no BattleManager in the scene, or when
	/// no friend wins the roll; otherwise the combo controller.
	/// </summary>
	public static ACOverride TryFindFriendshipCombo(BattleCharacter attacker, BattleCharacter target, ActionController ac)
	{
		// Abort if no hit was made.
		if (ac.actionSetup.getHitTrigger == getHitTriggerType.none)
		{
			return null;
		}
		
		// Abort if there's no battle manager.
		BattleManager bm = UnityEngine.Object.FindObjectOfType<BattleManager>();
		if (bm == null)
		{
			return null;
		}

		BattleCharacter comboChar = GetFriendForCombo(attacker, target);

		if (comboChar == null)
		{
			return null;
		}

		return CreateFriendshipComboController(comboChar, target, ac);
	}

	/// <summary>
	/// Expects the prefab at the skill's controller path to carry an AdditionalAttackOverride,
	/// whose override controller is set up against the given target and then linked to ac. Each
	/// failure logs an error and returns null.
	/// </summary>
	public static ACOverride CreateFriendshipComboController(BattleCharacter comboCharacter, BattleCharacter target, ActionController ac)
	{
		if (target == null)
		{
			Debug.LogError("SpecialMoveStarter.CreateFriendshipComboController: Could not start friendship combo, null target.");
			return null;
		}

		Skill skill = comboCharacter.character.friendshipSkill;
		if (skill == null)
		{
			Debug.LogError("SpecialMoveStarter.CreateFriendshipComboController: Could not start friendship combo, character with id " + comboCharacter.character.id + " does not not have a friendship combo skill.");
			return null;
		}

		GameObject acPrefab = DMBundleUtil.LoadAsset<GameObject>(skill.controller);
		if (acPrefab == null)
		{
			Debug.LogError("SpecialMoveStarter.CreateFriendshipComboController: Could not start friendship combo, " + skill.controller + " does not exist.");
			return null;
		}

		GameObject go = UnityEngine.Object.Instantiate(acPrefab) as GameObject;
		AdditionalAttackOverride acOverride = go.GetComponent<AdditionalAttackOverride>();
		if (acOverride == null)
		{
			Debug.LogError("SpecialMoveStarter.CreateFriendshipComboController: Could not start friendship combo, " + skill.controller + " is not a valid combo controller.");
			return null;
		}
		SkillManager.SetupActionController(skill, comboCharacter, target, acOverride.overrideActionController);
		acOverride.setAC(ac);

		return acOverride;
	}

    /// <summary>
    /// Keeps the previous primary target if it is still valid, else picks a random valid target;
    /// returns null when there is no last skill, no valid target, or no usable controller prefab.
    /// </summary>
    public static ACOverride CreateReuseLastSkillController(BattleCharacter comboCharacter, ActionController ac)
    {
        Skill skill = comboCharacter.lastUsedSkill.skill;

        if (skill != null)
        {
            // NOTE: Recalculate target using previous target.  If the skill is not targetting anyone, then pick a random target using the skill's target palette.
            List<BattleCharacter> possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets( comboCharacter, skill ));
			if (possibleTargets.Count <= 0)
			{
				Debug.LogError("SpecialMoveStarter.CreateReuseLastSkillController: Could not reuse last skill, no valid targets.");
				return null;
			}

			BattleCharacter comboTarget = comboCharacter.lastUsedSkill.primaryTarget;
			if (!possibleTargets.Contains(comboTarget))
			{
				comboTarget = possibleTargets [UnityEngine.Random.Range (0, possibleTargets.Count)];
			}

			GameObject acPrefab = DMBundleUtil.LoadAsset<GameObject>(skill.controller);
			if (acPrefab == null)
			{
				Debug.LogError("SpecialMoveStarter.CreateReuseLastSkillController: Could not reuse last skill, " + skill.controller + " does not exist.");
				return null;
			}

			ActionController prefabAC = acPrefab.GetComponent<ActionController>();
			if (prefabAC == null)
			{
				Debug.LogError("SpecialMoveStarter.CreateReuseLastSkillController: Could not reuse last skill, " + skill.controller + " is not an action controller.");
				return null;
			}

            // NOTE: Prepare for charge state if previously done so.
            if (comboCharacter.lastUsedSkill.chargedSkill)
            {
                comboCharacter.battleChar.SetAnimatorChargingUp(true);
            }

			GameObject go = new GameObject("Reuse_" + skill.controller);
			AdditionalAttackOverride acOverride = go.AddComponent<AdditionalAttackOverride>();
			// Only the prefab's ActionController is copied; a fresh GameObject carries the
			// override wrapper.
			acOverride.overrideActionController = UnityEngine.Object.Instantiate( prefabAC );
			SkillManager.AssertValidActionControllerSettings(skill, comboCharacter, comboTarget, acOverride.overrideActionController);
			acOverride.overrideActionController.playCutScene = false;
			SkillManager.SetupActionController(skill, comboCharacter, comboTarget, acOverride.overrideActionController);
			acOverride.setAC(ac);

			return acOverride;
        }
        else
        {
            return null;
        }


    }

	/// <summary>
	/// A teammate qualifies only with a friendship skill, while not rendered inactive and not dead.
	/// </summary>
	public static bool IsAvailableForTeamCombo(BattleCharacter battleCharacter)
	{
		return battleCharacter.character.friendshipSkill != null &&		
		!battleCharacter.character.IsRenderedInactive() && !battleCharacter.character.isDead;
	}

	/// <summary>
	/// Battle tests use a flat 5%; otherwise the chance comes from the friendship level between the
	/// two characters' classes, and the devFriendlyHeroes cheat forces 100%.
	/// </summary>
	private static float GetFriendshipChance(BattleCharacter triggeringCharacter, BattleCharacter comboCharacter)
	{
		if (BattleInitData.isBattleTest)
		{
			return 0.05f;
		}

		int friendshipLevel = BlitzHelper.currentUser.GetFriendshipLevel(triggeringCharacter.character.classID, comboCharacter.character.classID);
		float chance = FriendshipDB.GetComboChance(friendshipLevel);

		return (DevCheats.devFriendlyHeroes ? 1.0f : chance);
	}

	/// <summary>
	/// Fires only when attacker and target are on opposing teams; candidates are teammates other
	/// than attacker and target.
	/// </summary>
	private static BattleCharacter GetFriendForCombo(BattleCharacter attacker, BattleCharacter target)
	{
		if (attacker.isHeroTeam == target.isHeroTeam)
		{
			return null;
		}

		List<AvailableCombo> availableCombo = new List<AvailableCombo>();
		foreach (BattleCharacter friend in BattleManager.GetAllCurrentCharacters())
		{
			if (friend.isHeroTeam != attacker.isHeroTeam)
			{
				continue;
			}

			if (friend.GetInstanceID() == attacker.GetInstanceID() || friend.GetInstanceID() == target.GetInstanceID())
			{
				continue;
			}

			if (!IsAvailableForTeamCombo(friend))
			{
				continue;
			}

			Skill friendSkill = friend.character.friendshipSkill;
			// Hero-team attackers accept Enemies skills as well as Any and AnyExclusive; other
			// attackers accept only Any and AnyExclusive.
			if ((attacker.isHeroTeam && friendSkill.targetType == SkillTargetType.Enemies)
			     || friendSkill.targetType == SkillTargetType.Any
			     || friendSkill.targetType == SkillTargetType.AnyExclusive)
			{
				// A healing skill still qualifies, but is flagged in the log since it will land on
				// an enemy.
				if (friendSkill.staticEffects.Exists(x => x.isHeal))
				{
					Debug.LogError("SpecialMoveStarter.GetFriendForCombo: Skill " + friendSkill.id + " heals and will be cast on an enemy. This seems weird?");
				}

				float chance = GetFriendshipChance(attacker, friend);
				// Chances at or below EPSILON are dropped before the tutorial override applies.
				if (chance > Core.Util.EPSILON)
				{
					AvailableCombo combo = new AvailableCombo();
					combo.m_ProcChance = chance;
					combo.m_Character = friend;
					
					if (tutorialFriendComboForceVal >= 0.0f)
					{
						combo.m_ProcChance = tutorialFriendComboForceVal;
					}

					availableCombo.Add(combo);
				}
			}
		}



		// One candidate is picked uniformly and rolled once, so three candidates at 0.3, 0.5 and
		// 1.0 yield a combo with probability (0.3+0.5+1.0)/3, about 0.6.
		if (availableCombo.Count > 0)
		{
			int pickIndex = UnityEngine.Random.Range(0, availableCombo.Count);
			if (UnityEngine.Random.Range(0.0f, 1.0f) < availableCombo[pickIndex].m_ProcChance)
			{
				return availableCombo[pickIndex].m_Character;
			}
		}

		return null;
	}
}
