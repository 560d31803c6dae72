/*
 * Builds the list of characters a skill may target in the current battle wave. The public
 * overloads scan the skill's static effects to decide whether living or dead characters qualify. A
 * private overload then gathers candidates by target type, narrows enemies to taunters for
 * single-target skills, and removes entries that fail the dead, reuse and revive rules.
 * SkillTarget wraps each character with a validity flag and a point score, which the Prefer
 * helpers adjust.
 */
using System;
using System.Collections.Generic;


public class SkillTargetManager
{
    #region Functions
    public static List<SkillTargetManager.SkillTarget> GetAllPossibleTargets(BattleCharacter battleCharacter, Skill skill)
    {
        // A null skill yields an empty list.
        if (skill == null)
        {
            return new List<SkillTargetManager.SkillTarget>();
        }

        return GetAllPossibleTargets(battleCharacter, skill, skill.staticEffectsWithSequences);
    }

    public static List<SkillTargetManager.SkillTarget> GetAllPossibleTargets(BattleCharacter battleCharacter, Skill sourceSkill, List<GSEffect> staticEffects)
    {
        bool canTargetDeadHeroes = false;
        bool canTargetLiveHeroes = false;
        bool isReuseLastSkill = false;
        bool hasRevive = false;
        bool hasDirectEffect = false;
        // A Revive effect allows dead targets, and any other effect with a direct effect allows
        // living ones, so a mixed skill keeps both.
        for (int i = 0; i < staticEffects.Count; i++)
        {
            if (staticEffects[i].type == EffectType.Revive)
            {
                hasRevive = true;
                canTargetDeadHeroes = true;
            }
            else if (!staticEffects[i].hasNoDirectEffect)
            {
                hasDirectEffect = true;
                canTargetLiveHeroes = true;
            }
            // ReuseLastSkill is checked independently of the two flags above.
            if (staticEffects[i].type == EffectType.ReuseLastSkill)
            {
                isReuseLastSkill = true;
            }
        }
        // Only single-target skills are affected by taunt, and revivable-only filtering applies
        // when the skill revives but has no direct effect.
        return SkillTargetManager.GetAllPossibleTargets(battleCharacter, sourceSkill.targetType, sourceSkill.numTargets == 1, canTargetLiveHeroes, canTargetDeadHeroes, isReuseLastSkill, hasRevive && !hasDirectEffect);
    }

