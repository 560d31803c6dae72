using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Chooses a skill and a target for a fighter that the player does not control (enemies, and
/// heroes under auto battle), then hands them to BattleManager.UseSkill.
/// Each usable skill is scored with its best target: a ready skill with a cooldown beats the basic
/// attack; damage goes to the enemy that takes the most from it (affinity) and is closest to
/// dying; heals go to the most wounded ally and are not used while nobody is hurt; revives go to
/// a fallen ally. character.useSkillsInSequence uses the skills in slot order instead, and
/// character.aiOverride (0..1, when set) is the chance to play the best move rather than a
/// random one.
/// </summary>
public class CPUController
{
	private readonly BattleCharacter m_BattleCharacter;
	private int m_SequenceIndex;

	public CPUController(BattleCharacter battleCharacter)
	{
		m_BattleCharacter = battleCharacter;
	}

	public void startCPUTurn()
	{
		Skill skill;
		BattleCharacter target;
		if (!ChooseAction(out skill, out target))
		{
			Debug.LogWarning("CPUController.startCPUTurn: " + m_BattleCharacter.name + " has no usable skill with a target.");
			return;
		}
		m_BattleCharacter.selectedSkill = skill;
		BattleManager.Instance().UseSkill(m_BattleCharacter, target, skill);
	}

	public bool ChooseAction(out Skill bestSkill, out BattleCharacter bestTarget)
	{
		bestSkill = null;
		bestTarget = null;
		var options = new List<KeyValuePair<Skill, List<SkillTargetManager.SkillTarget>>>();
		foreach (Skill skill in m_BattleCharacter.activeSkills)
		{
			if (!skill.IsUseable() || !skill.isEnabled)
			{
				continue;
			}
			List<SkillTargetManager.SkillTarget> targets = SkillTargetManager.GetAllPossibleTargets(m_BattleCharacter, skill);
			if (targets.Count > 0)
			{
				options.Add(new KeyValuePair<Skill, List<SkillTargetManager.SkillTarget>>(skill, targets));
			}
		}
		if (options.Count == 0)
		{
			return false;
		}

		Character character = m_BattleCharacter.character;
		if (character.useSkillsInSequence)
		{
			var inOrder = options.OrderBy(x => (m_BattleCharacter.activeSkills.IndexOf(x.Key) - m_SequenceIndex + 100) % m_BattleCharacter.activeSkills.Count).First();
			m_SequenceIndex = (m_BattleCharacter.activeSkills.IndexOf(inOrder.Key) + 1) % m_BattleCharacter.activeSkills.Count;
			bestSkill = inOrder.Key;
			bestTarget = Best(inOrder.Key, inOrder.Value);
			return true;
		}

		float smartness = character.aiOverride >= 0f ? character.aiOverride : 1f;
		if (Random.value > smartness)
		{
			var pick = options[Random.Range(0, options.Count)];
			bestSkill = pick.Key;
			bestTarget = pick.Value[Random.Range(0, pick.Value.Count)].GetCharacter();
			return true;
		}

		int bestScore = int.MinValue;
		foreach (var option in options)
		{
			BattleCharacter target = Best(option.Key, option.Value);
			int score = SkillScore(option.Key) + option.Value.First(x => x.GetCharacter() == target).m_Points;
			if (score > bestScore)
			{
				bestScore = score;
				bestSkill = option.Key;
				bestTarget = target;
			}
		}
		return bestSkill != null;
	}

	/// <summary>Scores every target in place (m_Points) and returns the highest.</summary>
	private BattleCharacter Best(Skill skill, List<SkillTargetManager.SkillTarget> targets)
	{
		bool heals = skill.staticEffectsWithSequences.Any(x => x.isHeal);
		bool revives = skill.staticEffectsWithSequences.Any(x => x.type == EffectType.Revive);
		foreach (SkillTargetManager.SkillTarget target in targets)
		{
			Character other = target.GetCharacter().character;
			float missing = other.maxHP > 0f ? 1f - other.hp / other.maxHP : 0f;
			if (revives && other.isDead)
			{
				target.m_Points += 200;
			}
			else if (heals)
			{
				target.m_Points = (int)(missing * 200f);
			}
			else if (target.GetCharacter().isHeroTeam != m_BattleCharacter.isHeroTeam)
			{
				target.m_Points += (int)(missing * 50f + (m_BattleCharacter.character.GetAffinityDamageModifier(other) - 1f) * 100f);
			}
		}
		return targets.OrderByDescending(x => x.m_Points).First().GetCharacter();
	}

	/// <summary>A skill with a cooldown (a special) is worth more than the basic attack; a heal with nobody hurt is worth nothing.</summary>
	private int SkillScore(Skill skill)
	{
		if (skill.staticEffectsWithSequences.Any(x => x.isHeal) && !m_BattleCharacter.GetAllies().Any(x => !x.character.isDead && x.character.hp < x.character.maxHP))
		{
			return -1000;
		}
		return skill.cooldown * 50;
	}
}
