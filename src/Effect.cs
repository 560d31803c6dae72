/*
 * Turns a static effect definition into a live battle effect for one skill, caster and target,
 * then works out its numbers, applies it and drives its visuals. FromStaticEffect picks the
 * concrete class by name and copies the definition in. Values flow from effectPower through
 * durationFactor into amountForPower to give amount. Damage and heal previews are summed over a
 * chain of follow-up effects that sequenceEffect builds lazily, and each link's previousAmount is
 * seeded by the link before it. Apply sends the effect down one of four paths: damage, buff or
 * debuff, heal, or a special coroutine. The shared breakdown string is cleared by amount and
 * baseDamage and added to by most other calculations. CleanUp tears down the sound, material and
 * FX objects once.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Live effect whose definition fields come from GSEffect and are copied in by FromStaticEffect.
/// Its battle-time state (caster, target, remaining turns, stored amounts and FX objects) lives in
/// the fields below.
/// </summary>
public class Effect : GSEffect {
    /// <summary>
    /// Handle returned by StatusEffects.ApplyEffect when a material is applied. It stays -1 until
    /// InstantiateEffectFXMaterial sets it, and CleanUp passes it to StatusEffects.EndEffect.
    /// </summary>
    public int effectFXMaterialID = -1;
    /// <summary>
    /// Holds the most recent object made by InstantiateEffectFXPrefab or InstantiateTriggeredFX.
    /// Each call overwrites it, and CleanUp destroys whatever it holds at that time.
    /// </summary>
    public UnityEngine.GameObject effectFXGameObject;
    /// <summary>
    /// Created once by InstantiateEffect2dFX and reused by later 2d animations. StopSpineAnimation
    /// and CleanUp destroy it.
    /// </summary>
    public UnityEngine.GameObject effect2dFXGameObject;
    /// <summary>
    /// Multiplier applied in effectPower after statSourceFraction, unless overrideFactors is set.
    /// RollForChance also compares it with a property minimum before it calls out a failed roll.
    /// </summary>
    public float effectFraction = 1f;
    /// <summary>
    /// When this is set, PlayTextWhenApplied posts its text on this character's battle-text queue
    /// instead of the queue of applyTo.
    /// </summary>
    public BattleCharacter reflectedFromTarget;
    public BattleCharacter caster;
    public BattleCharacter target;
    public Skill sourceSkill;
    /// <summary>
    /// Starts equal to duration in FromStaticEffect. ShouldBeRemoved checks it against zero.
    /// </summary>
    public int durationRemaining;
    /// <summary>
    /// The value read by StatType.result. It is written by the preceding link of a sequence: the
    /// sequenceEffect getter writes it, and ApplyHealEffect, ApplyDamage and PreviewEffect
    /// overwrite it later.
    /// </summary>
    public float previousAmount;
    /// <summary>
    /// Rounded amount stored by InitializeBuffOrDebuff when storesAmount is true. For Shield
    /// effects, ApplyDamage uses it as the remaining absorption and reduces it as damage is taken.
    /// </summary>
    public float setAmount;
    public bool isPassive;
    public bool isPreview;
    /// <summary>
    /// Human-readable trace of how a value was computed. amount and baseDamage reset it, and the
    /// calculation and application steps append to it. ApplyHeal and ApplyDamage pass it on to the
    /// character.
    /// </summary>
    public string breakdown;
    /// <summary>
    /// Set once by CleanUp. The FX creation methods check it so that assets loaded after clean-up
    /// are not attached to the character.
    /// </summary>
    protected bool cleanedUp;
    /// <summary>
    /// Task created by Apply to run ApplySpecial on the TaskManager.
    /// </summary>
    protected Core.TaskManager.Task specialApplicationTask;
    /// <summary>
    /// Caches for the sequence and sequenceEffect getters. ClearCache resets both so they are
    /// rebuilt on the next read.
    /// </summary>
    protected System.Collections.Generic.List<Effect> _sequence;
    protected Effect _sequenceEffect;

    public Effect() {
    }

    /// <summary>
    /// Builds a live effect from a static definition. The class is chosen by name: a type string T
    /// resolves to a class named TEffect, and base Effect is used if no such class is found. Every
    /// definition field is copied, the skill, caster, target and fraction are bound, and the
    /// remaining duration is set to the full duration. On a null definition it logs an error and
    /// returns null.
    /// </summary>
    public static Effect FromStaticEffect(GSEffect staticEffect, Skill sourceSkill, BattleCharacter caster, BattleCharacter target, float effectFraction = 1) {
        Effect effect;
        System.Type type;
        if (staticEffect == null) {
            // Both branches of this message read caster, so caster must not be null even when the
            // definition is missing. When sourceSkill is null, the message names the caster's
            // character id instead of a skill id.
            UnityEngine.Debug.LogError(sourceSkill == null ? ("GSEffect.FromStaticEffect: Null skill on character with id " + caster.character.id + ".") : ("GSEffect.FromStaticEffect: Null effect on skill with ID " + sourceSkill.id + "."), caster.gameObject);
            return null;
        } else {
            // The name passed to Type.GetType is unqualified, so a matching subclass must have no
            // namespace and be findable from this assembly.
            type = System.Type.GetType(staticEffect.type + "Effect");
            if (type == null) {
                type = typeof(Effect);
            }
            // Calls the public parameterless constructor, so every subclass that can be chosen
            // here needs one.
            effect = (Effect)type.GetConstructor(System.Type.EmptyTypes).Invoke(new object[0]);
            effect.id = staticEffect.id;
            effect.typeID = staticEffect.typeID;
            effect.statAffectedTarget = staticEffect.statAffectedTarget;
            effect.statAffected = staticEffect.statAffected;
            effect.statSourceTarget = staticEffect.statSourceTarget;
            effect.statSource = staticEffect.statSource;
            effect.statSourceFraction = staticEffect.statSourceFraction;
            effect.chance = staticEffect.chance;
            effect.duration = staticEffect.duration;
            effect.sequenceID = staticEffect.sequenceID;
            effect.effectID = staticEffect.effectID;
            effect.sequenceFraction = staticEffect.sequenceFraction;
            effect.stacksRequired = staticEffect.stacksRequired;
            effect.resistanceType = staticEffect.resistanceType;
            effect.chanceToResist = staticEffect.chanceToResist;
            effect.isVisible = staticEffect.isVisible;
            effect.property = staticEffect.property;
            effect.elseSequenceID = staticEffect.elseSequenceID;
            effect.overrideFactors = staticEffect.overrideFactors;
            effect.sourceSkill = sourceSkill;
            effect.caster = caster;
            effect.target = target;
            effect.durationRemaining = effect.duration;
            effect.effectFraction = effectFraction;
            // Override hook for validation. Its bool result is not used here.
            effect.SanityCheck();
            return effect;
        }
    }

    /// <summary>
    /// Makes a shallow copy with MemberwiseClone, so references such as caster, target, sourceSkill
    /// and the FX objects are shared with the original. ClearCache is needed because the cached
    /// _sequence starts with the original object itself. Without it, the copy's previews would walk
    /// the original's chain.
    /// </summary>
    public static Effect FromEffect(Effect effect) {
        Effect copy;
        copy = (Effect)effect.MemberwiseClone();
        copy.ClearCache();
        return copy;
    }

    public bool isCleanedUp {
        get {
            return this.cleanedUp;
        }
    }

    /// <summary>
    /// True only for an effect that is both passive and permanent. Such an effect cannot be
    /// cleansed or transferred, and CanBeResisted treats it specially when it debuffs its own
    /// caster.
    /// </summary>
    public bool isPermanentPassive {
        get {
            return this.isPassive && this.isPermanent;
        }
    }

    public override bool isCleansable {
        get {
            return base.isCleansable && !this.isPermanentPassive;
        }
    }

    public override bool isTransferable {
        get {
            return base.isTransferable && !this.isPermanentPassive;
        }
    }

    /// <summary>
    /// Only detrimental, non-passive effects that land on the skill's target can be reflected. For
    /// example, a debuff whose statAffectedTarget is Caster is never reflectable.
    /// </summary>
    public bool isReflectable {
        get {
            return this.isDetrimental && this.applyTo == this.target && !this.isPassive;
        }
    }

    /// <summary>
    /// A crit is possible only when the base rules allow it, the caster lacks CantCrit and the
    /// recipient lacks CantBeCrit. Even then, an effect that lands on its own caster never crits.
    /// </summary>
    public override bool canCrit {
        get {
            bool canCrit;
            if (base.canCrit && !this.caster.character.HasEffect(EffectType.CantCrit) && !this.applyTo.character.HasEffect(EffectType.CantBeCrit)) {
                canCrit = (this.applyTo == null) || (this.applyTo != this.caster);
            } else {
                canCrit = false;
            }
            return canCrit;
        }
    }

    /// <summary>
    /// Hook called once at the end of FromStaticEffect. The base class accepts everything.
    /// </summary>
    public virtual bool SanityCheck() {
        return true;
    }

    public virtual bool DoFX {
        get {
            return this.isVisible;
        }
    }

    /// <summary>
    /// Text is shown for visible effects that are not aura applications. It is suppressed when the
    /// effect comes from a passive skill and lands on the caster, for example a passive self-buff.
    /// </summary>
    public virtual bool DoText {
        get {
            bool doText;
            if (this.isVisible && !this.isAuraApplication && (!this.sourceSkill.isPassive || this.applyTo != this.caster)) {
                doText = true;
            } else {
                doText = false;
            }
            return doText;
        }
    }

    /// <summary>
    /// Lazily builds the chain that starts with this effect and follows sequenceEffect until it
    /// reaches null. It stops early when an id repeats: a chain A→B→A yields [A, B] and logs an
    /// error. The list is cached until ClearCache is called.
    /// </summary>
    public virtual System.Collections.Generic.List<Effect> sequence {
        get {
            if (this._sequence == null) {
                this._sequence = new System.Collections.Generic.List<Effect> {
                    this
                };
                {
                    Effect cur = this.sequenceEffect;
                    while (cur != null) {
                        // Links are compared by id, not by reference, because each link is a newly
                        // built object. A cycle in the static data therefore shows up only as a
                        // repeated id.
                        if (this._sequence.Any<Effect>(x => x.id == cur.id)) {
                            UnityEngine.Debug.LogError("infinite sequence loop detected.  while determining " + this.id + "'s sequence, found that " + cur.id + " is already part of the sequence.", null);
                            break;
                        }
                        this._sequence.Add(cur);
                        cur = cur.sequenceEffect;
                    }
                }
            }
            return this._sequence;
        }
    }

    /// <summary>
    /// Lazily builds the follow-up from sequenceStaticEffect with the same skill, caster and target
    /// but a fraction of 1. The follow-up's previousAmount is seeded with this effect's power, or
    /// with this effect's own previousAmount when the power is about zero. So a link with zero
    /// power passes the earlier value down the chain unchanged. Computing effectPower here also
    /// appends to breakdown.
    /// </summary>
    public virtual Effect sequenceEffect {
        get {
            Effect followUp;
            if (this._sequenceEffect == null && this.sequenceStaticEffect != null) {
                this._sequenceEffect = FromStaticEffect(this.sequenceStaticEffect, this.sourceSkill, this.caster, this.target, 1f);
                if (Core.Util.Approximately(this.effectPower, 0f)) {
                    followUp = this._sequenceEffect;
                    followUp.previousAmount = this.previousAmount;
                } else {
                    followUp = this._sequenceEffect;
                    followUp.previousAmount = this.effectPower;
                }
            }
            return this._sequenceEffect;
        }
    }

    public virtual float shieldPreview {
        get {
            return 0f;
        }
    }

    /// <summary>
    /// The base version clears breakdown and returns no damage. damagePreviewWithoutSequence reads
    /// it before anything else.
    /// </summary>
    protected virtual float baseDamage {
        get {
            this.breakdown = string.Empty;
            return 0f;
        }
    }

    /// <summary>
    /// Total predicted damage of this effect plus every follow-up in its sequence. Each link
    /// computes its own damage from its own previousAmount.
    /// </summary>
    public float damagePreview {
        get {
            return this.sequence.Sum(x => x.damagePreviewWithoutSequence);
        }
    }

    /// <summary>
    /// Predicted damage for this link alone. The base damage is multiplied by CritDamage only for
    /// guaranteed crits (Mark on the recipient, TrueStrike on the caster, or the tutorial flag),
    /// since random crits are rolled later. Unless overrideFactors is set, defense and then the
    /// affinity modifier are applied. Example: base 100, CritDamage 1.5, defense 0.2, affinity 1.25
    /// gives 100 → 150 → 120 → 150.
    /// </summary>
    public float damagePreviewWithoutSequence {
        get {
            float result;
            float damage = this.baseDamage;
            bool guaranteedCrit = this.applyTo.character.HasEffect(EffectType.Mark) || this.caster.character.HasEffect(EffectType.TrueStrike);
            bool piercesDefense = this.caster.character.HasEffect(EffectType.PierceDefense);
            float defense = this.applyTo.character.Defense;
            float affinityModifier = this.caster.character.GetAffinityDamageModifier(this.applyTo.character);
            // Checked first, so an effect that cannot crit ignores Mark, TrueStrike and the
            // tutorial flag.
            if (!this.canCrit) {
                this.breakdown += "effect can't crit\n";
            } else if (IntroTutorialManager.tutorialTrueStrike) {
                damage *= this.caster.character.CritDamage;
                this.breakdown = string.Concat(new string[] { this.breakdown, "guaranteed crit from tutorialTrueStrike: ", damage.ToString(), "\n" });
            } else if (guaranteedCrit) {
                damage *= this.caster.character.CritDamage;
                this.breakdown = string.Concat(new string[] { this.breakdown, "guaranteed crit from Mark or TrueStrike: ", damage.ToString(), "\n" });
            }
            // overrideFactors skips defense and affinity, but any guaranteed crit above has
            // already been applied.
            if (this.overrideFactors) {
                this.breakdown += "factors overridden\n";
                result = damage;
            } else {
                if (piercesDefense) {
                    this.breakdown += "defense ignored from pierce defense\n";
                } else {
                    // Defense is used as a fraction: it is clamped to the "defense min" and
                    // "defense max" properties and then subtracted from 1. A defense of 0.2 inside
                    // that range multiplies damage by 0.8.
                    damage *= 1f - UnityEngine.Mathf.Clamp(defense, GSProperties.ByIdAsFloat("defense min"), GSProperties.ByIdAsFloat("defense max"));
                    this.breakdown = string.Concat(new string[] { this.breakdown, "target's defense(", defense.ToString("0.00000"), ") applied: ", damage.ToString(), "\n" });
                }
                damage *= affinityModifier;
                this.breakdown = string.Concat(new string[] { this.breakdown, "target's affinity bonus/detriment: ", damage.ToString(), "\n" });
                result = damage;
            }
            return result;
        }
    }

    protected virtual float baseHeal {
        get {
            return 0f;
        }
    }

    /// <summary>
    /// Total predicted healing of this effect plus every follow-up in its sequence.
    /// </summary>
    public float healPreview {
        get {
            return this.sequence.Sum(x => x.healPreviewWithoutSequence);
        }
    }

    /// <summary>
    /// Returns 0 when any effect on the recipient prevents healing. Otherwise it returns the
    /// subclass's base heal.
    /// </summary>
    public float healPreviewWithoutSequence {
        get {
            float baseHeal;
            if (this.applyTo.character.HasEffectWhere(effect => effect.preventsHealing)) {
                baseHeal = 0f;
            } else {
                baseHeal = this.baseHeal;
            }
            return baseHeal;
        }
    }

    /// <summary>
    /// Power scale for multi-target skills. An AOE skill with numTargets of 0 uses "aoe
    /// multiplier". Otherwise the key is built from the count, so 3 targets reads "multi-random 3
    /// multiplier". Single-target skills use 1.
    /// </summary>
    protected virtual float effectPowerAOEMultiplier {
        get {
            float aOE;
            if (this.sourceSkill.isAOE) {
                if (this.sourceSkill.numTargets == 0) {
                    aOE = GSProperties.ByIdAsFloat("aoe multiplier");
                } else {
                    aOE = GSProperties.ByIdAsFloat("multi-random " + this.sourceSkill.numTargets + " multiplier");
                }
            } else {
                aOE = 1f;
            }
            return aOE;
        }
    }

    /// <summary>
    /// Computes a normalized power. First it picks the character whose stat is the source and reads
    /// that stat, usually dividing by the stat's weight property. Then it applies
    /// statSourceFraction and, unless overrideFactors is set, the effect and sequence fractions,
    /// cooldown, race, affinity, AOE, chance and skill or type multipliers. amountForPower later
    /// multiplies by the affected stat's weight to turn the result back into real units.
    /// </summary>
    public float effectPower {
        get {
            BattleCharacter statSourceCharacter;
            float power = 0f;
            statSourceCharacter = null;
            // None and PreviousEffect both read from the caster. PreviousEffect only makes sense
            // with StatType.result, which reads previousAmount whatever the character.
            if (statSourceTarget == EffectTargetType.None) {
                statSourceCharacter = this.caster;
            } else if (statSourceTarget == EffectTargetType.PreviousEffect) {
                if (this.statSource != StatType.result) {
                    UnityEngine.Debug.LogError("Effect " + this.id + " trying to use something from PreviousEffect that isn't \"result\".  This is not supported.  result will be used.", null);
                }
                statSourceCharacter = this.caster;
            } else if (statSourceTarget == EffectTargetType.Caster) {
                statSourceCharacter = this.caster;
            } else if (statSourceTarget == EffectTargetType.Target) {
                statSourceCharacter = this.target;
            } else {
                UnityEngine.Debug.LogError("while looking at the effect " + this.id + "'s source, found an unimplemented EffectTargetType: " + this.statSourceTarget.ToString(), null);
            }
            if (statSourceCharacter != null) {
                // Dividing by a weight puts stats on a shared scale so one stat can drive another.
                // For example, crit 0.3 with a crit weight of 0.01 gives 30. If defense is the
                // affected stat and its weight is 0.005, amountForPower turns that into 0.15
                // before the other factors.
                switch (this.statSource) {
                    case StatType.none:
                        // Returns straight away, skipping statSourceFraction, every later
                        // multiplier and all later breakdown lines.
                        return 0f;
                    case StatType.crit:
                        power = statSourceCharacter.character.Crit;
                        breakdown += "buffed crit: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("crit weight");
                        breakdown += "divided by crit weight: " + power + "\n";
                        break;
                    case StatType.critDamage:
                        power = statSourceCharacter.character.CritDamage;
                        breakdown += "buffed crit damage: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("crit damage weight");
                        breakdown += "divided by crit damage weight: " + power + "\n";
                        break;
                    case StatType.damage:
                        power = statSourceCharacter.character.damageMultiplier;
                        breakdown += "base damage multiplier: " + statSourceCharacter.character.baseDamageMultiplier + "\n";
                        power /= GSProperties.ByIdAsFloat("damage weight");
                        breakdown += "divided by damage weight: " + power + "\n";
                        break;
                    case StatType.defense:
                        power = statSourceCharacter.character.Defense;
                        breakdown += "buffed defense: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("defense weight");
                        breakdown += "divided by defense weight: " + power + "\n";
                        break;
                    case StatType.defenseUnbuffed:
                        power = statSourceCharacter.character.defense;
                        breakdown += "unbuffed defense: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("defense weight");
                        breakdown += "divided by defense weight: " + power + "\n";
                        break;
                    // Power-type stats are used without a weight. amountForPower likewise leaves
                    // power-type targets unweighted, so they map one to one.
                    case StatType.defensePower:
                        power = statSourceCharacter.character.defensePower;
                        breakdown += "buffed defensePower: " + power + "\n";
                        break;
                    case StatType.defenseRating:
                        power = statSourceCharacter.character.Defense;
                        breakdown += "buffed defenseRating: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("defense weight");
                        breakdown += "divided by defense weight: " + power + "\n";
                        break;
                    // The divisor depends on what the effect does: heal weight for heals, damage
                    // weight for direct damage, and hp weight otherwise. Effect types flagged
                    // useUnscaledBossHp read the descaled hp instead.
                    case StatType.hp:
                        {
                            float hp;
                            if (effectType != null && effectType.useUnscaledBossHp) {
                                hp = statSourceCharacter.character.hpDescaled;
                                breakdown += "boss unscaled hp: " + hp + "\n";
                            } else {
                                hp = statSourceCharacter.character.hp;
                                breakdown += "hp: " + hp + "\n";
                            }
                            if (this.isHeal) {
                                power = hp / GSProperties.ByIdAsFloat("heal weight");
                                breakdown += "divided by heal weight: " + power + "\n";
                                break;
                            } else if (this.doesDirectDamage) {
                                power = hp / GSProperties.ByIdAsFloat("damage weight");
                                breakdown += "divided by damage weight: " + power + "\n";
                                break;
                            } else {
                                power = hp / GSProperties.ByIdAsFloat("hp weight");
                                breakdown += "divided by hp weight: " + power + "\n";
                                break;
                            }
                        }
                    case StatType.level:
                        power = statSourceCharacter.character.level;
                        breakdown += "level: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("level weight");
                        breakdown += "divided by level weight: " + power + "\n";
                        break;
                    // Same divisor choice as hp. The unscaled maximum is used when the effect type
                    // asks for unscaled boss hp.
                    case StatType.maxHp:
                        {
                            float maxHp;
                            if (effectType != null && effectType.useUnscaledBossHp) {
                                maxHp = statSourceCharacter.character.maxHPUnscaled;
                                breakdown += (statSourceCharacter.character.isBoss ? "boss unscaled " : string.Empty) + "maxHP: " + maxHp + "\n";
                            } else {
                                maxHp = statSourceCharacter.character.maxHP;
                                breakdown += (statSourceCharacter.character.isBoss ? "boss scaled " : string.Empty) + "maxHP: " + maxHp + "\n";
                            }
                            if (this.isHeal) {
                                power = maxHp / GSProperties.ByIdAsFloat("heal weight");
                                breakdown += "divided by heal weight: " + power + "\n";
                                break;
                            } else if (this.doesDirectDamage) {
                                power = maxHp / GSProperties.ByIdAsFloat("damage weight");
                                breakdown += "divided by damage weight: " + power + "\n";
                                break;
                            } else {
                                power = maxHp / GSProperties.ByIdAsFloat("hp weight");
                                breakdown += "divided by hp weight: " + power + "\n";
                                break;
                            }
                        }
                    // Always divided by hp weight, whatever the effect does. The breakdown line
                    // records the value after the division.
                    case StatType.maxHpBase:
                        power = statSourceCharacter.character.maxHPBase / GSProperties.ByIdAsFloat("hp weight");
                        breakdown += "unbuffed maxHp: " + power + "\n";
                        break;
                    case StatType.power:
                        power = statSourceCharacter.character.power;
                        breakdown += "buffed power: " + power + "\n";
                        break;
                    case StatType.speed:
                        breakdown += "buffed speed: " + statSourceCharacter.character.speed + "\n";
                        power = statSourceCharacter.character.Speed / GSProperties.ByIdAsFloat("speed weight");
                        breakdown += "divided by speed weight: " + power + "\n";
                        break;
                    case StatType.shield:
                        power = statSourceCharacter.character.shield;
                        breakdown += "shield: " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("shield weight");
                        breakdown += "divided by shield weight: " + power + "\n";
                        break;
                    case StatType.attackPower:
                        power = statSourceCharacter.character.attackPower;
                        breakdown += "buffed attackPower: " + power + "\n";
                        break;
                    case StatType.attackPowerUnbuffed:
                        power = statSourceCharacter.character.attackPowerUnbuffed;
                        breakdown += "unbuffed attackPower: " + power + "\n";
                        break;
                    case StatType.willPower:
                        power = statSourceCharacter.character.willPower;
                        breakdown += "buffed willPower: " + power + "\n";
                        break;
                    case StatType.willPowerUnbuffed:
                        power = statSourceCharacter.character.willPowerUnbuffed;
                        breakdown += "unbuffed willPower: " + power + "\n";
                        break;
                    case StatType.skillPower:
                        power = statSourceCharacter.character.skillPower;
                        breakdown += "buffed skillPower: " + power + "\n";
                        break;
                    case StatType.skillPowerUnbuffed:
                        power = statSourceCharacter.character.skillPowerUnbuffed;
                        breakdown += "unbuffed skillPower: " + power + "\n";
                        break;
                    case StatType.raceBonus:
                        power = statSourceCharacter.character.RaceBonusAgainstRace(property);
                        breakdown += "total race bonus versus " + property + ": " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("race bonus weight");
                        breakdown += "divided by race bonus weight: " + power + "\n";
                        break;
                    case StatType.raceDefense:
                        power = statSourceCharacter.character.RaceDefenseAgainstRace(property);
                        breakdown += "total race defense versus " + property + ": " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("race defense weight");
                        breakdown += "divided by race defense weight: " + power + "\n";
                        break;
                    case StatType.affinityBonus:
                        power = statSourceCharacter.character.AffinityBonusAgainstAffinity(property);
                        breakdown += "total affinity bonus versus " + property + ": " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("affinity bonus weight");
                        breakdown += "divided by affinity bonus weight: " + power + "\n";
                        break;
                    case StatType.affinityDefense:
                        power = statSourceCharacter.character.AffinityDefenseAgainstAffinity(property);
                        breakdown += "total affinity defense versus " + property + ": " + power + "\n";
                        power /= GSProperties.ByIdAsFloat("affinity defense weight");
                        breakdown += "divided by affinity defense weight: " + power + "\n";
                        break;
                    // previousAmount was already divided by a weight when it was written (damage
                    // weight in ApplyDamage, heal weight in ApplyHealEffect), so no division is
                    // needed here.
                    case StatType.result:
                        power = this.previousAmount;
                        breakdown += "previousAmount: " + power + "\n";
                        break;
                    // Both give 1, so the power is just statSourceFraction times the later
                    // multipliers. For flatValue, amountForPower also skips weighting.
                    case StatType.flatValue:
                        power = 1f;
                        breakdown += "flatValue: " + power + "\n";
                        break;
                    case StatType.fractionValue:
                        power = 1f;
                        breakdown += "fractionValue: " + power + "\n";
                        break;
                    default:
                        UnityEngine.Debug.LogError("while determining effect " + this.id + "'s power, found an unimplemented statSource StatType: " + this.statSource.ToString(), null);
                        power = 0f;
                        breakdown += "unimplemented statSource: " + power + "\n";
                        break;
                }
            }
            // Applied even when overrideFactors is set.
            power *= this.statSourceFraction;
            breakdown += "stat source fraction: " + power + "\n";
            // Returning here skips the effect and sequence fractions and every multiplier below.
            if (this.overrideFactors) {
                this.breakdown += "factors overridden\n";
                return power;
            }
            power *= this.effectFraction;
            breakdown += "effect fraction: " + power + "\n";
            power *= this.sequenceFraction;
            breakdown += "sequence fraction: " + power + "\n";
            // The cooldown scale applies only to skills that are neither the source character's
            // attack skill nor passive. The key is built from the cooldown, so cooldown 3 reads
            // "cooldown 3 multiplier". A missing key logs an error and leaves the power unchanged.
            if (this.sourceSkill != statSourceCharacter.character.attackSkill && !this.sourceSkill.isPassive) {
                string cooldownMultiplierKey = "cooldown " + this.sourceSkill.cooldown + " multiplier";
                if (GSStaticData<GSProperties>.data.ContainsKey(cooldownMultiplierKey)) {
                    power *= GSProperties.ByIdAsFloat(cooldownMultiplierKey);
                    breakdown += "cooldown multiplier: " + power + "\n";
                } else {
                    UnityEngine.Debug.LogError("While determining effect " + this.id + "'s power, encountered a cooldown multiplier not listed in Properties: " + this.sourceSkill.cooldown, null);
                }
            } else {
                breakdown += "cooldown multiplier doesn't apply: " + power + "\n";
            }
            // Bonuses multiply by (1 + bonus), and defenses by max(0, 1 − defense), so a defense
            // of 1 or more zeroes the power but never makes it negative. For example, a race bonus
            // of 0.1 and a race defense of 0.25 give ×1.1 then ×0.75.
            power *= 1f + statSourceCharacter.RaceBonusAgainst(this.applyTo);
            breakdown += "race bonus against " + this.applyTo.character.race + ": " + power + "\n";
            power *= UnityEngine.Mathf.Max(0f, 1f - this.applyTo.RaceDefenseAgainst(statSourceCharacter));
            breakdown += "target's race defense against " + statSourceCharacter.character.race + ": " + power + "\n";
            power *= 1f + statSourceCharacter.AffinityBonusAgainst(this.applyTo);
            breakdown += "affinity bonus against " + this.applyTo.character.currentAffinity + ": " + power + "\n";
            power *= UnityEngine.Mathf.Max(0f, 1f - this.applyTo.AffinityDefenseAgainst(statSourceCharacter));
            breakdown += "target's affinity defense against " + statSourceCharacter.character.currentAffinity + ": " + power + "\n";
            power *= this.effectPowerAOEMultiplier;
            breakdown += "aoe multiplier: " + power + "\n";
            // Rewards unlikely effects. With chance 0.5 and a "low chance bonus fraction" of 0.5,
            // the factor is (2 − 1) × 0.5 + 1 = 1.5. A chance of 1 gives a factor of 1.
            power *= (((1f / this.chance) - 1f) * GSProperties.ByIdAsFloat("low chance bonus fraction")) + 1f;
            breakdown += "chance multiplier: " + power + "\n";
            if (this.sourceSkill.isChargeUpHit) {
                power *= GSProperties.ByIdAsFloat("charge up hit multiplier");
                breakdown += "charge up hit multiplier: " + power + "\n";
            }
            if (this.sourceSkill.isPassive) {
                power *= GSProperties.ByIdAsFloat("passive multiplier");
                breakdown += "passive multiplier: " + power + "\n";
            }
            if (this.sourceSkill.isFriendshipSkill) {
                power *= GSProperties.ByIdAsFloat("friendship skill power scale");
                breakdown += "friendship skill power scale: " + power + "\n";
            }
            // Type-specific scales applied last. Each one applies only when type equals Buff or
            // Debuff.
            if (this.type == EffectType.Buff) {
                power *= GSProperties.ByIdAsFloat("buff multiplier");
                breakdown += "buff multiplier: " + power + "\n";
            }
            if (this.type == EffectType.Debuff) {
                power *= GSProperties.ByIdAsFloat("debuff multiplier");
                breakdown += "debuff multiplier: " + power + "\n";
            }
            return power;
        }
    }

    /// <summary>
    /// Override hook multiplied into effectPower by amount. The base class returns 1.
    /// </summary>
    protected virtual float durationFactor {
        get {
            return 1f;
        }
    }

    /// <summary>
    /// Final value of the effect in the affected stat's units. It resets breakdown and writes a
    /// header line naming the caster, skill, effect and recipient. Then it multiplies effectPower
    /// by durationFactor and weights the result in amountForPower. Both caster and applyTo must be
    /// non-null.
    /// </summary>
    public float amount {
        get {
            this.breakdown = string.Empty;
            Character character = this.caster.character;
            Character character2 = this.applyTo.character;
            breakdown = breakdown + character.id + "'s " + sourceSkill.id + " (" + id + ") on " + character2.id + "\n";
            float power = this.effectPower * this.durationFactor;
            breakdown += "duration factor: " + power + "\n";
            return amountForPower(power);
        }
    }

    /// <summary>
    /// Multiplies the normalized power by the weight of statAffected, which undoes the division
    /// done in effectPower. A flatValue source skips weighting, so a statSourceFraction of 50 with
    /// no other factors yields exactly 50.
    /// </summary>
    private float amountForPower(float power) {
        float result;
        if (this.statSource == StatType.flatValue) {
            breakdown += "flatValue source pass-through:" + power + "\n";
            result = power;
        } else {
            float weighted;
            switch (this.statAffected) {
                case StatType.crit:
                    weighted = power * GSProperties.ByIdAsFloat("crit weight");
                    breakdown += "times crit weight:" + weighted + "\n";
                    break;
                case StatType.critDamage:
                    weighted = power * GSProperties.ByIdAsFloat("crit damage weight");
                    breakdown += "times crit damage weight:" + weighted + "\n";
                    break;
                case StatType.damage:
                    weighted = power * GSProperties.ByIdAsFloat("damage weight");
                    breakdown += "times damage weight:" + weighted + "\n";
                    break;
                case StatType.defense:
                    weighted = power * GSProperties.ByIdAsFloat("defense weight");
                    breakdown += "times defense weight:" + weighted + "\n";
                    break;
                case StatType.defenseRating:
                    weighted = power * GSProperties.ByIdAsFloat("defense weight");
                    breakdown += "times defense weight:" + weighted + "\n";
                    break;
                // Picks the weight the same way effectPower does for hp sources: heal weight for
                // heals, damage weight for direct damage, and hp weight otherwise.
                case StatType.maxHp:
                    if (this.isHeal) {
                        weighted = power * GSProperties.ByIdAsFloat("heal weight");
                        breakdown += "times heal weight:" + weighted + "\n";
                    } else if (this.doesDirectDamage) {
                        weighted = power * GSProperties.ByIdAsFloat("damage weight");
                        breakdown += "times damage weight:" + weighted + "\n";
                    } else {
                        weighted = power * GSProperties.ByIdAsFloat("hp weight");
                        breakdown += "times hp weight:" + weighted + "\n";
                    }
                    break;
                case StatType.speed:
                    weighted = power * GSProperties.ByIdAsFloat("speed weight");
                    breakdown += "times speed weight:" + weighted + "\n";
                    break;
                case StatType.shield:
                    weighted = power * GSProperties.ByIdAsFloat("shield weight");
                    breakdown += "times shield weight:" + weighted + "\n";
                    break;
                case StatType.hp:
                    if (this.isHeal) {
                        weighted = power * GSProperties.ByIdAsFloat("heal weight");
                        breakdown += "times heal weight:" + weighted + "\n";
                    } else if (this.doesDirectDamage) {
                        weighted = power * GSProperties.ByIdAsFloat("damage weight");
                        breakdown += "times damage weight:" + weighted + "\n";
                    } else {
                        weighted = power * GSProperties.ByIdAsFloat("hp weight");
                        breakdown += "times hp weight:" + weighted + "\n";
                    }
                    break;
                case StatType.maxHpBase:
                    weighted = power * GSProperties.ByIdAsFloat("hp weight");
                    breakdown += "time hp weight: " + weighted + "\n";
                    break;
                case StatType.level:
                    weighted = power * GSProperties.ByIdAsFloat("level weight");
                    breakdown += "times level weight:" + weighted + "\n";
                    break;
                // Power-type stats take the value unchanged, matching the unweighted power sources
                // in effectPower.
                case StatType.attackPower:
                    weighted = power;
                    breakdown += "affecting a power, so no weight needed:" + weighted + "\n";
                    break;
                case StatType.defensePower:
                    weighted = power;
                    breakdown += "affecting a power, so no weight needed:" + weighted + "\n";
                    break;
                case StatType.willPower:
                    weighted = power;
                    breakdown += "affecting a power, so no weight needed:" + weighted + "\n";
                    break;
                case StatType.power:
                    weighted = power;
                    breakdown += "affecting a power, so no weight needed:" + weighted + "\n";
                    break;
                case StatType.skillPower:
                    weighted = power;
                    breakdown += "affecting a power, so no weight needed:" + weighted + "\n";
                    break;
                case StatType.raceBonus:
                    weighted = power * GSProperties.ByIdAsFloat("race bonus weight");
                    breakdown += "times race bonus weight:" + weighted + "\n";
                    break;
                case StatType.raceDefense:
                    weighted = power * GSProperties.ByIdAsFloat("race defense weight");
                    breakdown += "times defense weight:" + weighted + "\n";
                    break;
                case StatType.affinityBonus:
                    weighted = power * GSProperties.ByIdAsFloat("affinity bonus weight");
                    breakdown += "times affinity bonus weight:" + weighted + "\n";
                    break;
                case StatType.affinityDefense:
                    weighted = power * GSProperties.ByIdAsFloat("affinity defense weight");
                    breakdown += "times affinity defense weight:" + weighted + "\n";
                    break;
                case StatType.evasion:
                    weighted = power * GSProperties.ByIdAsFloat("evasion weight");
                    breakdown += "times evasion weight:" + weighted + "\n";
                    break;
                case StatType.none:
                    weighted = power;
                    breakdown += "no stat affected:" + weighted + "\n";
                    break;
                // Any stat not listed above, including the unbuffed variants and result, logs an
                // error and yields 0 when it is the affected stat.
                default:
                    UnityEngine.Debug.LogError("while determining effect's amount, found an unimplemented statAffected StatType: " + this.statAffected.ToString(), null);
                    weighted = 0f;
                    breakdown += "unimplemented stat affected:" + weighted + "\n";
                    break;
            }
            result = weighted;
        }
        return result;
    }

    /// <summary>
    /// Works out who the effect lands on. ChargeUp and Counter always land on the caster. Otherwise
    /// statAffectedTarget decides, and None, PreviousEffect or an unknown value give null. CleanUp
    /// and PositionEffectFXGameObject check for null, but most other members read applyTo.character
    /// directly.
    /// </summary>
    public BattleCharacter applyTo {
        get {
            if (this.type == EffectType.ChargeUp || this.type == EffectType.Counter) {
                return this.caster;
            }
            switch (this.statAffectedTarget) {
                case EffectTargetType.None:
                    return null;
                case EffectTargetType.Caster:
                    return this.caster;
                case EffectTargetType.PreviousEffect:
                    UnityEngine.Debug.LogError("effect " + this.id + " is set to affect the previous effect, which doesn't make sense", null);
                    return null;
                case EffectTargetType.Target:
                    return this.target;
                default:
                    UnityEngine.Debug.LogError("statAffectedTarget is set to something unimplemented: " + this.statAffectedTarget, null);
                    return null;
            }
        }
    }

    /// <summary>
    /// Falls back to an empty string when the effect type has no localized name.
    /// </summary>
    public virtual string tooltipTitle {
        get {
            string localizedDisplayName;
            if (this.effectType.localizedDisplayName == null) {
                localizedDisplayName = Core.Str.EMPTY;
            } else {
                localizedDisplayName = this.effectType.localizedDisplayName;
            }
            return localizedDisplayName;
        }
    }

    /// <summary>
    /// Falls back to an empty string when the effect type has no localized description.
    /// </summary>
    public virtual string tooltipDescription {
        get {
            string localizedDescription;
            if (this.effectType.localizedDescription == null) {
                localizedDescription = Core.Str.EMPTY;
            } else {
                localizedDescription = this.effectType.localizedDescription;
            }
            return localizedDescription;
        }
    }

    /// <summary>
    /// Wraps the text in a rich-text color tag. Permanent effects show the localized permanent
    /// label, and others show the turns left, such as "Turns Left: 2".
    /// </summary>
    public virtual string tooltipDurationText {
        get {
            string hex = "FFD05CFF";
            if (this.isPermanent) {
                return string.Format("<color=#{0}>{1}</color>", hex, I2.Loc.ScriptLocalization.TXT_SCRIPTS_EffectTooltip_Permanent);
            }
            return string.Format("<color=#{0}>Turns Left: {1}</color>", hex, this.durationRemaining);
        }
    }

    /// <summary>
    /// True when the source skill is the passive skill of the pet active on the recipient's
    /// character. The null checks guard the caster only.
    /// </summary>
    public bool isPetEffect {
        get {
            if (this.caster == null) {
                return false;
            }
            if (this.caster.character == null) {
                return false;
            }
            Pet activePet = this.applyTo.character.activePet;
            return activePet != null && this.sourceSkill.id == activePet.passiveSkill.id;
        }
    }

    /// <summary>
    /// True when the source skill matches the caster's titan passive bonus skill. Any null along
    /// the way gives false.
    /// </summary>
    public bool isTitanEffect {
        get {
            bool result;
            if (this.caster == null) {
                result = false;
            } else if (this.caster.character == null) {
                result = false;
            } else if (this.caster.titanPassiveBonusSkill == null) {
                result = false;
            } else {
                result = (this.sourceSkill.id == this.caster.titanPassiveBonusSkill.id);
            }
            return result;
        }
    }

    /// <summary>
    /// True once no turns remain, unless the effect is permanent. For example, durationRemaining 0
    /// on a non-permanent effect returns true, and a permanent effect is never removed.
    /// </summary>
    public bool ShouldBeRemoved() {
        return this.durationRemaining <= 0 && !this.isPermanent;
    }

    /// <summary>
    /// Override hooks for turn and attack events. Every base version does nothing or returns 0 or
    /// false.
    /// </summary>
    public virtual void OnTurnStart(BattleCharacter activeCharacter) {
    }

    public virtual float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack) {
        return 0f;
    }

    /// <summary>
    /// When an override returns true, ApplyDamage removes this effect after the damage has been
    /// handled.
    /// </summary>
    public virtual bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber) {
        return false;
    }

    public virtual float WaitForEndOfTurnAction(BattleCharacter activeCharacter) {
        return 0f;
    }

    /// <summary>
    /// Runs once, because cleanedUp is set before anything else. An effect with no recipient is
    /// marked cleaned without further work. Otherwise it plays the out sound, ends the material
    /// effect and destroys both FX objects. With a delay above EPSILON they are destroyed after
    /// that delay, and otherwise they are destroyed immediately.
    /// </summary>
    public virtual void CleanUp(float delay = 0f) {
        if (this.cleanedUp) {
            return;
        } else {
            this.cleanedUp = true;
            if (this.applyTo == null) {
                return;
            } else {
                Singleton<AudioManager>.Instance.PlayStatusEffectOut(this.type);
                StatusEffects.EndEffect(this.applyTo.gameObject, this.effectFXMaterialID);
                // When the 2d object exists, the return in this branch comes after both delayed
                // destroys have been scheduled, so neither is skipped.
                if (delay > Core.Util.EPSILON) {
                    if (this.effectFXGameObject != null) {
                        UnityEngine.Object.Destroy(this.effectFXGameObject, delay);
                    }
                    if (this.effect2dFXGameObject != null) {
                        UnityEngine.Object.Destroy(this.effect2dFXGameObject, delay);
                        return;
                    }
                } else {
                    if (this.effectFXGameObject != null) {
                        UnityEngine.Object.Destroy(this.effectFXGameObject);
                    }
                    if (this.effect2dFXGameObject != null) {
                        UnityEngine.Object.Destroy(this.effect2dFXGameObject);
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Override hook. The base class locks no skills.
    /// </summary>
    public virtual bool LocksSkill(Skill skill) {
        return false;
    }

    /// <summary>
    /// Shows the localized "failed" text on the recipient: immediately for a negative hitNumber, or
    /// queued under that hit. It then runs the fail animation as a coroutine on the caster.
    /// </summary>
    public virtual void EffectFailed(int hitNumber = -1) {
        if (hitNumber < 0) {
            BattleTextManager.StartWorldText(this.applyTo.battleChar.GetFixedMidPoint(0f), "status", this.effectType.localizedDisplayName + " " + I2.Loc.ScriptLocalization.Data_GSEffect_BattleText_Failed.ToLower(), this.applyTo.GetBattleTextQueueID(hitNumber), hitNumber, null, 1f);
        } else {
            BattleTextManager.QueueWorldText(this.applyTo.battleChar.GetFixedMidPoint(0f), "status", this.effectType.localizedDisplayName + " " + I2.Loc.ScriptLocalization.Data_GSEffect_BattleText_Failed.ToLower(), this.applyTo.GetBattleTextQueueID(hitNumber), hitNumber, null, 1f);
        }
        this.caster.StartCoroutine(this.PlayFailAnimation());
    }

    /// <summary>
    /// Chances at or above 1 − EPSILON, or at or below −EPSILON, always succeed. Otherwise a roll
    /// at or below chance succeeds, so chance 0.3 passes on rolls up to 0.3. A failure is announced
    /// only when the effect type allows it and both effectFraction and chance meet their property
    /// minimums.
    /// </summary>
    public bool RollForChance(int hitNumber = -1) {
        if (this.chance <= -Core.Util.EPSILON || this.chance >= 1f - Core.Util.EPSILON) {
            return true;
        } else if (UnityEngine.Random.value <= this.chance) {
            return true;
        } else {
            if (this.effectType.canCallOutFailedChances && this.effectFraction >= GSProperties.ByIdAsFloat("chance miss effectFraction minimum") && this.chance >= GSProperties.ByIdAsFloat("chance miss chance minimum")) {
                this.EffectFailed(hitNumber);
            }
            return false;
        }
    }

    /// <summary>
    /// Refuses to apply, with an error log, when target or caster is null. Otherwise it marks the
    /// recipient for a value update and sends the effect down one path in this order: direct
    /// damage, then buff or debuff (after the resistance checks), then heal, otherwise the special
    /// coroutine.
    /// </summary>
    public virtual void Apply(int hitNumber = -1) {
        if (this.target == null) {
            UnityEngine.Debug.LogError(Core.Str.Build("Effect.Apply: Cannot apply effect with id \"", this.id, "\" because its target is null."), null);
        } else if (this.caster == null) {
            UnityEngine.Debug.LogError(Core.Str.Build("Effect.Apply: Cannot apply effect with id \"", this.id, "\" because its caster is null."), null);
        } else {
            this.applyTo.SetValueUpdateRequired();

            if (this.doesDirectDamage) {
                this.ApplyDamageEffect(hitNumber);
            } else if (this.isBuffOrDebuff) {
                // A buff or debuff that can be resisted stops here if the recipient is immune or
                // wins the resistance roll.
                if (this.CanBeResisted()) {
                    // Immunity is tested first, so a resistance roll happens only when the
                    // recipient is not immune. ImmuneToApplication is called again below only to
                    // choose the message.
                    if (this.ImmuneToApplication() || this.RollToResistApplication()) {
                        // Aura applications fail silently, with no text or fail animation.
                        if (!this.isAuraApplication) {
                            string text = this.ImmuneToApplication() ? "immune!" : "resisted!";
                            if (hitNumber < 0) {
                                BattleTextManager.StartWorldText(this.applyTo.battleChar.GetFixedMidPoint(0f), "status", this.effectType.localizedDisplayName + " " + text, this.applyTo.GetBattleTextQueueID(hitNumber), hitNumber, null, 1f);
                            } else {
                                BattleTextManager.QueueWorldText(this.applyTo.battleChar.GetFixedMidPoint(0f), "status", this.effectType.localizedDisplayName + " " + text, this.applyTo.GetBattleTextQueueID(hitNumber), hitNumber, null, 1f);
                            }
                            this.caster.StartCoroutine(this.PlayFailAnimation());
                        }
                        return;
                    }
                }
                if (this.DoFX) {
                    Singleton<AudioManager>.Instance.PlayStatusEffectIn(this.type);
                }
                this.ApplyBuffOrDebuff(hitNumber);
            } else if (this.isHeal) {
                if (this.DoFX) {
                    Singleton<AudioManager>.Instance.PlayStatusEffectIn(this.type);
                }
                this.ApplyHealEffect(hitNumber);
            } else {
                if (this.DoFX) {
                    this.InstantiateTriggeredFX(false);
                    Singleton<AudioManager>.Instance.PlayStatusEffectIn(this.type);
                }
                // Special effects run their logic as a coroutine task. The handle is kept in
                // specialApplicationTask.
                this.specialApplicationTask = Core.TaskManager.Instance.CreateTask(this.ApplySpecial(hitNumber));
            }
        }
    }

    /// <summary>
    /// Coroutine body for special effects. The base class finishes at once.
    /// </summary>
    public virtual System.Collections.IEnumerator ApplySpecial(int hitNumber = -1) {
        yield break;
    }

    /// <summary>
    /// Fixes setAmount as the rounded amount for effects that store it. Reading amount resets
    /// breakdown. Called before stacking in ApplyBuffOrDebuff and before the preview in
    /// PreviewEffect.
    /// </summary>
    public virtual void InitializeBuffOrDebuff() {
        if (this.storesAmount) {
            this.setAmount = UnityEngine.Mathf.Round(this.amount);
        }
    }

    /// <summary>
    /// Returns false only when all three hold: the effect is a permanent passive, it is a Debuff,
    /// and it lands on its own caster. Such a self-debuff skips the immunity and resistance checks.
    /// </summary>
    protected bool CanBeResisted() {
        return !this.isPermanentPassive || this.type != EffectType.Debuff || this.applyTo != this.caster;
    }

    /// <summary>
    /// Beneficial effects are blocked by BeneficialEffectImmune. Detrimental ones are blocked by
    /// DetrimentalEffectImmune or ReflectDetrimentalEffects. Both branches return early, so the
    /// full-resistance test below is reached only for effects that are neither beneficial nor
    /// detrimental. That test needs a matching Resistance effect with a chance of at least 1 −
    /// EPSILON.
    /// </summary>
    protected bool ImmuneToApplication() {
        if (this.isBeneficial) {
            return this.applyTo.character.HasEffect(EffectType.BeneficialEffectImmune);
        }
        if (this.isDetrimental) {
            return this.applyTo.character.HasEffect(EffectType.DetrimentalEffectImmune) || this.applyTo.character.HasEffect(EffectType.ReflectDetrimentalEffects);
        }
        List<Effect> effects = this.applyTo.character.GetEffectsOfType(EffectType.Resistance);
        for (int i = 0; i < effects.Count; i++) {
            if (effects[i].resistanceType == this.type && effects[i].chanceToResist >= 1f - Core.Util.EPSILON) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds up chanceToResist over every Resistance effect matching this type and resists when the
    /// roll is at or below the total. For example, 0.3 plus 0.4 resists 70% of the time, and a
    /// total of 1 or more always resists.
    /// </summary>
    protected bool RollToResistApplication() {
        float chance = 0f;
        List<Effect> effects = this.applyTo.character.GetEffectsOfType(EffectType.Resistance);
        for (int i = 0; i < effects.Count; i++) {
            if (effects[i].resistanceType == this.type) {
                chance += effects[i].chanceToResist;
            }
        }
        return UnityEngine.Random.value <= chance;
    }

    /// <summary>
    /// Effects that render the recipient inactive first strip its ChargeUp and Counter. setAmount
    /// is fixed before StackEffect so the stacked copy carries its value. Then the FX and the
    /// in-animation start. Applied text is skipped when the effect type has a 2d prefab.
    /// </summary>
    protected virtual void ApplyBuffOrDebuff(int hitNumber) {
        if (this.rendersInactive) {
            if (this.applyTo.character.HasEffect(EffectType.ChargeUp)) {
                this.applyTo.character.RemoveEffect(EffectType.ChargeUp);
            }
            if (this.applyTo.character.HasEffect(EffectType.Counter)) {
                this.applyTo.character.RemoveEffect(EffectType.Counter);
            }
        }
        this.InitializeBuffOrDebuff();
        this.applyTo.character.StackEffect(this);
        this.InstantiateEffectFX(false);
        this.caster.StartCoroutine(this.PlayInAnimation(false));
        if (this.DoText && (this.effectType == null || this.effectType.prefab2d == null)) {
            this.PlayTextWhenApplied(hitNumber);
        }
    }

    /// <summary>
    /// The follow-up receives the heal divided by heal weight before the block check: a heal of 200
    /// with a heal weight of 2 gives 100. When healing is prevented, the heal computed here is
    /// already 0, so the follow-up gets 0. Reading sequenceEffect creates the follow-up if it does
    /// not exist yet.
    /// </summary>
    protected void ApplyHealEffect(int hitNumber) {
        float heal = this.healPreviewWithoutSequence;
        if (this.sequenceEffect != null) {
            this._sequenceEffect.previousAmount = heal / GSProperties.ByIdAsFloat("heal weight");
        }
        if (this.applyTo.character.HasEffectWhere(effect => effect.preventsHealing)) {
            if (this.DoFX) {
                this.PlayEffectSpineAnimation(ANIMATION_IN_NAME);
            }
            this.breakdown += "heal blocked.  heal not applied\n";
        } else {
            this.ApplyHeal(this.applyTo, heal, false, hitNumber);
        }
    }

    /// <summary>
    /// Heals at least 1: a computed 0.4 becomes 1 and shows as "+1". Text appears only when FX are
    /// enabled, and the character then receives the heal together with the breakdown.
    /// </summary>
    protected void ApplyHeal(BattleCharacter battleCharacter, float heal, bool triggerBuff, int hitNumber = -1) {
        battleCharacter.SetValueUpdateRequired();
        heal = UnityEngine.Mathf.Max(1f, heal);
        this.breakdown = string.Concat(new string[] { this.breakdown, "minimum heal 1: ", heal.ToString(), "\n" });
        string color = "heal";
        string text = "+" + UnityEngine.Mathf.RoundToInt(heal);
        if (this.DoFX) {
            BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0f), color, text, battleCharacter.GetBattleTextQueueID(hitNumber), hitNumber, this.effectType.iconImage, 1f);
        }
        battleCharacter.ApplyHeal(heal, triggerBuff, this.breakdown);
    }

    /// <summary>
    /// The preview is read before the tutorial flag is cleared, so it already includes the
    /// CritDamage multiplier for guaranteed crits. The branches below only flag those crits, and
    /// Mark loses one stack when used. Only a random crit multiplies damage here. The tutorial flag
    /// is used for at most one hit.
    /// </summary>
    private void ApplyDamageEffect(int hitNumber) {
        float damage = this.damagePreviewWithoutSequence;
        bool isCrit = false;
        bool tutorialTrueStrike = IntroTutorialManager.tutorialTrueStrike;
        IntroTutorialManager.tutorialTrueStrike = false;
        if (!this.canCrit) {
            this.breakdown += "effect can't crit\n";
        } else if (this.applyTo.character.HasEffect(EffectType.Mark)) {
            this.applyTo.character.RemoveEffect(EffectType.Mark, 1);
            isCrit = true;
            breakdown += "is crit because of Bullseye\n";
        } else if (this.caster.character.HasEffect(EffectType.TrueStrike) || tutorialTrueStrike) {
            isCrit = true;
            breakdown += "is crit because of TrueStrike\n";
        } else {
            // Rolls against the caster's Crit. With Crit 0.25, a roll of 0.2 crits and damage is
            // multiplied by CritDamage.
            float value = UnityEngine.Random.value;
            isCrit = value <= (this.caster.character.Crit);
            if (isCrit) {
                damage *= this.caster.character.CritDamage;
                this.breakdown = string.Concat(new string[] { this.breakdown, "crit occurred ", value.ToString(), " < ", (this.caster.character.Crit).ToString(), ".  crit damage multiplied on: ", damage.ToString(), "\n" });
            }
        }
        // Enforces a floor on every hit: at least 2 for a crit and at least 1 otherwise, even when
        // defense reduces damage to near zero.
        if (isCrit) {
            damage = UnityEngine.Mathf.Max(2f, damage);
            this.breakdown = string.Concat(new string[] { this.breakdown, "minimum damage 2 for crit: ", damage.ToString(), "\n" });
        } else {
            damage = UnityEngine.Mathf.Max(1f, damage);
            this.breakdown = string.Concat(new string[] { this.breakdown, "minimum damage 1 for non-crit: ", damage.ToString(), "\n" });
        }
        this.ApplyDamage(this.applyTo, damage, false, isCrit, true, hitNumber);
    }

    /// <summary>
    /// The follow-up receives damage divided by damage weight, taken before rounding and before any
    /// shields. If the recipient has an effect that prevents damage, only its ConvertDamage effects
    /// are notified and no damage is dealt. Otherwise every effect is notified, text is shown,
    /// Shield effects absorb damage in order and the remainder is dealt. Effects flagged for
    /// removal are removed after all of this.
    /// </summary>
    protected void ApplyDamage(BattleCharacter battleCharacter, float damage, bool triggerHit, bool isCrit, bool isAttackDamage, int hitNumber = -1) {
        battleCharacter.SetValueUpdateRequired();
        if (this.sequenceEffect != null) {
            this._sequenceEffect.previousAmount = damage / GSProperties.ByIdAsFloat("damage weight");
        }
        damage = UnityEngine.Mathf.Round(damage);
        List<Effect> effectsToRemove = new List<Effect>();
        // The check reads applyTo while the handling below uses battleCharacter. ApplyDamageEffect
        // passes applyTo, so the two are the same on that path.
        if (this.applyTo.character.HasEffectWhere(delegate (Effect x) {
            return x.preventsDamage;
        })) {
            List<Effect> convertEffects = battleCharacter.character.GetEffectsOfType(EffectType.ConvertDamage);
            for (int i = 0; i < convertEffects.Count; i++) {
                if (convertEffects[i].OnDamageEffectApplied(this.caster, damage, isAttackDamage, hitNumber)) {
                    effectsToRemove.Add(convertEffects[i]);
                }
            }
            this.applyTo.ShowInvulnerableTextTargetingThis(hitNumber);
        } else {
            List<Effect> allEffects = battleCharacter.character.GetAllEffects(false);
            for (int i = 0; i < allEffects.Count; i++) {
                if (allEffects[i].OnDamageEffectApplied(this.caster, damage, isAttackDamage, hitNumber)) {
                    effectsToRemove.Add(allEffects[i]);
                }
            }
            if (this.DoFX) {
                float affinityModifier = this.caster.character.GetAffinityDamageModifier(battleCharacter.character);
                string color = isCrit ? "critical damage" : "damage";
                string text = damage.ToString("0");
                BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0f), color, text, battleCharacter.GetBattleTextQueueID(hitNumber), hitNumber, this.effectType.iconImage, 1f);
                // Affinity callouts are skipped in the intro battle. A modifier above 1 + EPSILON
                // shows strong and one below 1 − EPSILON shows weak.
                if (!IntroTutorialManager.isIntroBattle) {
                    if (affinityModifier > 1f + Core.Util.EPSILON) {
                        BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0f), "strong damage", I2.Loc.ScriptLocalization.Data_GSEffect_BattleText_Strong.ToUpper(), 0, this.caster.character.affinityImage, 1f);
                    } else if (affinityModifier < 1f - Core.Util.EPSILON) {
                        BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0f), "weak damage", I2.Loc.ScriptLocalization.Data_GSEffect_BattleText_Weak.ToUpper(), 0, this.caster.character.affinityImage, 1f);
                    }
                }
            }
            // Shields are used in list order. Damage 50 against shields of 30 and 40 breaks the
            // first (leaving 20 damage and marking it for removal), then leaves the second at 20
            // and damage at 0.
            foreach (Effect effect in battleCharacter.character.GetEffectsOfType(EffectType.Shield)) {
                if (damage > effect.setAmount) {
                    damage -= effect.setAmount;
                    this.breakdown += "target's shield overwhelmed: " + damage + "\n";
                    effectsToRemove.Add(effect);
                } else {
                    effect.setAmount -= damage;
                    damage = 0f;
                    this.breakdown += "target's shield fully absorbed the damage: " + damage + "\n";
                    break;
                }
            }
            battleCharacter.ApplyDamage(this.caster, damage, triggerHit, this.breakdown);
        }
        // Removal waits until damage has been dealt, so the effects are not removed while the
        // loops above are still visiting them.
        foreach (Effect effectToRemove in effectsToRemove) {
            battleCharacter.character.RemoveEffect(effectToRemove);
        }
    }

    public virtual System.Collections.IEnumerator PlayInAnimation(bool loopOverride = false) {
        yield return Play2dAnimation(effectType.animationIn, loopOverride);
    }

    /// <summary>
    /// Destroys the 2d FX object whenever it has a SkeletonAnimation. The animation name is passed
    /// but not used by StopSpineAnimation.
    /// </summary>
    public void StopInAnimation() {
        StopSpineAnimation(effect2dFXGameObject, effectType.animationIn);
    }

    public virtual System.Collections.IEnumerator PlayTickAnimation() {
        yield return Play2dAnimation(effectType.animationTick, false);
    }

    /// <summary>
    /// Plays the fail sound for this effect type, then waits on the fail animation.
    /// </summary>
    public virtual System.Collections.IEnumerator PlayFailAnimation() {
        Singleton<AudioManager>.Instance.PlayStatusEffectFail(this.type);
        yield return this.Play2dAnimation(this.effectType.animationFail, false);
    }

    /// <summary>
    /// Plays a named animation on the 2d FX object and waits for its returned duration. duration
    /// starts at −1 and is polled each frame until the creation callback sets it, so a callback
    /// that fires later is also handled. A null object sets 0 and ends the wait. Nothing happens
    /// unless FX are on and both a 2d prefab and an animation name exist.
    /// </summary>
    protected virtual System.Collections.IEnumerator Play2dAnimation(string animationName, bool loopOverride = false) {
        if (this.DoFX && this.effectType != null && this.effectType.prefab2d != null && animationName != null) {
            float duration = -1f;
            this.InstantiateEffect2dFX(delegate (UnityEngine.GameObject go) {
                if (go == null) {
                    duration = 0f;
                    return;
                }
                duration = this.PlayEffect2dSpineAnimation(animationName, loopOverride);
                return;
            });
            while (duration == -1f) {
                yield return null;
            }
            yield return new UnityEngine.WaitForSeconds(duration);
        } else {
            yield break;
        }
    }

    /// <summary>
    /// Animation for UI SkeletonGraphic components on track 0. Unlike PlaySpineAnimation, it
    /// returns the raw duration without FX_WAIT_TIME_MULTIPLIER.
    /// </summary>
    protected virtual float PlaySkeletonGraphicAnimation(Spine.Unity.SkeletonGraphic graphic, string animationName, bool loop = false) {
        Spine.Animation animation = graphic.AnimationState.Data.SkeletonData.FindAnimation(animationName);
        graphic.AnimationState.SetAnimation(0, animation, loop);
        return animation.duration;
    }

    /// <summary>
    /// Creates the 2d FX object at most once and reuses it after that. If the effect was cleaned up
    /// while loading, the callback gets null and nothing is created. The object is parented to the
    /// character at the overhead point and turned to face the main camera's forward direction with
    /// y zeroed, so it stays upright. Load failures log an error and pass null.
    /// </summary>
    protected virtual void InstantiateEffect2dFX(System.Action<UnityEngine.GameObject> onComplete) {
        if (this.effect2dFXGameObject == null) {
            UnityEngine.GameObject gameObject = DMBundleUtil.LoadAsset<UnityEngine.GameObject>(this.effectType.prefab2d);
            if (gameObject != null) {
                if (this.cleanedUp) {
                    onComplete(null);
                } else {
                    this.effect2dFXGameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(gameObject);
                    BattleChar battleChar = this.applyTo.GetComponent<BattleChar>();
                    this.effect2dFXGameObject.transform.SetParent(battleChar.transform);
                    this.effect2dFXGameObject.transform.position = battleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);
                    UnityEngine.Vector3 forward = UnityEngine.Camera.main.transform.forward;
                    forward.y = 0f;
                    this.effect2dFXGameObject.transform.rotation = UnityEngine.Quaternion.LookRotation(forward);
                    this.effect2dFXGameObject.transform.localScale = UnityEngine.Vector3.one;
                    if (onComplete != null) {
                        onComplete(this.effect2dFXGameObject);
                    }
                }
            } else {
                UnityEngine.Debug.LogError("Could not instantiate 2d fx prefab: " + this.effectType.prefab2d, null);
                if (onComplete != null) {
                    onComplete(null);
                }
            }
        } else if (onComplete != null) {
            onComplete(this.effect2dFXGameObject);
        }
    }

    /// <summary>
    /// Creates the persistent prefab, then the material. isVisibleOverride forces creation even
    /// when DoFX is false.
    /// </summary>
    protected virtual void InstantiateEffectFX(bool isVisibleOverride = false) {
        if (this.DoFX || isVisibleOverride) {
            this.InstantiateEffectFXPrefab();
            this.InstantiateEffectFXMaterial();
        }
    }

    /// <summary>
    /// Applies the effect type's material to the recipient and keeps the returned handle for
    /// CleanUp. A missing material name does nothing, and a failed load logs an error. Nothing is
    /// applied after clean-up.
    /// </summary>
    protected void InstantiateEffectFXMaterial() {
        string material = this.effectType.material;
        if (material == null) {
            return;
        } else {
            UnityEngine.Material material2 = DMBundleUtil.LoadAsset<UnityEngine.Material>(material);
            if (material2 == null) {
                UnityEngine.Debug.LogError(Core.Str.Build("Effect.InstantiateEffectFXMaterial: When applying the effect with id \"", this.id, "\", the material \"", this.effectType.material, "\" could not be loaded."), null);
            } else if (!this.cleanedUp) {
                this.effectFXMaterialID = StatusEffects.ApplyEffect(this.applyTo.gameObject, material2);
            }
            return;
        }
    }

    /// <summary>
    /// Skips empty prefab names and failed loads. After clean-up it creates the object only when
    /// ShouldPlayFXAfterCleanUp allows it. The new instance replaces the effectFXGameObject
    /// reference.
    /// </summary>
    protected void InstantiateEffectFXPrefab() {
        if (this.effectType != null && !string.IsNullOrEmpty(this.effectType.prefab)) {
            UnityEngine.GameObject gameObject = DMBundleUtil.LoadAsset<UnityEngine.GameObject>(this.effectType.prefab);
            if (gameObject != null) {
                if (!this.cleanedUp || this.ShouldPlayFXAfterCleanUp()) {
                    this.effectFXGameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(gameObject);
                    this.PositionEffectFXGameObject(this.effectFXGameObject, this.effectType.prefabPosition);
                }
            }
        }
    }

    /// <summary>
    /// One-shot FX that destroys itself after its computed lifetime. It is also stored in
    /// effectFXGameObject, so a CleanUp before then destroys it early.
    /// </summary>
    protected void InstantiateTriggeredFX(bool isVisibleOverride = false) {
        if (this.DoFX || isVisibleOverride) {
            if (this.effectType != null && !string.IsNullOrEmpty(this.effectType.prefabTriggered)) {
                UnityEngine.GameObject gameObject = DMBundleUtil.LoadAsset<UnityEngine.GameObject>(this.effectType.prefabTriggered);
                if (gameObject != null) {
                    if (!this.cleanedUp || this.ShouldPlayFXAfterCleanUp()) {
                        this.effectFXGameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(gameObject);
                        UnityEngine.Object.Destroy(this.effectFXGameObject, GameUtil.CalculateEffectLifetime(this.effectFXGameObject));
                        this.PositionEffectFXGameObject(this.effectFXGameObject, this.effectType.prefabTriggeredPosition);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Override hook that lets FX be created after clean-up. The base class forbids it.
    /// </summary>
    protected virtual bool ShouldPlayFXAfterCleanUp() {
        return false;
    }

    /// <summary>
    /// Parents the FX to the recipient in one of four ways. Overhead uses the world-space overhead
    /// point. Transform uses the character's own origin. MidMarkerCameraFacing uses the
    /// camera-facing mid marker. Any other value uses midMarker. Rotation and scale are reset every
    /// time.
    /// </summary>
    protected virtual void PositionEffectFXGameObject(UnityEngine.GameObject fxGameObject, GSEffectType.PrefabPosition positioning) {
        if (!(this.applyTo == null)) {
            BattleChar battleChar = this.applyTo.GetComponent<BattleChar>();
            switch (positioning) {
                case GSEffectType.PrefabPosition.Overhead:
                    fxGameObject.transform.SetParent(battleChar.transform);
                    fxGameObject.transform.position = battleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);
                    fxGameObject.transform.localRotation = UnityEngine.Quaternion.identity;
                    fxGameObject.transform.localScale = UnityEngine.Vector3.one;
                    break;
                case GSEffectType.PrefabPosition.Transform:
                    fxGameObject.transform.SetParent(battleChar.transform);
                    fxGameObject.transform.localPosition = UnityEngine.Vector3.zero;
                    fxGameObject.transform.localRotation = UnityEngine.Quaternion.identity;
                    fxGameObject.transform.localScale = UnityEngine.Vector3.one;
                    break;
                case GSEffectType.PrefabPosition.MidMarkerCameraFacing:
                    fxGameObject.transform.SetParent(battleChar.cameraFacingMidmarker);
                    fxGameObject.transform.localPosition = UnityEngine.Vector3.zero;
                    fxGameObject.transform.localRotation = UnityEngine.Quaternion.identity;
                    fxGameObject.transform.localScale = UnityEngine.Vector3.one;
                    break;
                default:
                    fxGameObject.transform.SetParent(battleChar.midMarker);
                    fxGameObject.transform.localPosition = UnityEngine.Vector3.zero;
                    fxGameObject.transform.localRotation = UnityEngine.Quaternion.identity;
                    fxGameObject.transform.localScale = UnityEngine.Vector3.one;
                    break;
            }
        }
    }

    protected float PlayEffectSpineAnimation(string animationName) {
        return this.PlaySpineAnimation(this.effectFXGameObject, animationName, false);
    }

    protected float PlayEffect2dSpineAnimation(string animationName, bool loopOverride = false) {
        return this.PlaySpineAnimation(this.effect2dFXGameObject, animationName, loopOverride);
    }

    /// <summary>
    /// Restarts the named animation on track 0 and returns its length scaled by
    /// FX_WAIT_TIME_MULTIPLIER, so a 1.5 s animation returns about 1.0 s and callers resume before
    /// it ends. It returns 0 when the object is null, FX are off, there is no SkeletonAnimation, or
    /// the name is not found.
    /// </summary>
    protected float PlaySpineAnimation(UnityEngine.GameObject gameObject, string animationName, bool loopOverride = false) {
        if (gameObject == null) {
            UnityEngine.Debug.LogError(base.GetType().Name + ".PlaySpineAnimation: Null effect.", null);
            return 0f;
        } else if (!this.DoFX) {
            return 0f;
        } else {
            Spine.Unity.SkeletonAnimation componentInChildren = gameObject.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            if (componentInChildren == null) {
                UnityEngine.Debug.LogError(string.Concat(new string[]
                {
                    base.GetType().Name,
                    ".PlaySpineAnimation: There is no SkeletonAnimation component on ",
                    gameObject.name,
                    ".  Does this have a SkeletonGraphic instead?"
                }), null);
                return 0f;
            } else {
                // Clearing track 0 first makes the new animation start from its beginning.
                componentInChildren.state.ClearTrack(0);
                componentInChildren.state.SetAnimation(0, animationName, loopOverride);
                Spine.AnimationStateData animationStateData = componentInChildren.skeletonDataAsset.GetAnimationStateData();
                Spine.Animation animation = animationStateData.skeletonData.FindAnimation(animationName);
                if (animation == null) {
                    UnityEngine.Debug.LogError(string.Concat(new string[]
                    {
                        base.GetType().Name,
                        ".PlaySpineAnimation: Could not find an animation named ",
                        animationName,
                        "."
                    }), null);
                    return 0f;
                } else {
                    return animation.Duration * FX_WAIT_TIME_MULTIPLIER;
                }
            }
        }
    }

    /// <summary>
    /// Destroys the whole object, not just the animation, and only when it has a SkeletonAnimation.
    /// The animation name is not used.
    /// </summary>
    protected void StopSpineAnimation(UnityEngine.GameObject gameObject, string animationName) {
        if (gameObject == null) {
            return;
        } else {
            Spine.Unity.SkeletonAnimation componentInChildren = gameObject.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            if (componentInChildren == null) {
                return;
            } else {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
        }
    }

    /// <summary>
    /// Plays every child particle system and returns the longest start lifetime scaled by
    /// FX_WAIT_TIME_MULTIPLIER. Lifetimes of 1 and 2 return 1.334.
    /// </summary>
    protected float PlayParticleSystem() {
        if (this.effectFXGameObject == null) {
            return 0f;
        } else if (!this.DoFX) {
            return 0f;
        } else {
            float longestLifetime = 0f;
            UnityEngine.ParticleSystem[] componentsInChildren = this.effectFXGameObject.GetComponentsInChildren<UnityEngine.ParticleSystem>();
            for (int i = 0; i < componentsInChildren.Length; i++) {
                UnityEngine.ParticleSystem particleSystem = componentsInChildren[i];
                particleSystem.Play();
                longestLifetime = UnityEngine.Mathf.Max(longestLifetime, particleSystem.startLifetime);
            }
            return longestLifetime * FX_WAIT_TIME_MULTIPLIER;
        }
    }

    /// <summary>
    /// Passing an int resolves to this overload, which forwards null text so the effect type's
    /// localized name is shown.
    /// </summary>
    protected void PlayTextWhenApplied(int hitNumber = -1) {
        this.PlayTextWhenApplied(null, hitNumber);
    }

    /// <summary>
    /// Null text defaults to the effect type's display name. A negative hitNumber shows the text
    /// immediately, and otherwise it is queued with that hit.
    /// </summary>
    protected virtual void PlayTextWhenApplied(string text = null, int hitNumber = -1) {
        BattleChar battleChar = this.applyTo.GetComponent<BattleChar>();
        UnityEngine.Vector3 midPoint = battleChar.GetFixedMidPoint(0f);
        string category = "status";
        if (text == null) {
            text = this.effectType.localizedDisplayName;
        }
        // Reflected effects post their text on the original target's queue, not the queue of the
        // character they reflected onto.
        int id = (this.reflectedFromTarget == null) ? this.applyTo.GetBattleTextQueueID(hitNumber) : this.reflectedFromTarget.GetBattleTextQueueID(hitNumber);
        if (hitNumber < 0) {
            BattleTextManager.StartWorldText(midPoint, category, text, id, hitNumber, this.effectType.iconImage, 1f);
        } else {
            BattleTextManager.QueueWorldText(midPoint, category, text, id, hitNumber, this.effectType.iconImage, 1f);
        }
    }

    /// <summary>
    /// Shows the given removal text on the recipient with the effect's icon: immediately for a
    /// negative hitNumber, or queued with that hit.
    /// </summary>
    public void PlayRemovedText(string text, int hitNumber = -1) {
        BattleChar battleChar = this.applyTo.GetComponent<BattleChar>();
        UnityEngine.Vector3 midPoint = battleChar.GetFixedMidPoint(0f);
        string category = "status";
        if (hitNumber < 0) {
            BattleTextManager.StartWorldText(midPoint, category, text, this.applyTo.GetBattleTextQueueID(hitNumber), hitNumber, this.effectType.iconImage, 1f);
        } else {
            BattleTextManager.QueueWorldText(midPoint, category, text, this.applyTo.GetBattleTextQueueID(hitNumber), hitNumber, this.effectType.iconImage, 1f);
        }
    }

    /// <summary>
    /// False when the source skill is disabled. Also false when duration is zero or less and the
    /// skill's character is dead.
    /// </summary>
    public virtual bool isEnabled {
        get {
            if (!this.sourceSkill.isEnabled) {
                return false;
            } else if (this.duration <= 0 && this.sourceSkill.character.isDead) {
                return false;
            } else {
                return true;
            }
        }
    }

    /// <summary>
    /// Previews only effects whose chance is at least 1 − EPSILON. Buffs and debuffs get their
    /// setAmount fixed and are added as preview effects on the recipient. A preview result other
    /// than the −1 sentinel becomes the follow-up's previousAmount, and the recipient is then
    /// marked for a value update.
    /// </summary>
    public void PreviewEffect(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget) {
        if (this.chance >= 1f - Core.Util.EPSILON) {
            if (this.isBuffOrDebuff) {
                this.InitializeBuffOrDebuff();
                this.applyTo.character.AddPreviewEffect(this);
            }
            float previous = this.ApplyEffectPreview(possibleTargets, primaryTarget);
            if (this.sequenceEffect != null && !Core.Util.Approximately(previous, -1f)) {
                this.sequenceEffect.previousAmount = previous;
            }
            this.applyTo.SetValueUpdateRequired();
        }
    }

    /// <summary>
    /// Returns −1 to mean there is no previous amount to pass on. Overrides return the value the
    /// follow-up should receive.
    /// </summary>
    public virtual float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget) {
        return -1f;
    }

    public virtual void OnQueue() {
    }

    /// <summary>
    /// Drops the cached sequence and follow-up so both are rebuilt on the next read. FromEffect
    /// relies on this so copies build their own chain.
    /// </summary>
    public override void ClearCache() {
        base.ClearCache();
        this._sequence = null;
        this._sequenceEffect = null;
    }

    /// <summary>
    /// ANIMATION_IN_NAME is played on the FX object when a heal is blocked.
    /// </summary>
    protected static readonly string ANIMATION_IN_NAME = "In";
    protected static readonly string ANIMATION_OUT_NAME = "Out";

    /// <summary>
    /// Scale applied to the durations returned by PlaySpineAnimation and PlayParticleSystem.
    /// </summary>
    protected static readonly float FX_WAIT_TIME_MULTIPLIER = 0.667f;
    protected static readonly float DOT_TICK_SPACING = 0.25f;
}