    private static List<SkillTargetManager.SkillTarget> GetAllPossibleTargets(BattleCharacter battleCharacter, SkillTargetType skillTargetType, bool affectedByTaunt, bool canTargetLiveHeroes, bool canTargetDeadHeroes, bool isReuseLastSkill, bool onlyTargetRevivableHeroes)
    {
        BattleManager battleManager = BattleManager.Instance();
        CharManager characterManager = battleManager.characterManager;
        List<SkillTargetManager.SkillTarget> list = null;
        // Target types not listed here fall back to every character in the wave, the same as Any.
        switch (skillTargetType)
        {
            case SkillTargetType.Allies:
                list = SkillTargetManager.SkillTarget.ToSkillTargetList(characterManager.getAllies(battleCharacter, battleManager.currentWave));
                break;
            case SkillTargetType.Caster:
                list = SkillTargetManager.SkillTarget.ToSkillTargetList(new Dictionary<int, BattleCharacter>
                {
                    {
                        0,
                        battleCharacter
                    }
                });
                break;
            case SkillTargetType.Enemies:
                {
                    Dictionary<int, BattleCharacter> enemies = characterManager.getEnemies(battleCharacter, battleManager.currentWave);
                    // A single-target skill must pick a taunting enemy if any exists.
                    if (affectedByTaunt)
                    {
                        enemies = SkillTargetManager.CheckForTaunt(enemies);
                    }
                    list = SkillTargetManager.SkillTarget.ToSkillTargetList(enemies);
                    break;
                }
            case SkillTargetType.Any:
                list = SkillTargetManager.SkillTarget.ToSkillTargetList(characterManager.getChars(battleManager.currentWave));
                break;
            case SkillTargetType.AlliesExclusive:
                {
                    // Exclusive types drop the caster from the gathered list; Remove takes out
                    // only its first occurrence.
                    List<BattleCharacter> allies = battleCharacter.GetAllies();
                    if (allies.Contains(battleCharacter))
                    {
                        allies.Remove(battleCharacter);
                    }
                    list = SkillTargetManager.SkillTarget.ToSkillTargetList(allies);
                    break;
                }
            case SkillTargetType.AnyExclusive:
                {
                    List<BattleCharacter> allCurrentCharacters = BattleManager.GetAllCurrentCharacters();
                    if (allCurrentCharacters.Contains(battleCharacter))
                    {
                        allCurrentCharacters.Remove(battleCharacter);
                    }
                    list = SkillTargetManager.SkillTarget.ToSkillTargetList(allCurrentCharacters);
                    break;
                }
            default:
                list = SkillTargetManager.SkillTarget.ToSkillTargetList(characterManager.getChars(battleManager.currentWave));
                break;
        }

        // Without a dead-target effect, dead characters are removed; with dead targets but no live
        // ones, living characters are removed; when both are allowed nothing is removed. A skill
        // with no effects keeps only the living.
        if (!canTargetDeadHeroes)
        {
            list.RemoveAll((SkillTargetManager.SkillTarget x) => x.GetCharacter().character.isDead);
        }
        else if (!canTargetLiveHeroes)
        {
            list.RemoveAll((SkillTargetManager.SkillTarget x) => !x.GetCharacter().character.isDead);
        }
        if (isReuseLastSkill)
        {
            // Reuse skills exclude the caster and anyone who cannot reuse their last skill.
            list.RemoveAll((SkillTargetManager.SkillTarget x) => x.GetCharacter() == battleCharacter || !x.GetCharacter().CanReuseLastSkill());
        }
        if (onlyTargetRevivableHeroes)
        {
            // Revive-only skills keep just dead non-bosses that have no ReviveBlock effect.
            list.RemoveAll((SkillTargetManager.SkillTarget x) => x.GetCharacter().character.isBoss || !x.GetCharacter().character.isDead || x.GetCharacter().character.HasEffect(EffectType.ReviveBlock));
        }
        return list;
    }

    /// <summary>
    /// Returns only the taunting characters, keyed by unit ID, or the original dictionary unchanged
    /// when none taunt.
    /// </summary>
    private static Dictionary<int, BattleCharacter> CheckForTaunt(Dictionary<int, BattleCharacter> possibleTargets)
    {
        Dictionary<int, BattleCharacter> dictionary = new Dictionary<int, BattleCharacter>();
        foreach (BattleCharacter current in possibleTargets.Values)
        {
            if (current.character.HasEffect(EffectType.Taunt))
            {
                dictionary.Add(current.character.unitID, current);
            }
        }
        if (dictionary.Count > 0)
        {
            return dictionary;
        }
        return possibleTargets;
    }

    /// <summary>
    /// Inverts the usual flag: living targets become invalid and dead ones valid.
    /// </summary>
    private static void TargetDeadCharacters(List<SkillTargetManager.SkillTarget> targets)
    {
        foreach (SkillTargetManager.SkillTarget current in targets)
        {
            current.m_InvalidTarget = !current.GetCharacter().character.isDead;
        }
    }

