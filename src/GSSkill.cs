using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Core;

/// <summary>
/// One version of a skill: rows share a skillID and differ by awakenLevel. A skill applies up to
/// three effects to each target (effectN, scaled by fractionN), one to its caster, and may chain
/// into a further skill (sequenceSkillID). The runtime Skill derives from it.
/// </summary>
[Serializable]
public class GSSkill : GSStaticData<GSSkill>
{
	public string skillID;
	public int awakenLevel;
	public string displayName;
	public string description;
	public string upgradeDescription;
	public string img;
	public string controller;
	public int cooldown;
	/// <summary>1: the chosen target; 0: every possible target; N: the chosen one and N-1 random ones.</summary>
	public int numTargets = 1;
	public SkillTargetType targetType;
	public bool isPassive;
	public int sameRaceRequired;
	public string effect1;
	public string effect2;
	public string effect3;
	public float fraction1 = 1f;
	public float fraction2 = 1f;
	public float fraction3 = 1f;
	public string casterEffect1;
	public float casterFraction1 = 1f;
	public string sequenceSkillID;

	private static Dictionary<string, List<GSSkill>> s_BySkillID;
	private List<GSEffect> _staticEffects;
	private List<GSEffect> _staticEffectsWithSequences;

	[JsonIgnore] public string localizedDisplayName { get { return LocUtil.Localize(displayName); } }
	[JsonIgnore] public string localizedDescription { get { return LocUtil.Localize(description); } }
	[JsonIgnore] public string localizedUpgradeDescription { get { return LocUtil.Localize(upgradeDescription); } }

	[JsonIgnore] public bool isAOE { get { return numTargets != 1; } }

	[JsonIgnore] public GSSkill sequenceStaticSkill { get { return Str.IsEmpty(sequenceSkillID) ? null : ByID(sequenceSkillID); } }

	[JsonIgnore] public GSEffect staticCasterEffect { get { return Str.IsEmpty(casterEffect1) ? null : GSEffect.ByID(casterEffect1); } }

	/// <summary>The skill's own target effects, in slot order.</summary>
	[JsonIgnore] public List<GSEffect> staticEffects
	{
		get
		{
			if (_staticEffects == null)
			{
				_staticEffects = new List<GSEffect>(3);
				foreach (string effectID in new[] { effect1, effect2, effect3 })
				{
					GSEffect effect = Str.IsEmpty(effectID) ? null : GSEffect.ByID(effectID);
					if (effect != null)
					{
						_staticEffects.Add(effect);
					}
				}
			}
			return _staticEffects;
		}
	}

	/// <summary>
	/// Every effect that using the skill applies: caster and target effects with their sequences,
	/// for this skill and each chained skill.
	/// </summary>
	[JsonIgnore] public List<GSEffect> staticEffectsWithSequences
	{
		get
		{
			if (_staticEffectsWithSequences == null)
			{
				_staticEffectsWithSequences = CollectEffectsWithSequences();
			}
			return _staticEffectsWithSequences;
		}
	}

	List<GSEffect> CollectEffectsWithSequences()
	{
		var result = new List<GSEffect>();
		var skillsSeen = new HashSet<string>();
		for (GSSkill skill = this; skill != null && skillsSeen.Add(skill.id); skill = skill.sequenceStaticSkill)
		{
			if (skill.staticCasterEffect != null)
			{
				AddWithSequence(skill.staticCasterEffect, result);
			}
			foreach (GSEffect effect in skill.staticEffects)
			{
				AddWithSequence(effect, result);
			}
		}
		return result;
	}

	static void AddWithSequence(GSEffect effect, List<GSEffect> into)
	{
		for (GSEffect cur = effect; cur != null && !into.Contains(cur); cur = cur.sequenceStaticEffect)
		{
			into.Add(cur);
		}
	}

	/// <summary>
	/// staticEffectsWithSequences plus every effect those can apply in turn (effectID and else
	/// branches), each once.
	/// </summary>
	public List<GSEffect> FindAllPossibleStaticEffects()
	{
		var result = new List<GSEffect>(staticEffectsWithSequences);
		for (int i = 0; i < result.Count; i++)
		{
			GSEffect effect = result[i];
			if (effect.appliesNonSequenceEffects && GSEffect.IDExists(effect.effectID))
			{
				AddWithSequence(GSEffect.ByID(effect.effectID), result);
			}
			if (!Str.IsEmpty(effect.elseSequenceID) && GSEffect.IDExists(effect.elseSequenceID))
			{
				AddWithSequence(GSEffect.ByID(effect.elseSequenceID), result);
			}
		}
		return result;
	}

	[JsonIgnore] public bool doesDirectDamage { get { return staticEffectsWithSequences.Any(x => x.doesDirectDamage); } }

	/// <summary>Damage that comes later rather than on the hit: damage over time.</summary>
	[JsonIgnore] public bool doesIndirectDamage { get { return staticEffectsWithSequences.Any(x => x.type == EffectType.DamageOverTime || x.type == EffectType.Poison); } }

	public void CacheStaticEffects()
	{
		_staticEffects = null;
		_staticEffectsWithSequences = CollectEffectsWithSequences();
	}

	public virtual void ClearCache()
	{
		_staticEffects = null;
		_staticEffectsWithSequences = null;
	}

	/// <summary>
	/// Every version (awaken level) of a skill. An overridden skill id (an enemy's override) may
	/// also name one row directly. Null when nothing matches.
	/// </summary>
	public static List<GSSkill> BySkillID(string skillID, bool overridden = false)
	{
		if (s_BySkillID == null)
		{
			s_BySkillID = data.Values.Where(x => !Str.IsEmpty(x.skillID)).GroupBy(x => x.skillID).ToDictionary(x => x.Key, x => x.OrderBy(s => s.awakenLevel).ToList());
		}
		List<GSSkill> list;
		if (skillID != null && s_BySkillID.TryGetValue(skillID, out list))
		{
			return list;
		}
		if (overridden && IDExists(skillID))
		{
			return new List<GSSkill> { ByID(skillID) };
		}
		return null;
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_BySkillID = null;
	}
}
