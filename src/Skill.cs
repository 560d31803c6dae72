/*
 * Runtime skill bound to a character, made by cloning a static skill row through a JSON round
 * trip. It caches derived state: the chain of follow-up skills, its slot index on the character,
 * its level taken from the character's owned unit keys, and a tooltip. ClearCache resets most of
 * these. In battle it tracks silence, lock and cooldown counters that decide usability, spawns
 * effect instances from the static effect ids, and previews them on targets. Full-team combo and
 * charge-up effects are collected and previewed once at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class Skill : GSSkill
{
	public bool isChargeUpHit;
	public List<Effect> spawnedEffects;
	public List<Effect> spawnedCasterEffects;
	public int silenceDurationRemaining;
	public int lockDurationRemaining;
	private int _currentCooldown;
	public Character character;
	public bool isCounter;

	private int _level = -1;
	private int levelCacheTotalKeys = -1;
	private int _skillIndex = -1;
	private GSTooltip _infoTooltip;

	protected List<Skill> _sequence;
	/// <summary>
	/// Starts with this skill and follows sequenceSkill links. The walk stops at the first id
	/// already in the list, so a chain A→B→A yields [A, B] and logs an error.
	/// </summary>
	public virtual List<Skill> sequence
	{
		get
		{
			if (_sequence == null)
			{
				_sequence = new List<Skill>{this};

				Skill cur = sequenceSkill;
				while (cur != null)
				{
					if (_sequence.Any(x=>x.id == cur.id))
					{
						Debug.LogError("infinite sequence loop detected.  while determining " + id + "'s sequence, found that " + cur.id + " is already part of the sequence.");
						break;
					}

					_sequence.Add(cur);
					cur = cur.sequenceSkill;
				}
			}

			return _sequence;
		}
	}

	protected Skill _sequenceSkill;
	/// <summary>
	/// The follow-up is cloned with the same character and skill index, so it uses the same slot
	/// for level and crafting lookups.
	/// </summary>
	public virtual Skill sequenceSkill
	{
		get
		{
			if (_sequenceSkill == null && sequenceStaticSkill != null)
			{
				_sequenceSkill = FromStaticSkill(sequenceStaticSkill, character, skillIndex);
			}

			return _sequenceSkill;
		}
	}

	#region state

	public int currentCooldown
	{
		get {return _currentCooldown; }
		// Negative values clamp to 0, so subtracting past zero leaves the skill off cooldown
		// rather than below zero.
		set {_currentCooldown = Mathf.Max(0, value); }
	}

	public bool IsSilenced()
	{
		return silenceDurationRemaining > 0;
	}

	public bool IsLocked()
	{
		return lockDurationRemaining > 0;
	}

	public bool IsOnCooldown()
	{
		return currentCooldown > 0;
	}
	
	/// <summary>
	/// Usable only when the lock, silence and cooldown counters are all at zero.
	/// </summary>
	public bool IsUseable()
	{
		return !IsLocked() && !IsSilenced() && !IsOnCooldown();
	}

	#endregion

    #region localized

    #endregion

    #region factories

    /// <summary>
    /// Creates the skill from static skill.
    /// </summary>
    /// <returns>The skill from static skill.</returns>
    /// <param name="staticSkill">Static skill.</param>
    /// <param name="sourceCharacter">Source character.</param>
    public static Skill FromStaticSkill(GSSkill staticSkill, Character sourceCharacter, int skillIndex = -1)
    {
        if (staticSkill == null)
        {
            return null;
        }

        // Serializing and deserializing yields a new Skill object carrying the static row's
        // serialized values.
        var json = JsonConvert.SerializeObject(staticSkill);

        var skill = JsonConvert.DeserializeObject<Skill>(json);

        skill.character = sourceCharacter;
        // A default of -1 leaves the index to be resolved later from the character's skill ids.
        skill._skillIndex = skillIndex;

        return skill;
    }

    #endregion

    #region queries

	/// <summary>
	/// Convenience method, returns the next crafting ID needed to upgrade this skill or -1 if this skill has no upgrade crafting ID
	/// </summary>
	public int upgradeCraftingID
	{
		get
		{
			// Level 60 is the cap, so a skill at 60 has no next crafting id and returns -1.
			if (level < 60)
			{
				return craftingIDForLevel(level + 1);
			}

			return -1;
		}
	}

	/// <summary>
	/// Returns the crafting id for the next skill level
	/// </summary>
	/// <returns>The crafting id.</returns>
	protected int craftingIDForLevel(int skillLevel)
	{
		// Only slots 0–5 have crafting ids. The friendship slot (6) and an unresolved slot (-1)
		// log an error and return 0.
		if (skillIndex < 0 || skillIndex > 5)
        {
			Debug.LogError("Skill: Invalid skill index (" + skillIndex + ") when determining crafting id for skill: " + id);
            return 0;
        }

		return unitkeyIDForLevel(skillLevel);
	}

	/// <summary>
	/// Returns the unit key id for a given skill level
	/// </summary>
	protected int unitkeyIDForLevel(int skillLevel)
	{
		if (skillIndex < 0 || skillIndex > 5)
		{
			Debug.LogError("Skill: Invalid skill index (" + skillIndex + ") when determining unit key id for skill: " + id);
		}
		
		// Each slot owns a block of 60 ids. For slot 2 at level 15: 1000 + 2*60 + 15 = 1135. An
		// out-of-range index is logged but still computed.
		return 1000 + skillIndex * 60 + skillLevel;
	}

    /// <summary>
    /// returns the level of the character instance on which this skill was procured from
    /// </summary>
    /// <value>The level.</value>
	public int level
    {
        get
		{
			// The cached level is reused until the count of the character's unit keys changes.
			if (_level < 0 || levelCacheTotalKeys != character.unitKeys.Count)
			{
				levelCacheTotalKeys = character.unitKeys.Count;

				if (skillIndex < 0 || skillIndex > 5)
				{
					Debug.LogError("Skill: Invalid skill index (" + skillIndex + ") when looking up level for skill: " + id);
				}

				// Slot 5 reports 60 without checking any keys and without storing a cached level.
				if (skillIndex == 5)
				{
					//use max for mileprime
					return 60;
				}

				_level = 1;
				// Level is the highest a in 2..60 whose key is owned, defaulting to 1; a gap in
				// keys does not lower the result.
				for (int a=2; a<=60; ++a)
				{
					if (character.HasKey(unitkeyIDForLevel(a)))
					{
						_level = a;
					}		
				}
			}

			return _level;
        }
    }

	/// <summary>
	/// Gets the index of the skill on the parent character
	/// </summary>
	/// <value>The index of the skill.</value>
	public int skillIndex
	{
		get
		{
			// Each check overwrites the previous one, so if one id fills several slots the last
			// match wins. With no match the index stays -1 and is searched again on every access.
			if (_skillIndex < 0)
			{
				if (skillID == character.skillID1)
				{
					_skillIndex = 0;
				}
				if (skillID == character.skillID2)
				{
					_skillIndex = 1;
				}
				if (skillID == character.skillID3)
				{
					_skillIndex = 2;
				}
				if (skillID == character.skillID4)
				{
					_skillIndex = 3;
				}
				if (skillID == character.skillID5)
				{
					_skillIndex = 4;
				}
				if (skillID == character.skillID6)
				{
					_skillIndex = 5;
				}
				if (skillID == character.friendshipSkillID)
				{
					_skillIndex = 6;
				}
			}

			return _skillIndex;
		}
	}

	public bool isFriendshipSkill
	{
		get
		{
			return skillIndex == 6;
		}
	}

	public bool isEnabled
	{
		get 
		{
			// For example, with sameRaceRequired 3 and only 2 same-race allies in battle, the
			// skill is disabled.
			if (sameRaceRequired > 0)
			{
				if (character.battleCharacter.GetSameRaceCount() < sameRaceRequired)
				{
					return false;
				}
			}

			return true;
		}
	}

	public GSTooltip GenerateTooltip()
	{
		// Built on the first call and returned unchanged on later calls.
		if (_infoTooltip == null)
		{
			_infoTooltip = new GSTooltip();
			_infoTooltip.id = id;
			_infoTooltip.localizedHeaderText = localizedDisplayName.ToUpper();
			_infoTooltip.localizedInfoText = localizedDescription;

			if (staticEffectsWithSequences.Any(effect => effect.type == EffectType.StealToken))
			{
				//Let the StealToken effect determine the description based on the context
				_infoTooltip.localizedInfoText = StealTokenEffect.AlterSkillDescription(this, localizedDescription);
			}

			// Appends a cooldown line in the skill-name yellow, formatted with the cooldown turn
			// count.
			if (cooldown > 0)
			{
				_infoTooltip.localizedInfoText += Core.Str.Build(
					"\n<color=#",
					ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow),
					">",
					string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Skills_CooldownTurns, cooldown),
					"</color>"
				);
			}
		}

		return _infoTooltip;
	}

	#endregion

	#region converters
    #endregion

    #region actions

    public List<Effect> SpawnCasterEffects(BattleCharacter caster, BattleCharacter target)
    {
        // With no static caster effect, an empty list replaces any previous caster effects.
        if (staticCasterEffect == null)
        {
            spawnedCasterEffects = new List<Effect>();
        }
        else
        {
            // The caster effect is expanded into its whole sequence.
            spawnedCasterEffects = new List<Effect>(Effect.FromStaticEffect(staticCasterEffect, this, caster, target, casterFraction1).sequence);
        }

        return spawnedCasterEffects;
    }

    public List<Effect> SpawnEffects(BattleCharacter caster, BattleCharacter target)
    {
        // The count is only a capacity. Effects 1–3 are looked up by id and paired with fractions
        // 1–3. Each effect's full sequence is appended in order, and ids that yield no effect are
        // skipped.
        spawnedEffects = new List<Effect>(staticEffects.Count);

		if (effect1 != null)
		{
			var effect = Effect.FromStaticEffect(GSEffect.ByID(effect1), this, caster, target, fraction1);

			if (effect != null)
			{
				spawnedEffects.AddRange(effect.sequence);
			}
		}
		if (effect2 != null)
		{
			var effect = Effect.FromStaticEffect(GSEffect.ByID(effect2), this, caster, target, fraction2);

			if (effect != null)
			{
				spawnedEffects.AddRange(effect.sequence);
			}
		}
		if (effect3 != null)
		{
			var effect = Effect.FromStaticEffect(GSEffect.ByID(effect3), this, caster, target, fraction3);

			if (effect != null)
			{
				spawnedEffects.AddRange(effect.sequence);
			}
		}

		return spawnedEffects;
    }

    public void PreviewSkill(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        var fullTeamComboEffects = new List<FullTeamComboEffect>();
        Effect chargeUpEffect = null;

        // Caster effects are previewed before any target effects and feed the same combo and
        // charge-up collectors.
        List<Effect> spawnedCasterEffects = SpawnCasterEffects(this.character.battleCharacter, primaryTarget);
        this.PreviewEffects(spawnedCasterEffects, possibleTargets, primaryTarget, ref fullTeamComboEffects, ref chargeUpEffect);

        if (this.numTargets == 1) //If only one target, all selected team mates will be passed to the preview of the skill.  If more than one target, each target preview will handle the event
        {
            List<Effect> effects = this.SpawnEffects(this.character.battleCharacter, primaryTarget);
            this.PreviewEffects(effects, possibleTargets, primaryTarget, ref fullTeamComboEffects, ref chargeUpEffect);
        }
        else
        {
            for( int targetIndex = 0; targetIndex < possibleTargets.Count; ++targetIndex) //This case likely not compatible with StealToken.  view StealToken.PreviewEffect for more details
            {
                List<Effect> effects = this.SpawnEffects(this.character.battleCharacter, possibleTargets[targetIndex]);
                this.PreviewEffects(effects, possibleTargets, primaryTarget, ref fullTeamComboEffects, ref chargeUpEffect);
            }
        }

        //Full team combo preview...  Only done once per skill regardless of how many targets.
        List<int> alreadyPreviewedTargets = new List<int>(10);
        // One shared list of previewed targets is passed to every combo preview.
        for(int i = 0; i < fullTeamComboEffects.Count; ++i)
        {
            fullTeamComboEffects[i].PreviewEffect(possibleTargets, primaryTarget, alreadyPreviewedTargets);
        }
        // The single charge-up effect is previewed last, after the combos.
        if( chargeUpEffect != null )
        {
            chargeUpEffect.PreviewEffect(possibleTargets, primaryTarget);
        }
    }

    /// <summary>
    /// LastGasp effects are skipped. FullTeamCombo effects of that concrete type are deferred to
    /// the caller. The first ChargeUp is kept and any later one is logged and dropped. All other
    /// effects preview immediately, and a non-empty breakdown is logged.
    /// </summary>
    private void PreviewEffects(List<Effect> effects, List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, ref List<FullTeamComboEffect> fullTeamComboEffects, ref Effect chargeUpEffect)
    {
        for(int i = 0; i < effects.Count; ++i)
        {
            if(effects[i].type == EffectType.LastGasp)
            {
                continue;
            }
            if(effects[i].type == EffectType.FullTeamCombo)
            {
                if (effects[i] is FullTeamComboEffect)
                {
                    fullTeamComboEffects.Add((FullTeamComboEffect)effects[i]);
                }
            }
            else if(effects[i].type == EffectType.ChargeUp)
            {
                if(chargeUpEffect == null)
                {
                    chargeUpEffect = effects[i];
                }
                else
                {
                    Debug.LogError("Skill.PreviewEffects: Skill with id \"" + this.id + "\" triggers multiple charge up effects.");
                }
            }
            else
            {
                effects[i].PreviewEffect(possibleTargets, primaryTarget);
                if (!Core.Str.IsEmpty(effects[i].breakdown))
                {
					Debug.Log("(Preview)" + effects[i].breakdown);
                }
            }
        }
    }
	#endregion

	#region notifications

	#endregion

	#region overrides

    /// <summary>
    /// After this, the next access recomputes level, slot index and the sequence chain. Spawned
    /// effect lists stay null until the next spawn call.
    /// </summary>
    public override void ClearCache()
    {
        base.ClearCache();

        //Reset Cache
        _level = -1;
        levelCacheTotalKeys = -1;
        _skillIndex = -1;
        _sequence = null;
        _sequenceSkill = null;
        spawnedEffects = null;
        spawnedCasterEffects = null;
    }

	#endregion
}