    /// <summary>
    /// Adds points in proportion to how far health is below val1 percent: with val1 50, health 30
    /// of 100 and modifier 2, the target gains (50 − 30) × 2 = 40. Health above val1 subtracts
    /// points, and targets already at zero or fewer points are skipped.
    /// </summary>
    private static void PreferLowHealth(List<SkillTargetManager.SkillTarget> targets, float modifier, int val1)
    {
        foreach (SkillTargetManager.SkillTarget current in targets)
        {
            if (current.m_Points > 0)
            {
                BattleCharacter character = current.GetCharacter();
                // The health percent is truncated to an integer, so 99.9% counts as 99.
                int healthPercent = (int)(character.character.hp * 100f / character.character.maxHP);
                int addedPoints = (int)(((float)val1 - (float)healthPercent) * modifier);
                UnityEngine.Debug.Log("add pts: " + addedPoints);
                current.m_Points += addedPoints;
            }
        }
    }

    /// <summary>
    /// Multiplies the points of every target whose class matches classID; the result is truncated,
    /// so 100 × 1.25 gives 125 and 3 × 0.5 gives 1.
    /// </summary>
    private static void PreferClass(List<SkillTargetManager.SkillTarget> targets, float modifier, int classID, int pct)
    {
        foreach (SkillTargetManager.SkillTarget current in targets)
        {
            BattleCharacter character = current.GetCharacter();
            if (character.character.classID == classID)
            {
                current.m_Points = (int)((float)current.m_Points * modifier);
            }
        }
    }

    private static void PreferAboveOrBellowHealthPercent(List<SkillTargetManager.SkillTarget> targets, float modifier, int moreVal, int percent)
    {
        // A moreVal of 1 favours targets at or below percent, and any other value favours those at
        // or above it. Matching targets have their points multiplied by modifier and truncated.
        bool preferAbove = moreVal != 1;
        foreach (SkillTargetManager.SkillTarget current in targets)
        {
            BattleCharacter character = current.GetCharacter();
            int healthPercent = (int)(character.character.hp * 100f / character.character.maxHP);
            if (preferAbove && healthPercent >= percent)
            {
                current.m_Points = (int)((float)current.m_Points * modifier);
            }
            else if (!preferAbove && healthPercent <= percent)
            {
                current.m_Points = (int)((float)current.m_Points * modifier);
            }
        }
    }
    #endregion

    #region SkillTarget class
    /// <summary>
    /// Pairs a character with a validity flag and a score that starts at 100.
    /// </summary>
    public class SkillTarget
    {
        #region Functions
        public SkillTarget(BattleCharacter character)
        {
            this.m_Character = character;
            // Dead characters start invalid.
            this.m_InvalidTarget = this.m_Character.character.isDead;
        }

        /// <summary>
        /// The order follows the dictionary's enumeration of its values.
        /// </summary>
        public static List<SkillTargetManager.SkillTarget> ToSkillTargetList(Dictionary<int, BattleCharacter> characters)
        {
            List<SkillTargetManager.SkillTarget> result = new List<SkillTargetManager.SkillTarget>();
            foreach (BattleCharacter current in characters.Values)
            {
                result.Add(new SkillTargetManager.SkillTarget(current));
            }
            return result;
        }

        public static List<SkillTargetManager.SkillTarget> ToSkillTargetList(List<BattleCharacter> characters)
        {
            List<SkillTargetManager.SkillTarget> result = new List<SkillTargetManager.SkillTarget>();
            foreach (BattleCharacter current in characters)
            {
                result.Add(new SkillTargetManager.SkillTarget(current));
            }
            return result;
        }

        public static List<BattleCharacter> ToCharacterList(List<SkillTargetManager.SkillTarget> targets)
        {
            List<BattleCharacter> list = new List<BattleCharacter>();
            foreach (SkillTargetManager.SkillTarget current in targets)
            {
                list.Add(current.GetCharacter());
            }
            return list;
        }
        #endregion

        #region Getters / Setters
        public BattleCharacter GetCharacter()
        {
            return this.m_Character;
        }
        #endregion

        #region Instance variables
        public bool m_InvalidTarget;

        private BattleCharacter m_Character;
        public int m_Points = 100;
        #endregion
    }
    #endregion
}
