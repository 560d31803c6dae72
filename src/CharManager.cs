/*
 * Holds the battle's rosters and answers team and roster queries for the battle flow. Heroes are
 * keyed by unitID. Enemies are keyed by wave or group index, then by the character's slot index
 * within that group. Creating characters is handed to the CharSetup in cs, so cs must be assigned
 * before any setup call. Most queries index enemies[group] directly, so they expect that group to
 * have been set up.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharManager
{
    /// <summary>
    /// Performs the actual creation and placement; CleanUp sets it to null.
    /// </summary>
    public CharSetup cs;
    public Dictionary<int, BattleCharacter> heroes;
    public Dictionary<int, Dictionary<int, BattleCharacter>> enemies;

    /// <summary>
    /// Only enemies whose death handler reports dying or dead have their objects destroyed. After
    /// that, every group is dropped from the map whatever its state, while the heroes dictionary is
    /// left untouched.
    /// </summary>
    public void CleanUp()
    {
        foreach (Dictionary<int, BattleCharacter> d in enemies.Values)
        {
            foreach (BattleCharacter c in d.Values)
            {
                if (c != null)
                {
                    if (c.deathHandler.IsDying())
                    {
                        Object.Destroy(c.gameObject);
                    }
                    else if (c.deathHandler.IsDead())
                    {
                        Object.Destroy(c.gameObject);
                    }
                }
            }
        }
        enemies.Clear();

        cs = null;
    }

    /// <summary>
    /// A character counts as a valid target only if BattleManager's possibleTargets list exists and
    /// contains it. Heroes and the current wave's enemies are all updated, including dead ones.
    /// </summary>
    public void UpdateValidTargets()
    {
        foreach (BattleCharacter battleCharacter in getChars(BattleManager.Instance().currentWave))
        {
            battleCharacter.isValidTarget = BattleManager.Instance().possibleTargets != null && BattleManager.Instance().possibleTargets.Contains(battleCharacter);
        }
    }

    /// <summary>
    /// Looks only at waves before currentWave. Fully dead enemies are stripped of effects and
    /// destroyed. A wave is removed from the map only when none of its non-null entries is still
    /// dying, alive, or missing a DeathEffects2.
    /// </summary>
    public void CleanUpPreviousWaves(int currentWave)
    {
        for (int i = 0; i < currentWave; ++i)
        {
            if (!enemies.ContainsKey(i) || enemies[i].Count <= 0)
            {
                continue;
            }

            bool canRemoveWave = true;
            foreach (int key in enemies[i].Keys)
            {
                if (enemies[i][key] != null)
                {
                    DeathEffects2 deathController = enemies[i][key].GetComponentInChildren<DeathEffects2>(true);
                    if (deathController != null && deathController.IsDead() && !deathController.IsDying())
                    {
                        enemies[i][key].character.RemoveAllEffects();
                        Object.Destroy(enemies[i][key].gameObject);

                    }
                    else
                    {
                        canRemoveWave = false;
                    }
                }
            }
            if (canRemoveWave)
            {
                enemies[i].Clear();
                enemies.Remove(i);
            }
        }
    }

    /// <summary>
    /// Adds every hero whose entersOnWave equals wave + 1, so calling with wave 0 brings in the
    /// heroes for wave 1. Returns whether any hero was added.
    /// </summary>
    public bool addDelayedHeroes(int wave, RailManager m, int teamIndex)
    {
        bool charactersAdded = false;
        foreach (Character character in BattleInitData.heroes)
        {
            if (character.entersOnWave == wave + 1)
            {
                setupHero(character, m, teamIndex, true);
                charactersAdded = true;
            }
        }

        return charactersAdded;
    }

    /// <summary>
    /// Replaces the hero dictionary with an empty one sized to heroData, then lets cs fill it.
    /// </summary>
    public void setupHeroes(List<Character> heroData, RailManager m, System.Action<string> onError)
    {
        heroes = new Dictionary<int, BattleCharacter>(heroData.Count);
        cs.setupHeroes(heroData, heroes, m, onError);
    }

    /// <summary>
    /// Dictionary.Add throws if the unitID is already in heroes.
    /// </summary>
    public BattleCharacter setupHero(Character c, RailManager m, int teamIndex, bool delayedEntry = false)
    {
        BattleCharacter heroChar = cs.setupHero(c, m, teamIndex, delayedEntry);
        heroes.Add(c.unitID, heroChar);
        return heroChar;
    }

    public void removeHero(Character c)
    {
        if(heroes.ContainsKey(c.unitID))
        {
            heroes.Remove(c.unitID);
        }
    }

    /// <summary>
    /// Creates the outer map on first use. Setting up a group again replaces that group's
    /// dictionary outright.
    /// </summary>
    public void setupEnemies(RailManager m, int group, System.Action<string> onError)
    {
        if (enemies == null)
        {
            enemies = new Dictionary<int, Dictionary<int, BattleCharacter>>();
        }
        enemies[group] = new Dictionary<int, BattleCharacter>();
        cs.setupEnemies(m, group, enemies[group], onError);
    }

    public void removeEnemies(int groupNum)
    {
        if (!enemies.ContainsKey(groupNum))
        {
            return;
        }
    }

    public float moveHeroesToNextGroup(RailManager map, int groupNum)
    {
        float waitDelay = 10f;
        waitDelay = map.StartPlayerMovement();
        return waitDelay;
    }

    /// <summary>
    /// Ignores both arguments and always returns 0.2.
    /// </summary>
    public float rotateHeroes(RailManager map, int groupNum)
    {
        float waitDelay = 0.2f;
        return waitDelay;
    }

    /// <summary>
    /// Living heroes come first, then the living enemies of the group. Throws if that group is not
    /// in the map.
    /// </summary>
    public List<BattleCharacter> getAvailableChars(int groupNum)
    {
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>();
        foreach (BattleCharacter c in heroes.Values)
        {
            if (c.character.isDead)
            {
                continue;
            }
            battleCharacters.Add(c);
        }
        foreach (BattleCharacter c in enemies[groupNum].Values)
        {
            if (c.character.isDead)
            {
                continue;
            }
            battleCharacters.Add(c);
        }
        return battleCharacters;
    }

    /// <summary>
    /// Includes dead characters. A missing hero or enemy table is logged and skipped, so the result
    /// can hold only heroes, only enemies, or nothing.
    /// </summary>
    public List<BattleCharacter> getChars(int groupNum)
    {
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>();

        if(heroes == null)
        {
            Debug.LogError("CharManager.getChars: Trying to get characters before heroes are initialized.");
        }
        else
        {
            foreach (BattleCharacter c in heroes.Values)
            {
                battleCharacters.Add(c);
            }
        }

        if(enemies == null)
        {
            Debug.LogError("CharManager.getChars: Trying to get characters before enemies are initialized.");
        }
        else if(!enemies.ContainsKey(groupNum) || enemies[groupNum] == null)
        {
            Debug.LogError("CharManager.getChars: Trying to get characters before enemies in wave" + groupNum + " are initialized.");
        }
        else
        {
            foreach (BattleCharacter c in enemies[groupNum].Values)
            {
                battleCharacters.Add(c);
            }
        }

        return battleCharacters;
    }


    /// <summary>
    /// Acts only on a hero's turn. An affinity modifier below 1 tints an enemy grey, above 1 green,
    /// and exactly 1 white, so 0.75 gives grey and 1.5 gives green.
    /// </summary>
    public void SetTargettingColors(BattleCharacter currChar, int groupID)
    {
        if (currChar.isHeroTeam)
        {
            foreach (BattleCharacter c in enemies[groupID].Values)
            {
                float affinityMod = currChar.character.GetAffinityDamageModifier(c.character);
                if (affinityMod < 1f)
                {
                    c.targettingColor = Color.grey;
                }
                else if (affinityMod > 1f)
                {
                    c.targettingColor = Color.green;
                }
                else
                {
                    c.targettingColor = Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Dead heroes are never passed to the predicate.
    /// </summary>
    public bool HeroExists(System.Predicate<BattleCharacter> comparison)
    {
        foreach(BattleCharacter other in heroes.Values)
        {
            if( !other.character.isDead &&
                comparison( other))
            {
                return true;
            }
        }
        return false;
    }

    public bool EnemyExists(int group, System.Predicate<BattleCharacter> comparison)
    {
        foreach(BattleCharacter other in enemies[group].Values)
        {
            if( !other.character.isDead &&
                comparison( other))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Team is read from the character's isHeroTeam flag. getAllies and getEnemies decide it by
    /// dictionary membership instead.
    /// </summary>
    public bool HasAllyWhere(BattleCharacter battleCharacter, int group, System.Predicate<BattleCharacter> comparison)
    {
        if(battleCharacter.isHeroTeam)
        {
            return HeroExists(comparison);
        }
        else
        {
            return EnemyExists(group, comparison);
        }
    }

    public bool HasEnemyWhere(BattleCharacter battleCharacter, int group, System.Predicate<BattleCharacter> comparison)
    {
        if(battleCharacter.isHeroTeam)
        {
            return EnemyExists(group, comparison);
        }
        else
        {
            return HeroExists(comparison);
        }
    }

    /// <summary>
    /// A character not found among the heroes gets the enemy group, even if it is not in that group
    /// either.
    /// </summary>
    public Dictionary<int, BattleCharacter> getAllies(BattleCharacter c, int group)
    {
        if (heroes.ContainsValue(c))
        {
            return heroes;
        }
        else
        {
            return enemies[group];
        }
    }

    /// <summary>
    /// The check is against the enemy group, so any character outside it, including one not in any
    /// roster, gets the enemy group back.
    /// </summary>
    public Dictionary<int, BattleCharacter> getEnemies(BattleCharacter c, int group)
    {
        if (enemies[group].ContainsValue(c))
        {
            return heroes;
        }
        else
        {
            return enemies[group];
        }
    }

    /// <summary>
    /// Checks the configured battle data, not the live map. With 3 configured groups, IDs 0 to 2
    /// exist and 3 does not.
    /// </summary>
    public bool doesEnemyGroupExist(int groupID)
    {
        if (BattleInitData.enemies.Count <= groupID)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// An empty group counts as dead.
    /// </summary>
    public bool isEnemyGroupDead(int groupID)
    {
        foreach (BattleCharacter c in enemies[groupID].Values)
        {
            if (!c.character.isDead)
            {
                return false;
            }
        }
        return true;
    }

    public bool areAllHeroesDead()
    {
        foreach (BattleCharacter c in heroes.Values)
        {
            if (!c.character.isDead)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Counts only groups still in the map, so waves already removed by CleanUpPreviousWaves add
    /// nothing.
    /// </summary>
    public int getDeadEnemyCount()
    {
        int count = 0;
        foreach (int groupID in enemies.Keys)
        {
            foreach (BattleCharacter c in enemies[groupID].Values)
            {
                if (c.character.isDead)
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// IDs are gathered first, because removing entries while enumerating the Keys would throw
    /// InvalidOperationException.
    /// </summary>
    public void removeDeadHeroes()
    {
        List<int> removeIDs = new List<int>();
        foreach (int id in heroes.Keys)
        {
            if (heroes[id].character.isDead)
            {
                removeIDs.Add(id);
            }
        }
        foreach (int id in removeIDs)
        {
            heroes.Remove(id);
        }
    }

    /// <summary>
    /// Depends on membership in heroes, so a hero removed by removeHero or removeDeadHeroes reads
    /// as not on the hero team.
    /// </summary>
    public bool isCharOnHeroTeam(BattleCharacter c)
    {
        return heroes.ContainsValue(c);
    }

    public bool areCharsOnSameTeam(BattleCharacter c1, BattleCharacter c2)
    {
        bool char1Side = isCharOnHeroTeam(c1);
        bool char2Side = isCharOnHeroTeam(c2);
        return char1Side == char2Side;
    }
}
