/*
 * Models one battle-ready unit built from static character data. FromCharacter deep-copies a
 * GSCharacter through JSON and adds per-instance state such as experience, rank, unit keys, boss
 * type and a list of active effects. Derived stats (level, power, defense power, max HP, attack,
 * will and skill power) are computed lazily and cached, each cache keyed on its inputs plus
 * effectsHash, a hash of the visible effect list that effect mutations recompute.
 * ApplyStatAdjustments is the shared step that folds the active pet's stats and the buff, debuff
 * and chill effects into each stat. A preview mode, opened by StartNewPreview and closed by
 * EndPreview, swaps in a copied effect list and separate health and shield values so hypothetical
 * actions can be shown without touching real state, and the effect queries read from whichever
 * list is current. Most effect and preview mutators call battleCharacter.SetValueUpdateRequired
 * without a null check, so those paths need battleCharacter to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;

using Debug = UnityEngine.Debug;


public class Character : GSCharacter
{
    /// <summary>
    /// Rank drives isMaxRank, maxLevel (rank * 10), the rank term of Power and the rank-up check.
    /// </summary>
    public int rank;
    /// <summary>
    /// Current health; isDead tests it through IsStatValueZero, and CacheMaxHP rescales it to keep
    /// its ratio to max HP.
    /// </summary>
    public float hp;
    /// <summary>
    /// When above zero, power returns this value times multiplier and skips both the formula and
    /// its cache.
    /// </summary>
    public float powerOverride;
    public float aiOverride = -1f;
    public bool useSkillsInSequence;
    public string battleEnemyID;
    public int entersOnWave;
    public float baseDamageMultiplier = 1f;
    /// <summary>
    /// awakenedLevel is derived from these keys through DB.AwakenDB.
    /// </summary>
    public Dictionary<int, int> unitKeys; // <id, quantity>

    /// <summary>
    /// Null means no override, so currentAffinity falls back to the static affinity.
    /// </summary>
    protected string affinityOverride;
    /// <summary>
    /// These scale power and max HP; change them only through their properties so max HP is
    /// recached.
    /// </summary>
    protected float _multiplier = 1f;
    protected float _healthMultiplier = 1f;
    /// <summary>
    /// -1 marks maxAwakeningLevel as not yet computed.
    /// </summary>
    protected int _maxAwakenLevel = -1;
    /// <summary>
    /// -1 means no separate display value, so displayExp shows the real experience.
    /// </summary>
    private int displayExperience = -1;

    /// <summary>
    /// Set at creation; it selects the HP multiplier in bossMultiplier and drives isBoss.
    /// </summary>
    public BattleInitChar.BossType bossType { get; protected set; }

    public int unitID { get; set; }

    public string currentAffinity
    {
        get
        {
            return affinityOverride == null ? affinity : affinityOverride;
        }

        // Null is accepted and clears the override; an unknown affinity ID is logged and leaves
        // the current value unchanged.
        set
        {
            if (value != null && !GSStaticData<GSAffinity>.IDExists(value))
            {
                Debug.LogError(Str.Build("GSCharacter.currentAffinity.set: Trying to set invalid affinity \"", value, "\"."));
                return;
            }
            affinityOverride = value;
        }
    }

    public override string affinityImage
    {
        get
        {
            // Looks up a property whose ID is the lowercased current affinity followed by " icon".
            return GSProperties.ByIdAsString(currentAffinity.ToLower() + " icon");
        }
    }

    /// <summary>
    /// Unit IDs below zero mark temporary units; FromCharacter hands them out from _tempUnitIDs.
    /// </summary>
    public static readonly int TEMP_UNIT_ID = -1;
    /// <summary>
    /// Static, so all instances draw from one counter that moves downward.
    /// </summary>
    private static int _tempUnitIDs = TEMP_UNIT_ID;

    /// <summary>
    /// Preview copies of revive-block state, shield, health and max health, set by StartNewPreview
    /// and used while effectsPreview is non-null.
    /// </summary>
    private bool reviveBlockedPreview;
    private float shieldPreview;
    private float healthPreview;
    private float maxHealthPreview;
    /// <summary>
    /// Non-null exactly while a preview is open; InPreview tests this field.
    /// </summary>
    private List<Effect> effectsPreview;
    private List<Effect> effects;
    /// <summary>
    /// Hash of the currently visible effect list; every cached stat compares it to notice that
    /// effects changed.
    /// </summary>
    private int effectsHash;

    /// <summary>
    /// -1 forces level to recompute; the two cache fields below record the experience and effect
    /// hash the cached level came from.
    /// </summary>
    private int _level = -1;
    private int experience;
    public BattleCharacter battleCharacter;
    private int _levelCacheForExp;
    private int _levelCacheEffectsHash;

    public int displayExp
    {
        get
        {
            // Shows the larger value, so a display amount above the real experience stays visible
            // until SetExperience resets it, while a lower one has no visible effect.
            if (displayExperience > experience) return displayExperience;
            else return experience;
        }
        set
        {
            displayExperience = value;
        }
    }

    /// <summary>
    /// Once true, the rarity display members present the next rarity up.
    /// </summary>
    public bool isMaxRank { get { return rank >= maxRank; } }

    public override UnityEngine.Color rarityColor
    {
        get
        {
            // At max rank the color of the next rarity is shown.
            if (isMaxRank) return ColorConstants.RarityColor(rarity + 1);
            return ColorConstants.RarityColor(rarity);
        }
    }
    /// <summary>
    /// Falls back to the static rarityName when no name exists for that rarity number.
    /// </summary>
    public string rarityNameWithRank { get { return rarityNameForNumber(isMaxRank ? rarity + 1 : rarity) ?? rarityName; } }
    public string rarityNameForMaxRank { get { return rarityNameForNumber(rarity + 1) ?? rarityName; } }
    public override string rarityIcon
    {
        // Title-cases the rarity name under the current culture and removes spaces, so a name like
        // "ab cd" yields "Ico_Rarity_AbCd".
        get { return "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityNameWithRank).Replace(" ", string.Empty); }
    }
    public string maxRarityIcon
    {
        get { return "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityNameForMaxRank).Replace(" ", string.Empty); }
    }
    public string localizedDisplayRarity
    {
        get
        {
            // At max rank the next rarity's localized name is shown alone; otherwise the rarity
            // name is followed by the rank, as in "<name> 3" for rank 3. If neither key exists an
            // error is logged and the unlocalized name is returned.
            if (isMaxRank && localizeRarityIDSuffix.ContainsKey(rarity + 1))
            {
                return LocUtil.LocalizeEnum(localizeRarityIDSuffix[rarity + 1]);
            }
            else if (localizeRarityIDSuffix.ContainsKey(rarity))
            {
                return String.Format("{0} {1}", LocUtil.LocalizeEnum(localizeRarityIDSuffix[rarity]), rank);
            }
            Debug.LogError("GSCharacter.localizedDisplayRarity: Failed to localized rarity " + rarity + " for character " + id + " of rank " + rank + ".");
            return rarityNameWithRank;
        }
    }

    public float multiplier
    {
        get
        {
            return _multiplier;
        }
        // Setting it recalculates max HP at once through CacheMaxHP, which keeps the current
        // health ratio.
        set
        {
            _multiplier = value;
            CacheMaxHP();
        }
    }

    public float healthMultiplier
    {
        get
        {
            return _healthMultiplier;
        }
        set
        {
            _healthMultiplier = value;
            CacheMaxHP();
        }
    }

    /// <summary>
    /// Builds an instance from static data plus per-unit state. A negative unitID takes the next
    /// temporary ID, a null unitKeys becomes an empty dictionary, and a negative currentHp starts
    /// the unit at full max HP; otherwise currentHp is rounded to a whole number.
    /// </summary>
    public static Character FromCharacter(GSCharacter character, int exp = 0, int rank = 0, int unitID = -1, Dictionary<int, int> unitKeys = null, float currentHp = -1, BattleInitChar.BossType bossType = BattleInitChar.BossType.NotBoss, int entersOnWave = 0)
    {
        string rawJson = Newtonsoft.Json.JsonConvert.SerializeObject(character);
        // We use the raw character object to do the full deep convert, but that data is all static and unchaging - so we only set the above variables.
        Character newCharacter = Newtonsoft.Json.JsonConvert.DeserializeObject<Character>(rawJson);
        // Localized strings can't get serialized because of C#'s access.  This function is VERY heavily used so instead we will set the values directly.
        newCharacter.localizedRace = character.localizedRace;

        newCharacter.experience = exp;
        newCharacter.rank = rank;

        // Post-decrement: the first temporary unit gets -1, the next -2, and so on.
        newCharacter.unitID = unitID >= 0 ? unitID : _tempUnitIDs--;
        // Once the counter reaches int.MinValue it restarts from -1 so the next decrement cannot
        // overflow.
        if (_tempUnitIDs <= int.MinValue) _tempUnitIDs = TEMP_UNIT_ID;


        newCharacter.unitKeys = unitKeys != null ? unitKeys : new Dictionary<int, int>();
        newCharacter.bossType = bossType;
        newCharacter.entersOnWave = entersOnWave;

        // The list must exist before GetEffectsHash and maxHP run, because both read it.
        newCharacter.effects = new List<Effect>();
        newCharacter.effectsHash = newCharacter.GetEffectsHash();

        // Reading maxHP here runs CacheMaxHP, which also sets _maxHP for later ratio scaling.
        newCharacter.hp = currentHp >= 0 ? UnityEngine.Mathf.Round(currentHp) : newCharacter.maxHP;

        // These subscriptions invalidate the pet cache. They hold the instance only weakly, so it can
        // still be collected, and the finalizer removes them.
        WeakReference<Character> weakCharacter = new WeakReference<Character>(newCharacter);
        newCharacter._petsUpdated = (pets, source) => { Character c; if (weakCharacter.TryGetTarget(out c)) c.PetsUpdated(pets, source); };
        newCharacter._petActivated = (pet, source) => { Character c; if (weakCharacter.TryGetTarget(out c)) c.PetActivated(pet, source); };
        PetManager.OnAnyUpdate += newCharacter._petsUpdated;
        PetManager.OnPetActivated += newCharacter._petActivated;

        return newCharacter;
    }

    public Character CreateCleanDuplicate()
    {
        // Rebuilds from the static data for this ID with the same experience, rank, unit ID, boss
        // type and wave, passing the current maxHP so the copy starts at full health. Effects, the
        // fake pet and a fake awakened level are not carried over, and unitKeys is passed by
        // reference, so both instances share one dictionary.
        Character character = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(this.id), experience, rank, unitID, unitKeys, maxHP, bossType, entersOnWave);

        return character;
    }

    public void SetExperience(int experience)
    {
        this.experience = experience;
        // Clearing the display override makes displayExp follow the new real value.
        displayExperience = -1;
    }

    public int GetExperience()
    {
        return experience;
    }
    public int level
    {
        get
        {
            // Recomputed when experience or effectsHash changes or no level is cached. The table
            // level goes through ApplyStatAdjustments so level buffs apply, then is floored: a
            // base level 20 with a flat +2 level buff and no multipliers gives 22.
            if (effectsHash != _levelCacheEffectsHash || experience != _levelCacheForExp || _level < 1)
            {
                _level = GSLevelExperience.levelFromExperience(rarity, experience);
                _level = UnityEngine.Mathf.FloorToInt(ApplyStatAdjustments(StatType.level, _level));
                _levelCacheForExp = experience;
                _levelCacheEffectsHash = effectsHash;
            }
            return _level;
        }
    }

    private int skillCacheAwakenLevel = -1;
    private List<Skill> _skills;
    [Newtonsoft.Json.JsonIgnore]
    public List<Skill> skills
    {
        get
        {
            var awakenLevel = awakenedLevel;
            // The list is rebuilt whenever the awakened level differs from the one it was built
            // for.
            if (_skills == null || awakenLevel != skillCacheAwakenLevel)
            {
                _skills = new List<Skill>();

                // Each rawSkills entry holds variants of one skill at different awaken levels; the
                // highest variant not above the level in use is chosen, so with variants at 0, 2
                // and 4 and awaken level 3 the level-2 variant is used.
                foreach (var skill in this.rawSkills)
                {
                    var staticSkills = skill.Value;

                    // Allow for special skill overrides.  THis is so that some "Includes Consumables" awakenings can actually increase the maximum skill level for things like
                    // ch177's passive that lasts until enemy turn if an elite is awaken, and still gets buffed by consumeables on level 5+.
                    var minAwakening = staticSkills.Min(x => x.awakenLevel);
                    var awakenToUse = awakenLevel;
                    // With skillsOverridden, the level in use is raised to at least the entry's
                    // lowest variant, so an entry whose variants all need awakening still
                    // contributes its first one.
                    if (skillsOverridden) awakenToUse = Math.Max(awakenLevel, minAwakening);

                    var staticSkillsByAwakenOrder = staticSkills
                        .Where(x => x.awakenLevel <= awakenToUse)
                        .OrderByDescending(x => x.awakenLevel);
                    GSSkill staticSkill = staticSkillsByAwakenOrder.FirstOrDefault();

                    // Entries with no variant unlocked yet are left out of the list.
                    if (staticSkill != null)
                    {
                        _skills.Add(Skill.FromStaticSkill(staticSkill, this));
                    }
                }
                skillCacheAwakenLevel = awakenLevel;
            }


            return _skills;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int maxAwakeningLevel
    {
        get
        {
            // Scans every variant of every skill once and keeps the highest awaken level; with no
            // variants the field stays -1 and the scan repeats on each read.
            if (_maxAwakenLevel < 0)
            {
                foreach (var raw in rawSkills.Values)
                {
                    foreach (var skill in raw)
                    {
                        _maxAwakenLevel = Math.Max(_maxAwakenLevel, skill.awakenLevel);
                    }
                }
            }

            return _maxAwakenLevel;
        }
    }
    [Newtonsoft.Json.JsonIgnore]
    public bool canAwaken
    {
        get
        {
            // Nothing more to unlock once the awakened level reaches the highest level any skill
            // variant needs.
            if (awakenedLevel >= maxAwakeningLevel) return false;

            // The crafting recipe for the next awaken level is looked up by class ID.
            var craftingID = DB.AwakenDB.GetAwakeningCraftingID(classID, awakenedLevel + 1);

            var cost = DB.CraftingDB.GetCraftingRequirement(craftingID);
            if (cost == null)
            {
                Debug.LogWarning(this.name + " GSCharacter.canAwaken not crafting requirements for crafting id " + craftingID);
                return false;
            }

            foreach (var req in cost)
            {
                if (req.craftingReqType == DB.CraftingDB.REQ_ITEM)
                {
                    // Only item requirements, which are checked against the user's items, can
                    // block awakening; other types are ignored here.
                    if (!BlitzHelper.currentUser.items.ContainsKey(req.reqKey) ||
                        BlitzHelper.currentUser.items[req.reqKey] < req.reqVal) return false;
                }
            }
            return true;
        }
    }
    [Newtonsoft.Json.JsonIgnore]
    public bool canRankUp
    {
        get
        {
            // Max rank cannot rank up; otherwise the user must hold at least the token quantity
            // from the rank-up cost table in this character's token item.
            if (rank >= maxRank) return false;

            GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts(this);

            if (rankUpCost == null)
            {
                Debug.LogError("Character.canRankUp: Cannot find rank up costs for character with id \"" + this.id + "\", rarity " + this.rarity + " and rank " + this.rank + ".");
                return false;
            }

            if (!BlitzHelper.currentUser.items.ContainsKey(tokenItemID) ||
                        BlitzHelper.currentUser.items[this.tokenItemID] < rankUpCost.tokenQuantity)
                return false;
            return true;
        }
    }
    [Newtonsoft.Json.JsonIgnore]
    public Skill nextAwakeningSkill
    {
        get
        {
            // Returns the first variant, taking rawSkills in dictionary order, that unlocks at
            // exactly the next awaken level, wrapped as a Skill; null if none does.
            foreach (var raw in rawSkills.Values)
            {
                var skill = raw.Find(x => x.awakenLevel == awakenedLevel + 1);
                if (skill != null) return Skill.FromStaticSkill(skill, this);
            }
            return null;
        }
    }

    private Skill _friendshipSkill;
    [Newtonsoft.Json.JsonIgnore]
    public Skill friendshipSkill
    {
        get
        {
            // Built once and cached; with no raw friendship skill the result is null and the check
            // repeats on each read. ClearCache resets it.
            if (_friendshipSkill == null)
            {
                _friendshipSkill = rawFriendshipSkill != null ? Skill.FromStaticSkill(rawFriendshipSkill, this) : null;
            }
            return _friendshipSkill;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool isBoss
    {
        get
        {
            return bossType != BattleInitChar.BossType.NotBoss;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    protected float powerFromLevel
    {
        get
        {
            // Uses the same rarity curve as Power but only the level term, so rank and awakening
            // add nothing, and it is not passed through ApplyStatAdjustments; maxHPLevelOnly and
            // attackPowerFromLevel build on it.
            float exponent = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " exponent");
            float scale = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " scale");
            float offset = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " offset");
            var levelFraction = GSProperties.ByIdAsFloat("power distribution level fraction");

            // Level 1 gives 0 and level 60 gives the whole level fraction; level 31 gives 30 / 59,
            // about 0.51, times that fraction.
            var levelFractionalProgress = (this.level - 1) / 59f * levelFraction;
            return (UnityEngine.Mathf.Pow(levelFractionalProgress, exponent) * scale + offset) * multiplier;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float power
    {
        get
        {
            if (powerOverride > 0f)
            {
                // The override still scales with multiplier but ignores effects.
                return powerOverride * multiplier;
            }
            // Recomputed when any input of the formula or the effect hash has changed, or while
            // _power is still the -1 sentinel.
            if (_power < 0f 
                || level != _powerCacheForLevel 
                || rank != _powerCacheForRank 
                || awakenedLevel != _powerCacheForAwakenedLevel 
                || effectsHash != _powerCacheEffectsHash 
                || multiplier != _powerCacheForMultiplier)
            {
                string backendPowerLog;
                // The log text from Power is discarded here.
                float powerBeforeAdjust = Power(level, rarity, awakenedLevel, maxAwakeningLevel, rank, multiplier, out backendPowerLog);
                _power = ApplyStatAdjustments(StatType.power, powerBeforeAdjust);
                _powerCacheForLevel = level;
                _powerCacheForAwakenedLevel = awakenedLevel;
                _powerCacheForRank = rank;
                _powerCacheForMultiplier = multiplier;
                _powerCacheEffectsHash = effectsHash;
            }
            return _power;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float displayPower
    {
        get
        {
            return DisplayPower(power, awakenedLevel, maxAwakeningLevel, activePet);
        }
    }


    /// <summary>
    /// Maps progress to power on a per-rarity curve. Level, awaken progress and rank each
    /// contribute their configured fraction: level runs from 0 at level 1 to 1 at level 60, awaken
    /// progress is awakened over max awaken level clamped to 0..1, and rank is divided by 6. The
    /// sum is raised to the exponent, scaled, offset and multiplied by multiplier; log receives the
    /// same computation as text.
    /// </summary>
    public static float Power(int level, int rarity, int awakenedLevel, int maxAwakenLevel, int rank, float multiplier, out string log)
    {
        float exponent = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " exponent");
        float scale = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " scale");
        float offset = GSProperties.ByIdAsFloat("power graph " + rarityNameForNumber(rarity) + " offset");

        var levelFraction = GSProperties.ByIdAsFloat("power distribution level fraction");
        var rankFraction = GSProperties.ByIdAsFloat("power distribution rank fraction");
        var awakenFraction = GSProperties.ByIdAsFloat("power distribution awaken fraction");

        // Owned total awakenLevel / max awakenLevel
        var awakenProgress = maxAwakenLevel > 0 ? (float)awakenedLevel / (float)maxAwakenLevel : 1;
        awakenProgress = UnityEngine.Mathf.Clamp01(awakenProgress);

        // Example with level, awaken and rank fractions 0.5, 0.2 and 0.3: level 31, awakened 2 of
        // 4 and rank 3 give 0.5 * 30/59 + 0.5 * 0.2 + 3/6 * 0.3, about 0.254 + 0.1 + 0.15 = 0.504.
        var fractionalProgress = ((float)(level - 1) / (59f)) * levelFraction
            + awakenProgress * awakenFraction
            + (float)rank / 6f * rankFraction;

        var basePower = UnityEngine.Mathf.Pow(fractionalProgress, exponent) * scale + offset;
        var calcPower = basePower * multiplier;

        log = "power = " + calcPower + " = multiplier " + multiplier + " * calculated " + basePower + "\n" +
            "calculated = ((level " + level + " - 1) / 59 * levelFraction " + levelFraction + " + awakenProgress " + awakenProgress + " * awakenFraction " + awakenFraction + 
            " + rank " + rank + " / 6 * rankFraction " + rankFraction + ") ^ exp " + exponent + " * scale " + scale + " + offset " + offset;
        return calcPower;
    }

    /// <summary>
    /// Computes raw power from the inputs, without effect adjustments, then applies the display
    /// blend.
    /// </summary>
    public static float DisplayPower(int level, int rarity, int awakenedLevel, int maxAwakenLevel, int rank, float multiplier, Pet pet)
    {
        string log;
        float powerBeforeAdjust = Power(level, rarity, awakenedLevel, maxAwakenLevel, rank, multiplier, out log);
        return DisplayPower(powerBeforeAdjust, awakenedLevel, maxAwakenLevel, pet);
    }

    /// <summary>
    /// Adds the pet's display power, then weights part of the total by awaken progress: the result
    /// is raw * (1 - w + w * progress), where w is the configured skill-upgrade weight. With w 0.2
    /// and half awakened, 1000 raw gives 1000 * 0.9 = 900; a fully awakened unit keeps the full raw
    /// value.
    /// </summary>
    public static float DisplayPower(float power, int awakenedLevel, int maxAwakenLevel, Pet pet)
    {
        float petPower = pet != null ? pet.displayPower : 0;

        var skillAwakenProgressImportance = GSProperties.ByIdAsFloat("display power skill upgrades");

        // A max awaken level of zero counts as fully awakened and avoids dividing by zero.
        var awakenProgress = maxAwakenLevel == 0 ? 1 : UnityEngine.Mathf.Clamp01((float)awakenedLevel / (float)maxAwakenLevel);

        var rawPower = power + petPower;
        var scaledPowerForAwakenProgress = awakenProgress * rawPower * skillAwakenProgressImportance;

        return rawPower * (1 - skillAwakenProgressImportance) + scaledPowerForAwakenProgress;
    }

    /// <summary>
    /// Starts at -1 so the first read always computes; the fields below record the inputs of the
    /// cached value.
    /// </summary>
    private float _power = -1f;
    private int _powerCacheForLevel;
    private int _powerCacheForAwakenedLevel;
    private int _powerCacheForRank;
    private float _powerCacheForMultiplier;
    private int _powerCacheEffectsHash;

    private float _defensePower = -1f;
    private float _defensePowerCachePower;
    private int _defensePowerCacheEffectsHash;
    [Newtonsoft.Json.JsonIgnore]
    public float defensePower
    {
        get
        {
            // Recomputed when power or the effect hash changes. The value is fractionDefense times
            // power, passed through the defensePower adjustments; maxHP and maxHPUnscaled key
            // their caches on it.
            if (_defensePower < 0f || power != _defensePowerCachePower || effectsHash != _defensePowerCacheEffectsHash)
            {
                var powerBeforeAdjust = fractionDefense * power;
                _defensePower = ApplyStatAdjustments(StatType.defensePower, powerBeforeAdjust);
                _defensePowerCacheEffectsHash = effectsHash;
                _defensePowerCachePower = power;
            }
            return _defensePower;
        }
    }

    /// <summary>
    /// Scales the defense fraction by pct, so 0.5 halves the share of power given to defense;
    /// repeated calls compound.
    /// </summary>
    public void AdjustDefense(float pct)
    {
        fractionDefense *= pct;
        // Resetting the cached defense will allow the next defensePower call to calculate based on the
        // updated defense amount.
        _defensePower = -1f;
    }

    private float _maxHP = -1f;
    private float _maxHPCachePower;
    private int _maxHPCacheEffectsHash;
    /// <summary>
    /// Recomputes max HP and rescales current health to keep its ratio: 50 of 100 HP with a new max
    /// of 200 becomes 100. For living units the new health is rounded and kept between 1 and the
    /// new max; dead units get 0. During a preview the preview max and preview health change
    /// instead of the real values.
    /// </summary>
    public void CacheMaxHP()
    {
        float multiplier = -1;

        if (_maxHP > Util.LOWEST_PRECISION_EPSILON && !isDead)
        {
            // While a preview is open the ratio uses the preview values, so rescaling follows the
            // previewed health.
            multiplier = InPreview() ? GetHealthPreview() / maxHealthPreview : hp / _maxHP;
        }

        var mh = maxHpForPower(defensePower);

        // The cache keys are updated even when the value is unchanged, so maxHP stops calling this
        // until defense power or effects change again.
        _maxHPCachePower = defensePower;
        _maxHPCacheEffectsHash = effectsHash;

        // Health is rewritten only when max HP actually changes, so repeated calls with the same
        // inputs leave hp as it is.
        if (!Util.Approximately(_maxHP, mh))
        {
            var newHP = !isDead ? UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(multiplier * mh), 1, mh) : 0;

            if (InPreview())
            {
                maxHealthPreview = mh;
                SetHeathPreview(newHP);
            }
            else
            {
                _maxHP = mh;
                hp = newHP;
            }

            // battleCharacter can still be unset here, for example while FromCharacter reads
            // maxHP, so it is checked before notifying.
            if (battleCharacter != null)
            {
                battleCharacter.SetValueUpdateRequired();
            }
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float maxHPBase
    {
        get
        {
            // Max HP before the maxHp adjustments, still including boss scaling and the maxHpBase
            // adjustments; not cached.
            float maxHP = maxHpBaseForPower(defensePower);
            return maxHP;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float maxHP
    {
        get
        {
            // Recomputes through CacheMaxHP when effects or defense power changed or nothing is
            // cached; during a preview the preview max is returned.
            if (effectsHash != _maxHPCacheEffectsHash || defensePower != _maxHPCachePower || _maxHP < 0f)
            {
                CacheMaxHP();
            }
            return InPreview() ? maxHealthPreview : _maxHP;
        }
    }

    private float _maxHPUnscaled = -1f;
    private float _maxHPUnscaledCachePower;
    private int _maxHPUnscaledCacheEffectsHash;
    [Newtonsoft.Json.JsonIgnore]
    public float maxHPUnscaled
    {
        get
        {
            // Same formula as max HP but without the boss multiplier, cached separately under the
            // same keys.
            var _cachedDefensePower = defensePower;
            if (effectsHash != _maxHPUnscaledCacheEffectsHash 
                || _cachedDefensePower != _maxHPUnscaledCachePower 
                || _maxHPUnscaled < 0f)
            {
                _maxHPUnscaled = maxHpForPower(defensePower, bossScaled: false);
                _maxHPUnscaledCachePower = _cachedDefensePower;
                _maxHPUnscaledCacheEffectsHash = effectsHash;
            }
            return _maxHPUnscaled;
        }
    }

    public float maxHPLevelOnly
    {
        get
        {
            // Max HP for the level-only part of power with the defense fraction applied;
            // recomputed on every read.
            return maxHpForPower(this.fractionDefense * powerFromLevel);
        }
    }

    /// <summary>
    /// Base max HP is defense power times the configured hp weight times (1 - defense), optionally
    /// times the boss multiplier, times healthMultiplier, then the maxHpBase adjustments, floored
    /// at 1 and rounded. Example: defense power 1000, weight 2, defense 0.25 and boss multiplier 3
    /// give 1000 * 2 * 0.75 * 3 = 4500 before health multiplier and adjustments.
    /// </summary>
    private float maxHpBaseForPower(float defPow, bool bossScaled = true)
    {
        var hpWeight = GSProperties.ByIdAsFloat("hp weight");
        // Uses the raw defense field, not the buffed Defense property.
        var maxHP = defPow * hpWeight * (1f - defense);
        if (bossScaled)
        {
            maxHP *= bossMultiplier;
        }
        maxHP *= healthMultiplier;
        maxHP = ApplyStatAdjustments(StatType.maxHpBase, maxHP);
        maxHP = UnityEngine.Mathf.Max(maxHP, 1f);
        maxHP = UnityEngine.Mathf.RoundToInt(maxHP);
        return maxHP;
    }
    /// <summary>
    /// Applies the maxHp adjustments on top of the base, so a stat effect can target either layer;
    /// the result is again at least 1 and rounded.
    /// </summary>
    private float maxHpForPower(float defPow, bool bossScaled = true)
    {
        var baseHealth = maxHpBaseForPower(defPow, bossScaled);
        float maxHP = ApplyStatAdjustments(StatType.maxHp, baseHealth);
        maxHP = UnityEngine.Mathf.Max(maxHP, 1f);
        return UnityEngine.Mathf.RoundToInt(maxHP);
    }

    [Newtonsoft.Json.JsonIgnore]
    public float bossMultiplier
    {
        get
        {
            // Regular units use 1; each boss type reads its own configured multiplier.
            var hpMultiplier = 1f;
            if (bossType == BattleInitChar.BossType.MiniBoss)
            {
                hpMultiplier = GSProperties.ByIdAsFloat("miniboss hp multiplier");
            }
            else if (bossType == BattleInitChar.BossType.Boss)
            {
                hpMultiplier = GSProperties.ByIdAsFloat("boss hp multiplier");
            }
            else if (bossType == BattleInitChar.BossType.IntroBoss)
            {
                hpMultiplier = GSProperties.ByIdAsFloat("intro boss hp multiplier");
            }
            return hpMultiplier;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float hpDescaled { get { return this.hp / bossMultiplier; } }

    [Newtonsoft.Json.JsonIgnore]
    public Skill attackSkill
    {
        get
        {
            // Picks the last skill with a damage effect sourced from the caster's attack power; if
            // none has one, falls back to the skillID1 skill when its cooldown is zero, otherwise
            // null.
            Skill atk = null;

            foreach (var skill in this.skills)
            {
                if (skill.staticEffects.Any(x => x != null && x.type == EffectType.Damage && x.statSourceTarget == EffectTargetType.Caster && x.statSource == StatType.attackPower))
                {
                    atk = skill;
                }
            }

            if (atk == null)
            {
                var skill = skills.FirstOrDefault(x => x.skillID == this.skillID1);
                if (skill != null && skill.cooldown == 0) atk = skill;
            }

            return atk;
        }
    }

    //Attack Power
    public float attackPower
    {
        get
        {
            return attackPowerFromPower(fractionAttack * power);
        }
    }
    public float attackPowerUnbuffed
    {
        get
        {
            return attackPowerFromPowerUnbuffed(fractionAttack * power);
        }
    }
    public float attackPowerFromLevel
    {
        get
        {
            return attackPowerFromPower(fractionAttack * powerFromLevel);
        }
    }

    /// <summary>
    /// Buffed form: the unbuffed value passed through the attackPower adjustments.
    /// </summary>
    private float attackPowerFromPower(float pow)
    {
        var ap = attackPowerFromPowerUnbuffed(pow);
        ap = ApplyStatAdjustments(StatType.attackPower, ap);
        return ap;
    }

    /// <summary>
    /// Divides out the expected gain from double attacks and crits, then subtracts a speed-based
    /// amount, so faster or crit-heavy units get less raw attack from the same power. Example:
    /// share 1000, double chance 0.1 with weight 1, crit 0.2 and crit damage 1.5 give 1000 / (1 +
    /// 0.1 + 0.1), about 833, before the speed term.
    /// </summary>
    private float attackPowerFromPowerUnbuffed(float pow)
    {
        var ap = pow;

        var doubleChanceWeight = GSProperties.ByIdAsFloat("double chance weight");

        float speedPowerDamageReductionFraction = GSProperties.ByIdAsFloat("speed power damage reduction fraction");
        float speedWeight = GSProperties.ByIdAsFloat("speed weight");
        // Uses the raw speed, crit, doubleChance and critDamage fields, not their buffed
        // properties.
        float speedPowerDamageReduction = speed / speedWeight * speedPowerDamageReductionFraction;

        ap = ap / (1f + doubleChance * doubleChanceWeight + crit * (critDamage - 1f)) - speedPowerDamageReduction;

        return ap;
    }

    public float damageMultiplier
    {
        get
        {
            // Flat damage effects add to the base multiplier before the buff and debuff
            // multipliers apply.
            return ApplyStatAdjustments(StatType.damage, baseDamageMultiplier);
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float attackDamageBasic
    {
        get
        {
            // Basic damage is buffed attack power times the configured damage weight.
            var ap = attackPower;
            var damageWeight = GSProperties.ByIdAsFloat("damage weight");
            return ap * damageWeight;
        }
    }

    /// <summary>
    /// Estimates a hit as the larger of basic attack damage and the summed preview damage of the
    /// attack skill's spawned effects, with the battle unit as both caster and target. Without an
    /// attack skill or a battle character only the basic value is returned.
    /// </summary>
    public float SimulateAttackDamage()
    {
        var att = attackSkill;

        var modifiedAD = attackDamageBasic;
        if (att == null)
        {
            return modifiedAD;
        }

        if (battleCharacter == null)
        {
            return modifiedAD;
        }

        var originalDefense = battleCharacter.character.defense;
        //Ignore defense so ap AD calculation "reverse engineer" works.
        battleCharacter.character.defense = 0f;
        float maxDamage = 0;
        // The original defense is restored on both the normal path and the exception path, so a
        // throwing spawn leaves defense as it was.
        try
        {
            var spawns = att.SpawnEffects(battleCharacter, battleCharacter);
            maxDamage = spawns.Sum(x => x.damagePreviewWithoutSequence);
        }
        catch (Exception e)
        {
            battleCharacter.character.defense = originalDefense;
            throw e;
        }
        battleCharacter.character.defense = originalDefense;

        if (modifiedAD > maxDamage)
        {
            maxDamage = modifiedAD;
        }

        return maxDamage;
    }

    [Newtonsoft.Json.JsonIgnore]
    public float willPower
    {
        get
        {
            var wp = willPowerUnbuffed;
            wp = ApplyStatAdjustments(StatType.willPower, wp);
            return wp;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float willPowerUnbuffed
    {
        get
        {
            // Will power is fractionWill times power, with no adjustments.
            return fractionWill * power;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float skillPower
    {
        get
        {
            var sp = skillPowerUnbuffed;
            sp = ApplyStatAdjustments(StatType.skillPower, sp);
            return sp;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public float skillPowerUnbuffed
    {
        get
        {
            // Takes the power not assigned to defense plus whatever effects add to attack and will
            // power, times the mean of the two skill weights. Example: power 1000, defense power
            // 400, +50 attack from buffs, no will change, weights 0.4 and 0.6 give (600 + 50) *
            // 0.5 = 325.
            var willPowerWeightForSkills = GSProperties.ByIdAsFloat("will power weight for skills");
            var attackPowerWeightForSkills = GSProperties.ByIdAsFloat("attack power weight for skills");
            var combinedWeightForSkills = (willPowerWeightForSkills + attackPowerWeightForSkills) / 2f;

            var dAttack = (attackPower - attackPowerUnbuffed);
            var dWill = (willPower - willPowerUnbuffed);
            var baseBonus = (power - defensePower) + dAttack + dWill;
            var sp = baseBonus * combinedWeightForSkills;

            return sp;
        }
    }


    /// <summary>
    /// Subtracts a small epsilon and rounds up, so values at or below the epsilon, including
    /// negatives, count as zero, while 0.5 does not when the epsilon is below 0.5, because it
    /// rounds up to 1.
    /// </summary>
    public static bool IsStatValueZero(float value)
    {
        return UnityEngine.Mathf.CeilToInt(value - (Util.LOW_PRECISION_EPSILON)) <= 0;
    }

    [Newtonsoft.Json.JsonIgnore]
    public bool isDead
    {
        get
        {
            return IsStatValueZero(this.hp);
        }
    }

    //Speed
    [Newtonsoft.Json.JsonIgnore]
    public float Speed
    {
        get
        {
            // Includes the chill reduction applied in ApplyStatAdjustments.
            return ApplyStatAdjustments(StatType.speed, speed);
        }
    }

    //Defense
    [Newtonsoft.Json.JsonIgnore]
    public float Defense
    {
        get
        {
            return ApplyStatAdjustments(StatType.defense, defense);
        }
    }

    //Crit
    [Newtonsoft.Json.JsonIgnore]
    public float Crit
    {
        get
        {

            // Adds a crit bonus from buffed speed: speed over speed weight, times the crit bonus
            // fraction, times crit weight. The bonus is added after the crit adjustments, so crit
            // buffs do not scale it.
            var speedWeight = GSProperties.ByIdAsFloat("speed weight");
            var speedPower = Speed / speedWeight;
            var speedPowerCritScale = GSProperties.ByIdAsFloat("speed power crit bonus fraction");
            
            float speedCritBonus = speedPower * speedPowerCritScale;

            // Scale speed power crit bonus with crit weight
            var critWeight = GSProperties.ByIdAsFloat("crit weight");
            speedCritBonus = speedCritBonus * critWeight;

            return ApplyStatAdjustments(StatType.crit, crit) + speedCritBonus;
        }
    }

    //CritDamage
    [Newtonsoft.Json.JsonIgnore]
    public float CritDamage
    {
        get
        {
            return ApplyStatAdjustments(StatType.critDamage, critDamage);
        }
    }

    /// <summary>
    /// A positive value overrides the key-derived awakened level; zero or below leaves the keys in
    /// charge.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    private int fakeAwakenedLevel;
    /// <summary>
    /// Caches the level derived from unit keys; -1 forces a lookup.
    /// </summary>
    private int _awakenedLevel = -1;
    private int _awakenedLevelForKeyCount;
    [Newtonsoft.Json.JsonIgnore]
    public int awakenedLevel
    {
        get
        {
            if (fakeAwakenedLevel > 0) return fakeAwakenedLevel;
            if (unitKeys == null) return 0;

            // Recomputed only when the number of distinct keys changes or nothing is cached yet.
            if (unitKeys.Count != _awakenedLevelForKeyCount || _awakenedLevel < 0)
            {
                _awakenedLevel = DB.AwakenDB.GetAwakendLevel(unitKeys);
                _awakenedLevelForKeyCount = unitKeys.Count;
            }
            return _awakenedLevel;
        }
    }

    public void SetFakeAwakenedLevel(int level)
    {
        fakeAwakenedLevel = level;
    }

    [Newtonsoft.Json.JsonIgnore]
    public int maxLevel
    {
        get
        {
            // Ten levels per rank: rank 3 allows level 30.
            return rank * 10;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int experienceThisLevel
    {
        get
        {
            // Experience earned beyond the total needed to reach the current level.
            return experience - GSLevelExperience.total(level, rarity);
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int experienceToNextLevel
    {
        get
        {
            // The amount the current level needs minus what has already been earned in it.
            return GSLevelExperience.toNext(level, rarity) - experienceThisLevel;
        }
    }

    /// <summary>
    /// Both pet callbacks only mark the pet cache stale; activePet searches again on its next read.
    /// </summary>
    private void PetsUpdated(List<Pet> pets, string source)
    {
        _petCached = false;
    }

    private void PetActivated(Pet pet, string source)
    {
        _petCached = false;
    }

    /// <summary>
    /// Kept so the finalizer can remove exactly the delegates FromCharacter subscribed.
    /// </summary>
    private Action<List<Pet>, string> _petsUpdated;
    private Action<Pet, string> _petActivated;

    /// <summary>
    /// Instances not built by FromCharacter have null handlers here, and removing null from an
    /// event changes nothing.
    /// </summary>
    ~Character()
    {
        PetManager.OnAnyUpdate -= _petsUpdated;
        PetManager.OnPetActivated -= _petActivated;
    }

    private bool _petCached = false;
    private Pet _pet = null;
    [Newtonsoft.Json.JsonIgnore]
    public Pet activePet
    {
        get
        {
            // Returns null without a current user. Otherwise the first active pet equipped on this
            // unit is cached and its own cache cleared; when none is found nothing is cached, so
            // the search repeats on every read.
            if (BlitzHelper.currentUser == null)
            {
                return null;
            }
            if (!_petCached)
            {
                var matches = GetAllEquippedPets();
                _pet = matches.FirstOrDefault(match => match.active);
                if (_pet != null)
                {
                    _petCached = true;
                    _pet.ClearCache();
                }
            }
            return _pet;
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public Pet fakePet;

    /// <summary>
    /// The fake pet is marked active so activePet, whose search then sees only this pet, picks it;
    /// setting _pet also makes it visible at once if the pet cache is already valid. Passing null
    /// makes GetAllEquippedPets gather real pets again.
    /// </summary>
    public void SetFakePet(Pet p)
    {
        this.fakePet = p;
        if (this.fakePet != null)
        {
            this.fakePet.active = true;
        }
        _pet = this.fakePet;
    }

    public Pet[] GetAllEquippedPets()
    {
        // Gathers the user's pets, the PvP opponent's pets, each potential opponent's pets and the
        // player profile's pets, keeps those equipped on this unitID, and keeps only the first pet
        // per petID so a pet reached through two sources appears once.
        if (this.fakePet == null)
        {
            var pets = BlitzHelper.currentUser.pets.Values.ToList();

            if (BattleInitData.pvpOpponentData != null && BattleInitData.pvpOpponentData.pets != null)
            {
                pets.AddRange(BattleInitData.pvpOpponentData.pets);
            }
            if (BattleInitData.potentialOpponentsData != null)
            {
                foreach (var oppdata in BattleInitData.potentialOpponentsData)
                {
                    if (oppdata.pets != null)
                    {
                        pets.AddRange(oppdata.pets);
                    }

                }
            }
            pets.AddRange(ServerObjects.PlayerProfile.GetPets());
            var filtered = pets.Where(match => match.unitID == unitID)
                // Need to remove double equip mistakes - Quick fix for 2.1
                .GroupBy(pet => pet.petID).Select(group => group.First());
            var p = filtered
                .ToArray();

            return p;
        }
        else
        {
            // A fake pet replaces every real source.
            return new Pet[] { this.fakePet };
        }
    }

    /// <summary>
    /// Affinities form a cycle in list order: an attacker is strong against the affinity at the
    /// next index and weak against the one before, with index 4 wrapping to index 0. Attacker 1
    /// against 2 gets the strong multiplier, 2 against 1 the weak one, 4 against 0 strong; any
    /// other pair, including equal affinities, gives 1. A null target or an unknown affinity logs
    /// an error and gives 1.
    /// </summary>
    public float GetAffinityDamageModifier(Character target)
    {
        if (target == null)
        {
            Debug.LogError("GetDamageModifier: target passed in was null.");
            return 1f;
        }

        if (!affinities.Contains(currentAffinity))
        {
            Debug.LogError(id + "'s affinity " + currentAffinity + " isn't a real affinity.");
            return 1f;
        }

        if (!affinities.Contains(target.currentAffinity))
        {
            Debug.LogError(target.id + "'s affinity " + target.currentAffinity + " isn't a real affinity.");
            return 1f;
        }

        var attackerAffinityIndex = affinities.IndexOf(currentAffinity);
        var defenderAffinityIndex = affinities.IndexOf(target.currentAffinity);

        if (defenderAffinityIndex - attackerAffinityIndex == 1 ||
            attackerAffinityIndex == 4 && defenderAffinityIndex == 0)
        {
            return GSProperties.ByIdAsFloat("strong affinity multiplier");
        }
        else if (attackerAffinityIndex - defenderAffinityIndex == 1 ||
            defenderAffinityIndex == 4 && attackerAffinityIndex == 0)
        {
            return GSProperties.ByIdAsFloat("weak affinity multiplier");
        }
        else
        {
            return 1f;
        }
    }

    /// <summary>
    /// Sums the amounts of enabled raceBonus buffs whose property names this race; the three
    /// methods below follow the same pattern for race defense and for affinity bonus and defense.
    /// </summary>
    public float RaceBonusAgainstRace(string race)
    {
        return GetEffectsOfType(EffectType.Buff)
            .Where(x => x.statAffected == StatType.raceBonus && x.property == race && x.isEnabled)
            .Sum(x => x.setAmount);
    }

    public float RaceDefenseAgainstRace(string race)
    {
        return GetEffectsOfType(EffectType.Buff)
            .Where(x => x.statAffected == StatType.raceDefense && x.property == race && x.isEnabled)
            .Sum(x => x.setAmount);
    }

    public float AffinityBonusAgainstAffinity(string affinity)
    {
        return GetEffectsOfType(EffectType.Buff)
            .Where(x => x.statAffected == StatType.affinityBonus && x.property == affinity && x.isEnabled)
            .Sum(x => x.setAmount);
    }

    public float AffinityDefenseAgainstAffinity(string affinity)
    {
        return GetEffectsOfType(EffectType.Buff)
            .Where(x => x.statAffected == StatType.affinityDefense && x.property == affinity && x.isEnabled)
            .Sum(x => x.setAmount);
    }

    /// <summary>
    /// Maps a stat type to the matching buffed or unbuffed property, with defenseRating reading the
    /// same value as defense. Types that break out of the switch need extra context, such as a race
    /// or affinity, and log an error and return 0.
    /// </summary>
    public float GetStatValue(StatType statType)
    {
        switch (statType)
		{
		case StatType.none:
			return 0f;
		case StatType.maxHp:
			return maxHP;
		case StatType.speed:
			return Speed;
		case StatType.damage:
			return damageMultiplier;
		case StatType.defense:
			return Defense;
		case StatType.crit:
			return Crit;
		case StatType.critDamage:
			return CritDamage;
		case StatType.level:
			return level;
		case StatType.attackPower:
			return attackPower;
		case StatType.defensePower:
			return defensePower;
		case StatType.willPower:
			return willPower;
		case StatType.power:
			return power;
		case StatType.hp:
			return hp;
		case StatType.shield:
			return shield;
		case StatType.result:
			break;
		case StatType.skillPower:
			return skillPower;
		case StatType.raceBonus:
			break;
		case StatType.raceDefense:
			break;
		case StatType.affinityBonus:
			break;
		case StatType.affinityDefense:
			break;
		case StatType.defenseUnbuffed:
			return defense;
		case StatType.attackPowerUnbuffed:
			return attackPowerUnbuffed;
		case StatType.willPowerUnbuffed:
			return willPowerUnbuffed;
		case StatType.skillPowerUnbuffed:
			return skillPowerUnbuffed;
		case StatType.defenseRating:
			return Defense;
		case StatType.maxHpBase:
			return maxHPBase;
		case StatType.flatValue:
			break;
		}
		Debug.LogError (Str.Build ("Character.GetStatValue: Trying to get context specific stat type \"", statType.ToString (), "\""));
		return 0f;
    }

    /// <summary>
    /// Computes (base + flat boosts) * buff multiplier * debuff multiplier. Flat boosts come from
    /// matching pet stats and from buffs and debuffs that store an amount; the others add or
    /// subtract their source fraction to the multipliers. Example: base 100, a pet +10, buffs of
    /// 0.2 and 0.3 and a 0.25 debuff give 110 * 1.5 * 0.75 = 123.75.
    /// </summary>
    private float ApplyStatAdjustments(StatType statType, float baseAmount)
    {
        float statBoost = 0;
        float statBuffMultiplier = 1;
        float statDebuffMultiplier = 1;

        if (activePet != null)
        {
            for (int i = 0; i < activePet.stats.Count; i++)
            {
                if (activePet.stats[i].statTypeForPetStatType == statType)
                {
                    statBoost += activePet.stats[i].amount;
                }
            }
        }

        var buffs = GetEffectsOfType(EffectType.Buff);
        // StatCopy effects are counted as buffs here.
        buffs.AddRange(GetEffectsOfType(EffectType.StatCopy));
        for (int i = 0; i < buffs.Count; i++)
        {
            // Effects already cleaned up are skipped even while still in the list.
            if (buffs[i].isCleanedUp) continue;

            if (buffs[i].statAffected == statType)
            {
                if (buffs[i].storesAmount)
                {
                    statBoost += buffs[i].setAmount;
                }
                else
                {
                    statBuffMultiplier += buffs[i].statSourceFraction;
                }
            }
        }

        string buffMinStr = Str.Build(statType.ToString(), " buff min");
        float buffMin = GSStaticData<GSProperties>.IDExists(buffMinStr) ? GSProperties.ByIdAsFloat(buffMinStr) : float.PositiveInfinity;
        // The buff multiplier never drops below 1 and is capped by the stat's " buff min" property
        // when one exists; without it there is no cap.
        statBuffMultiplier = UnityEngine.Mathf.Clamp(statBuffMultiplier, 1, buffMin);

        var debuffs = GetEffectsOfType(EffectType.Debuff);
        for (int i = 0; i < debuffs.Count; i++)
        {
            if (debuffs[i].isCleanedUp) continue;

            if (debuffs[i].statAffected == statType)
            {
                if (debuffs[i].storesAmount)
                {
                    statBoost -= debuffs[i].setAmount;
                }
                else
                {
                    statDebuffMultiplier -= debuffs[i].statSourceFraction;
                }
            }
        }

        // Chill lowers only speed, on top of any speed debuffs.
        if (statType == StatType.speed && HasEffect(EffectType.Chill))
        {
            statDebuffMultiplier -= GSProperties.ByIdAsFloat("chill speed reduction");
        }

        string debuffMinStr = Str.Build(statType.ToString(), " debuff min");
        float debuffMin = GSStaticData<GSProperties>.IDExists(debuffMinStr) ? GSProperties.ByIdAsFloat(debuffMinStr) : float.NegativeInfinity;
        // The debuff multiplier never exceeds 1 and is floored by the stat's " debuff min"
        // property when one exists; without it nothing stops it at zero.
        statDebuffMultiplier = UnityEngine.Mathf.Clamp(statDebuffMultiplier, debuffMin, 1);

        float multiplier = statBuffMultiplier * statDebuffMultiplier;

        // Flat boosts are multiplied too, so a +10 pet stat grows with buffs and shrinks with
        // debuffs.
        return (baseAmount + statBoost) * multiplier;
    }

    public bool RollForEvasion()
    {
        // Only rolls when at least one Evasion effect is present; EvasionEffect decides from all
        // of them together.
        var evasions = GetEffectsOfType(EffectType.Evasion);
        if (evasions.Count > 0 && EvasionEffect.AttackEvaded(evasions))
        {
            return true;
        }
        return false;
    }

    public bool InPreview()
    {
        return effectsPreview != null;
    }

    /// <summary>
    /// Copies the real effect list and snapshots health, shield and max HP, then rehashes so cached
    /// stats recompute against the copy. Calling it again during a preview discards earlier preview
    /// changes, since it always copies from the real list.
    /// </summary>
    public void StartNewPreview()
    {
        this.reviveBlockedPreview = false;
        this.effectsPreview = new List<Effect>(effects);
        this.effectsHash = this.GetEffectsHash();
        this.maxHealthPreview = this._maxHP;
        this.healthPreview = this.hp;
        this.shieldPreview = this.shield;
        this.battleCharacter.SetValueUpdateRequired();
    }

    public bool IsDeadPreview()
    {
        return IsStatValueZero(this.healthPreview);
    }

    public bool IsRevivedBlockedPreview()
    {
        return this.reviveBlockedPreview;
    }

    public float GetHealthPreview()
    {
        return this.healthPreview;
    }

    public void SetHeathPreview(float amount)
    {
        this.healthPreview = amount;
    }

    public float GetShieldPreview()
    {
        return shieldPreview;
    }

    public float GetPreviewShieldAmount()
    {
        // Returns the same value as GetShieldPreview.
        return this.shieldPreview;
    }

    public void AddPreviewShield(float amount)
    {
        // A unit dead in the preview gains no shield.
        if (this.IsDeadPreview())
            return;

        this.shieldPreview += amount;
        this.battleCharacter.SetValueUpdateRequired();
    }

    public void RemovePreviewShield(float amount)
    {
        if (this.IsDeadPreview())
            return;

        // The preview shield never goes below zero.
        this.shieldPreview = UnityEngine.Mathf.Max(shieldPreview - amount, 0);
        this.battleCharacter.SetValueUpdateRequired();
    }

    /// <summary>
    /// Damage is rounded and taken from the preview shield first; only the rest reduces preview
    /// health, clamped between 0 and max HP. Example: shield 30 and damage 50 leave shield 0 and
    /// take 20 health; damage 20 leaves shield 10 and health untouched.
    /// </summary>
    public void ApplyDamagePreview(float damage)
    {
        if (this.IsDeadPreview())
            return;

        damage = UnityEngine.Mathf.Round(damage);
        float oldshield = shieldPreview;
        this.shieldPreview = UnityEngine.Mathf.Max(shieldPreview - damage, 0);
        damage -= oldshield;

        if (damage <= 0)
            return;

        this.healthPreview = UnityEngine.Mathf.Clamp(this.healthPreview - damage, 0, this.maxHP);
        this.battleCharacter.SetValueUpdateRequired();
    }

    /// <summary>
    /// A dead unit is healed only when revive is set and it has no ReviveBlock effect; a blocked
    /// revive sets the flag read by IsRevivedBlockedPreview, and any heal that goes through clears
    /// it. Heal is rounded and health clamped to max HP, which during a preview is the preview max.
    /// </summary>
    public void ApplyHealPreview(float heal, bool revive = false)
    {
        if (this.IsDeadPreview())
        {
            if (!revive)
            {
                return;
            }
            if (this.HasEffect(EffectType.ReviveBlock))
            {
                this.reviveBlockedPreview = true;
                return;
            }
        }

        this.reviveBlockedPreview = false;

        heal = UnityEngine.Mathf.Round(heal);
        this.healthPreview = UnityEngine.Mathf.Clamp(this.healthPreview + heal, 0, this.maxHP);
        this.battleCharacter.SetValueUpdateRequired();
    }

    /// <summary>
    /// Ignored outside a preview. At the stack limit, the stacks closest to expiring are dropped
    /// first to make room: with a limit of 3 and 3 present, one is removed.
    /// </summary>
    public void AddPreviewEffect(Effect previewEffect)
    {
        if (this.effectsPreview == null)
        {
            return;
        }
        previewEffect.isPreview = true;

        var maxStacks = previewEffect.effectType.maxStacks;
        var currAmt = this.effectsPreview.Count(x => x.type == previewEffect.type);

        if (currAmt >= maxStacks)
        {
            var numToRemove = currAmt - maxStacks + 1;
            // During a preview GetEffectsOfType reads the preview list, so only entries in it are
            // candidates.
            var effectsToSort = this.GetEffectsOfType(previewEffect.type);

            effectsToSort.Sort((a, b) => a.durationRemaining.CompareTo(b.durationRemaining));

            for (int i = 0; i < Math.Min(effectsToSort.Count, numToRemove); i++)
            {
                this.effectsPreview.Remove(effectsToSort[i]);
            }
        }

        this.effectsPreview.Add(previewEffect);
        this.effectsHash = this.GetEffectsHash();
        this.battleCharacter.SetValueUpdateRequired();
    }

    public void RemovePreviewEffect(Effect previewEffect)
    {
        if (this.effectsPreview == null)
        {
            return;
        }
        this.effectsPreview.Remove(previewEffect);
        this.effectsHash = this.GetEffectsHash();
        this.battleCharacter.SetValueUpdateRequired();
    }

    public void EndPreview()
    {
        this.effectsPreview = null;
        this.effectsHash = this.GetEffectsHash();
        this.battleCharacter.SetValueUpdateRequired();
    }

    /// <summary>
    /// Counts stacks by type ID; at or over maxStacks, enough of the soonest-expiring stacks are
    /// removed through RemoveEffect to fit the new one. Example: limit 2 with 3 present removes 2,
    /// leaving 1 plus the new effect.
    /// </summary>
    public void StackEffect(Effect newEffect, int maxStacks)
    {
        this.battleCharacter.SetValueUpdateRequired();
        var currAmt = effects.Count(x => x.typeID == newEffect.typeID);

        if (currAmt >= maxStacks)
        {
            var numToRemove = currAmt - maxStacks + 1;
            this.RemoveEffect(newEffect.typeID, numToRemove);
        }

        this.effects.Add(newEffect);
        this.effectsHash = this.GetEffectsHash();
    }

    public void StackEffect(Effect newEffect)
    {
        // Uses the effect type's own stack limit.
        var maxStacks = newEffect.effectType.maxStacks;
        this.StackEffect(newEffect, maxStacks);
    }

    /// <summary>
    /// Clears effects without calling CleanUp on them, unlike RemoveAllEffects.
    /// </summary>
    public void DumpAllEffects()
    {
        this.battleCharacter.SetValueUpdateRequired();
        effects.Clear();
        this.effectsHash = this.GetEffectsHash();
    }

    public void RemoveAllEffects()
    {
        this.battleCharacter.SetValueUpdateRequired();
        for (int i = effects.Count - 1; i >= 0; --i)
        {
            // CleanUp runs on every effect before the list is cleared.
            effects[i].CleanUp();
        }
        effects.Clear();
        this.effectsHash = this.GetEffectsHash();
    }

    /// <summary>
    /// Deathless and ReviveBlock effects survive death; all others are removed and cleaned up.
    /// Walking backward keeps the remaining indices valid while removing.
    /// </summary>
    public void RemoveAllEffectsOnDeath()
    {
        this.battleCharacter.SetValueUpdateRequired();
        for (int i = effects.Count - 1; i >= 0; --i)
        {
            if (effects[i].type == EffectType.Deathless)
                continue;
            if (effects[i].type == EffectType.ReviveBlock)
                continue;

            var effect = effects[i];

            effects.Remove(effect);
            this.effectsHash = this.GetEffectsHash();
            effect.CleanUp();
        }
    }

    public void RemoveEffectsWhere(Func<Effect, bool> predicate)
    {
        this.battleCharacter.SetValueUpdateRequired();
        // Matches are copied to a list first so the effect list can change during the loop.
        var selecteds = this.effects.Where(predicate).ToList();
        foreach (var e in selecteds)
        {
            this.effects.Remove(e);
            this.effectsHash = this.GetEffectsHash();
            e.CleanUp();
        }
    }

    /// <summary>
    /// Removes up to count effects of the type, soonest-expiring first; asking for more than exist
    /// removes them all.
    /// </summary>
    public void RemoveEffect(EffectType effectType, int count)
    {
        this.battleCharacter.SetValueUpdateRequired();
        // GetEffectsOfType returns a new list, so removing from effects while looping over it is
        // allowed.
        var effectsToRemove = this.GetEffectsOfType(effectType);

        // Remove the ones closes to finishing first.
        effectsToRemove.Sort((a, b) => a.durationRemaining.CompareTo(b.durationRemaining));

        for (int i = 0; i < Math.Min(effectsToRemove.Count, count); i++)
        {
            var effect = effectsToRemove[i];
            this.effects.Remove(effect);
            this.effectsHash = this.GetEffectsHash();
            effect.CleanUp();
        }
    }

    /// <summary>
    /// Same as the overload above, but matches by type ID string.
    /// </summary>
    public void RemoveEffect(string effectTypeID, int count)
    {
        this.battleCharacter.SetValueUpdateRequired();
        var effectsToRemove = this.GetEffectsOfType(effectTypeID);

        // Remove the ones closes to finishing first.
        effectsToRemove.Sort((a, b) => a.durationRemaining.CompareTo(b.durationRemaining));

        for (int i = 0; i < Math.Min(effectsToRemove.Count, count); i++)
        {
            var effect = effectsToRemove[i];
            this.effects.Remove(effect);
            this.effectsHash = this.GetEffectsHash();
            effect.CleanUp();
        }
    }

    /// <summary>
    /// Removes and cleans up every effect of the type.
    /// </summary>
    public void RemoveEffect(EffectType effectType)
    {
        this.battleCharacter.SetValueUpdateRequired();
        var effectsToRemove = this.GetEffectsOfType(effectType);
        foreach (var effect in effectsToRemove)
        {
            this.effects.Remove(effect);
            this.effectsHash = this.GetEffectsHash();
            effect.CleanUp();
        }
    }

    public void RemoveEffect(Effect effect)
    {
        // Null is ignored; an effect not in the list is still cleaned up.
        if (effect == null) return;
        this.battleCharacter.SetValueUpdateRequired();
        this.effects.Remove(effect);
        this.effectsHash = this.GetEffectsHash();
        effect.CleanUp();
    }

    public bool IsRenderedInactive()
    {
        return this.HasEffectWhere(x => x.rendersInactive);
    }

    public void RemoveEndingEffects()
    {
        this.battleCharacter.SetValueUpdateRequired();
        // Each effect reporting ShouldBeRemoved is removed, then cleaned up; walking backward
        // means RemoveAt never skips an element.
        for (int i = effects.Count - 1; i >= 0; --i)
        {
            var effect = effects[i];
            if (effect.ShouldBeRemoved())
            {
                this.effects.RemoveAt(i);
                this.effectsHash = this.GetEffectsHash();
                effect.CleanUp();
            }
        }
    }

    public bool HasEffect(EffectType effectType)
    {
        // While a preview is open, every effect query here reads the preview list.
        if (effectsPreview != null)
        {
            return effectsPreview.Any(x => x.type == effectType);
        }
        else
        {
            return effects.Any(x => x.type == effectType);
        }
    }

    public bool HasEffect(Effect effect)
    {
        if (effectsPreview != null)
        {
            return effectsPreview.Contains(effect);
        }
        else
        {
            return effects.Contains(effect);
        }
    }

    public bool HasEffectWhere(Predicate<Effect> predicate)
    {
        if (effectsPreview != null)
        {
            return effectsPreview.Any(x => predicate(x));
        }
        else
        {
            return effects.Any(x => predicate(x));
        }
    }

    public List<Effect> GetEffectsOfType(EffectType effectType)
    {
        if (effectsPreview != null)
        {
            return effectsPreview.Where(x => x.type == effectType).ToList();
        }
        else if (effects != null)
        {
            return effects.Where(x => x.type == effectType).ToList();
        }
        else
        {
            return new List<Effect>();
        }
    }

    public List<Effect> GetEffectsOfType(string effectTypeID)
    {
        if (effectsPreview != null)
        {
            return effectsPreview.Where(x => Str.Equals(x.typeID, effectTypeID)).ToList();
        }
        else if (effects != null)
        {
            return effects.Where(x => Str.Equals(x.typeID, effectTypeID)).ToList();
        }
        else
        {
            return new List<Effect>();
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so changing it changes the character's effects;
    /// excludePreview gives the real list during a preview.
    /// </summary>
    public List<Effect> GetAllEffects(bool excludePreview = false)
    {
        if (effectsPreview != null && !excludePreview)
        {
            return effectsPreview;
        }
        else
        {
            return effects;
        }
    }

    /// <summary>
    /// Folds the effects' hash codes in order, starting from 27 with factor 13, so adding, removing
    /// or reordering effects usually changes the value the stat caches compare; an empty list
    /// hashes to 27. During a preview it hashes the preview list.
    /// </summary>
    private int GetEffectsHash()
    {
        int res = 27;
        foreach (var cur in GetAllEffects(false))
        {
            res = 13 * res + cur.GetHashCode();
        }
        return res;
    }

    /// <summary>
    /// Adds q to the quantity of key kID, creating the dictionary or the entry when missing.
    /// </summary>
    public void AddUnitKey(int kID, int q = 1)
    {
        if (unitKeys == null)
        {
            unitKeys = new Dictionary<int, int>();
        }
        if (unitKeys.ContainsKey(kID))
        {
            unitKeys[kID] += q;
        }
        else
        {
            unitKeys.Add(kID, q);
        }
    }

    /// <summary>
    /// True only for a key that is present with a quantity above zero.
    /// </summary>
    public bool HasKey(int i)
    {
        if (unitKeys == null) return false;
        if (!unitKeys.ContainsKey(i)) return false;
        if (unitKeys[i] <= 0) return false;
        return true;
    }

    [Newtonsoft.Json.JsonIgnore]
    public float shield
    {
        get
        {
            // Totals Shield effect amounts, counting negative amounts as zero, and reads the
            // preview list during a preview.
            float shieldAmount = 0;

            foreach (var effect in GetEffectsOfType(EffectType.Shield))
            {
                shieldAmount += Math.Max(effect.setAmount, 0);
            }

            return shieldAmount;
        }
    }

    /// <summary>
    /// Drops the skill, friendship skill, level and pet caches after the base class clears its own;
    /// the power, defense and HP caches are left to revalidate against their keys.
    /// </summary>
    public override void ClearCache()
    {
        base.ClearCache();
        _skills = null;
        _friendshipSkill = null;
        _level = -1;
        _petCached = false;
    }

    public void ClearCachedPet()
    {
        // Forces the next activePet read to search again.
        _petCached = false;
    }
}
