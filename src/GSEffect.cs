using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

/// <summary>
/// One static effect row of a skill: what kind it is (typeID names an EffectType, or a row of the
/// EffectType table), which stat of whom it reads and changes, its chance and duration, and the
/// effect that follows it (sequenceID). The runtime Effect derives from it.
/// </summary>
[Serializable]
public class GSEffect : GSStaticData<GSEffect>
{
	public string typeID;
	public EffectTargetType statAffectedTarget = EffectTargetType.Target;
	public StatType statAffected;
	public EffectTargetType statSourceTarget = EffectTargetType.Caster;
	public StatType statSource;
	public float statSourceFraction;
	public float chance = 1f;
	public int duration;
	public string sequenceID;
	public string effectID;
	public float sequenceFraction = 1f;
	public int stacksRequired;
	public EffectType resistanceType;
	public float chanceToResist;
	public bool isVisible = true;
	public string property;
	public string elseSequenceID;
	public bool overrideFactors;

	static readonly HashSet<EffectType> s_Beneficial = new HashSet<EffectType> {
		EffectType.Buff, EffectType.Shield, EffectType.WyldShield, EffectType.Regenerate, EffectType.TrueStrike,
		EffectType.PierceDefense, EffectType.Taunt, EffectType.Evasion, EffectType.Counter, EffectType.ChargeUp,
		EffectType.Deathless, EffectType.LastGasp, EffectType.GoFirst, EffectType.Resistance, EffectType.DetrimentalEffectImmune,
		EffectType.ReflectDetrimentalEffects, EffectType.Reflect, EffectType.ConvertDamage, EffectType.ProcOnHit,
		EffectType.Threshold, EffectType.StatCopy };
	static readonly HashSet<EffectType> s_Detrimental = new HashSet<EffectType> {
		EffectType.Debuff, EffectType.Stun, EffectType.Freeze, EffectType.Chill, EffectType.Tangle, EffectType.Silence,
		EffectType.SkillLockout, EffectType.Poison, EffectType.DamageOverTime, EffectType.Wound, EffectType.Mark,
		EffectType.CantCrit, EffectType.CantBeCrit, EffectType.ReviveBlock, EffectType.BeneficialEffectImmune };

	private EffectType? _type;
	private GSEffectType _effectType;
	private bool _effectTypeLooked;

	/// <summary>
	/// The kind: typeID itself when it is an EffectType name, else the type of the EffectType row
	/// it names.
	/// </summary>
	[JsonIgnore] public EffectType type
	{
		get
		{
			if (_type == null)
			{
				EffectType parsed;
				if (!Str.IsEmpty(typeID) && Enum.TryParse(typeID, out parsed))
				{
					_type = parsed;
				}
				else
				{
					_type = GSEffectType.IDExists(typeID) ? GSEffectType.ByID(typeID).type : EffectType.None;
				}
			}
			return _type.Value;
		}
	}

	[JsonIgnore] public GSEffectType effectType
	{
		get
		{
			if (!_effectTypeLooked)
			{
				_effectType = LookupEffectType();
				_effectTypeLooked = true;
			}
			return _effectType;
		}
	}

	protected virtual GSEffectType LookupEffectType()
	{
		return GSEffectType.ByID(typeID);
	}

	[JsonIgnore] public GSEffect sequenceStaticEffect { get { return Str.IsEmpty(sequenceID) ? null : ByID(sequenceID); } }

	[JsonIgnore] public bool isBeneficial { get { return s_Beneficial.Contains(type); } }
	[JsonIgnore] public bool isDetrimental { get { return s_Detrimental.Contains(type); } }
	/// <summary>Effects that stay on the character (stacked) rather than acting once.</summary>
	[JsonIgnore] public bool isBuffOrDebuff { get { return isBeneficial || isDetrimental || type == EffectType.OverrideAffinity || type == EffectType.TriggerOnStackCount; } }
	[JsonIgnore] public bool doesDirectDamage { get { return type == EffectType.Damage || type == EffectType.Snipe; } }
	/// <summary>A duration of 0 or less never runs out (passives, auras).</summary>
	[JsonIgnore] public bool isPermanent { get { return duration <= 0; } }
	[JsonIgnore] public bool isAuraApplication { get { return effectType != null && effectType.isAura; } }

	[JsonIgnore] public virtual bool isHeal { get { return type == EffectType.Heal; } }
	[JsonIgnore] public virtual bool canCrit { get { return doesDirectDamage; } }
	[JsonIgnore] public virtual bool isCleansable { get { return isBuffOrDebuff; } }
	[JsonIgnore] public virtual bool isTransferable { get { return isBuffOrDebuff; } }
	[JsonIgnore] public virtual bool storesAmount { get { return false; } }
	[JsonIgnore] public virtual bool countsAsActionControllerHit { get { return doesDirectDamage; } }
	[JsonIgnore] public virtual bool rendersInactive { get { return type == EffectType.Freeze; } }
	[JsonIgnore] public virtual bool preventsHealing { get { return false; } }
	[JsonIgnore] public virtual bool preventsDamage { get { return type == EffectType.ConvertDamage; } }
	[JsonIgnore] public virtual bool hasNoDirectEffect { get { return false; } }
	/// <summary>Whether effectID names another effect that this one applies.</summary>
	[JsonIgnore] public virtual bool appliesNonSequenceEffects { get { return !Str.IsEmpty(effectID); } }

	public virtual void ClearCache()
	{
		_type = null;
		_effectType = null;
		_effectTypeLooked = false;
	}
}
