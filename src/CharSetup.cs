/*
 * Creates battle characters from the prefabs named in BattleInitData and hands their transforms to
 * the RailManager with a team slot index. Heroes go through createBattleCharacter, which
 * instantiates the prefab, attaches a BattleCharacter, and gives it a fresh duplicate of the
 * character data. Enemies are built inline and keep the original data object. In both flows every
 * character is created before any init call, and only then are transforms registered with the
 * rail. The ordering helper sorts a team by capsule collider radius unless the battle is scripted.
 * LogStats writes a readable stat dump and a reflection-based dump of every configured character.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharSetup
{
    /// <summary>
    /// Uniform scale factor applied to mini-boss enemies before their dimensions are recalculated.
    /// </summary>
    private static readonly float MINIBOSS_SCALE = 1.2f;
    private int idCounter = -10;

    /// <summary>
    /// Returns null, after reporting through onError and the log, when the data is null or its
    /// bundle prefab cannot be loaded. Drop shadows are enabled only at quality level 0.
    /// </summary>
    private BattleCharacter createBattleCharacter(Character hero, System.Action<string> onError = null)
    {
        if(hero == null)
        {
            if(onError != null)
                onError.Invoke("hero missing, index");
            Debug.LogError("hero missing");
            return null;
        }
        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(hero.resourceName);
        if( prefab == null)
        {
            if(onError != null)
                onError.Invoke("hero character prefab missing for "+hero.id);
            Debug.LogError("hero character prefab missing for " + hero.resourceName);
            if(prefab == null)
            {
                return null;
            }
        }

        GameObject playerChar = Object.Instantiate(prefab);
        BattleCharacter battleCharacter = playerChar.AddComponent<BattleCharacter>();

        battleCharacter.battleChar.SetDropShadowActive(QualitySettings.GetQualityLevel() == 0);
        battleCharacter.character = hero.CreateCleanDuplicate();
        battleCharacter.cpuController = new CPUController(battleCharacter);
        return battleCharacter;
    }

    /// <summary>
    /// Used for single late or added heroes: the rail entry uses the delayed-entry path when
    /// delayedEntry is set, and init runs after the rail has the transform.
    /// </summary>
    public BattleCharacter setupHero(Character hero, RailManager m, int teamIndex, bool delayedEntry = false)
    {
        BattleCharacter battleCharacter = createBattleCharacter(hero);
        battleCharacter.teamIndex = teamIndex;
        int spot = 0;
        if (delayedEntry)
        {
            m.AddDelayedEntryPlayerCharacter(battleCharacter.transform, teamIndex);
        }
        else
        {
            m.AddPlayerCharacter(battleCharacter.transform, teamIndex);
        }

        battleCharacter.init(true);

        return battleCharacter;
    }

    /// <summary>
    /// Reads BattleInitData.heroes rather than heroData, and only creates heroes with entersOnWave
    /// 0. A duplicate unitID is logged and the later hero replaces the earlier one in the
    /// dictionary, though both stay in the list passed to AddCharactersInOrder.
    /// </summary>
    public Dictionary<int, BattleCharacter> setupHeroes(List<Character> heroData, Dictionary<int, BattleCharacter> heroes, RailManager m, System.Action<string> onError)
    {
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>(BattleInitData.heroes.Count);
        for(int i = 0; i < BattleInitData.heroes.Count; ++i)
        {
            if (BattleInitData.heroes[i] == null)
            {
                Debug.LogError("CharSetup.setupHeroes: Trying to enter battle with a null element in heroes.");
                continue;
            }

            if (BattleInitData.heroes[i].entersOnWave == 0)
            {
                BattleCharacter battleCharacter = createBattleCharacter(BattleInitData.heroes[i], onError);
                if (battleCharacter != null)
                {
                    battleCharacters.Add(battleCharacter);
                    if (heroes.ContainsKey(battleCharacter.character.unitID))
                    {
                        Debug.LogError("CharSetup.setupHeroes: Trying to setup duplicate heroes with unit id " + battleCharacter.character.unitID + ".");
                        heroes[battleCharacter.character.unitID] = battleCharacter;
                    }
                    else
                    {
                        heroes.Add(battleCharacter.character.unitID, battleCharacter);
                    }
                }
            }
        }
        // Init runs only after every hero exists, and before any hero is placed on the rail.
        foreach (BattleCharacter c in heroes.Values)
        {
            if (c.character.entersOnWave == 0)
            {
                c.init(true);
            }
        }
        AddCharactersInOrder(battleCharacters, m);
        return heroes;
    }

    /// <summary>
    /// Each enemy is keyed by its index in the group's array. A null entry or a missing prefab is
    /// reported and skipped, which leaves a gap in the keys. The objects are deactivated once
    /// built.
    /// </summary>
    public void setupEnemies(RailManager m, int group, Dictionary<int,BattleCharacter> enemies, System.Action<string> onError)
    {
        bool playMonsterMovingSound = true;
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>(BattleInitData.enemies[group].Length);
        // setup enemies

        for (int i = 0; i < BattleInitData.enemies[group].Length; ++i)
        {
            Character enemyInfo = BattleInitData.enemies[group][i];
            if (enemyInfo == null)
            {
                if (onError != null)
                    onError.Invoke("enemy missing, group " + group + ", index " + i);
                continue;
            }
            GameObject enemyPrefab = DMBundleUtil.LoadAsset<GameObject>(enemyInfo.resourceName);
            if (enemyPrefab == null)
            {
                if (onError != null)
                    onError.Invoke("enemy character prefab \"" + enemyInfo.resourceName + "\" missing for character with id \"" + enemyInfo.id+"\".");
                continue;
            }

            GameObject enemyChar = Object.Instantiate(enemyPrefab);
            BattleCharacter enemy = enemyChar.AddComponent<BattleCharacter>();
            battleCharacters.Add(enemy);

            enemy.cpuController = new CPUController(enemy);
            enemy.battleChar.flip();

            enemy.battleChar.SetDropShadowActive(QualitySettings.GetQualityLevel() == 0);
            enemies.Add(i, enemy);
            // Enemies keep the BattleInitData object itself, unlike heroes, which receive a
            // duplicate.
            enemy.character = enemyInfo;
            if (enemyInfo.bossType == BattleInitChar.BossType.MiniBoss)
            {
                Core.FXUtil.Scale(enemyChar, MINIBOSS_SCALE);
                enemy.battleChar.CalculateFixedDimensions();
            }
			// Any boss type other than NotBoss turns the flag off. That switches placement below
			// from size-sorted order to array order, with boss registration.
			if(enemyInfo.bossType != BattleInitChar.BossType.NotBoss)
			{
				playMonsterMovingSound = false;
			}

            enemyChar.SetActive(false);
        }

        // init the enemies
        foreach (BattleCharacter e in enemies.Values)
        {
            e.init(false);
        }

        if (playMonsterMovingSound)
        {
            AddCharactersInOrder(battleCharacters, m, group);
        }
        else
        {
            // Slot index is the position in the created list. The boss check here uses
            // character.isBoss, not bossType.
            for (int i = 0; i < battleCharacters.Count; ++i)
            {
                battleCharacters[i].teamIndex = i;
                if (battleCharacters[i].character.isBoss)
                {
                    m.AddOpponentBoss(group, battleCharacters[i].transform, i);
                }
                else
                {
                    m.AddOpponentCharacter(group, battleCharacters[i].transform, i, false);
                }
            }
        }
    }

    /// <summary>
    /// Heroes are numbered from 1. Each enemy is labeled with its group number and then its
    /// position in that group, both counted from 1.
    /// </summary>
    public void LogStats()
    {
        string statLog = "STATS PRINTOUT";
        string fullLog = "FULL PRINTOUT";
        statLog += "\n\nHeroes";
        fullLog += "\n\nHeroes";
        int partyNum = 1;
        foreach (Character character in BattleInitData.heroes)
        {
            statLog += "\nHero " + partyNum;
            statLog += GetStatLog(character);

            fullLog += "\nHero " + partyNum;
            fullLog += GetFullLog(character);
            partyNum++;
        }

        statLog += "\n\nEnemies";
        fullLog += "\n\nEnemies";
        partyNum = 1;
        foreach (Character[] enemies in BattleInitData.enemies)
        {
            int enemyNum = 1;
            foreach (Character character in enemies)
            {
                statLog += "\nEnemy " + partyNum + " " + enemyNum;
                statLog += GetStatLog(character);

                fullLog += "\nEnemy " + partyNum + " " + enemyNum;
                fullLog += GetFullLog(character);
                enemyNum++;
            }
            partyNum++;
        }

        Debug.Log(statLog);
        Debug.Log(fullLog);
    }

    private string GetStatLog(Character character)
    {
        string statLog = string.Format("\n   Name: {0}" +
            "\n   Attack Power: {1}" +
            "\n   Crit: {2}" +
            "\n   Crit Damage: {3}" +
            "\n   Damage: {4}" +
            "\n   Defense: {5}" +
            "\n   Defense Power: {6}" +
            "\n   Level: {7}" +
            "\n   Max HP: {8}" +
            "\n   Skill Power: {9}" +
            "\n   Speed: {10}",
        character.id,
        character.attackPower,
        character.Crit,
        character.CritDamage,
        character.attackDamageBasic,
        character.Defense,
        character.defensePower,
        character.level,
        character.maxHP,
        character.willPower,
        character.Speed
		);
        return statLog;
    }

    /// <summary>
    /// Lists every public field declared on GSCharacter, by name and by the value read from the
    /// given character.
    /// </summary>
    private string GetFullLog(Character character)
    {
        string fullLog = string.Empty;

        System.Reflection.FieldInfo[] fields = typeof(GSCharacter).GetFields();
        foreach (System.Reflection.FieldInfo field in fields)
        {
            fullLog += string.Format("\n   {0}: {1}", field.Name, field.GetValue(character));
        }

        return fullLog;
    }

    /// <summary>
    /// Without a script, the list is sorted by ascending collider radius, so the smallest character
    /// gets slot 0. A character's team slot is its position after sorting. groupNumber is only used
    /// for enemies, so the hero callers leave it at -1.
    /// </summary>
    private void AddCharactersInOrder(List<BattleCharacter> battleCharacters, RailManager m, int groupNumber = -1)
    {
        if (!BattleScripter.s_ScriptedBattle)
        {
            battleCharacters.Sort(CompareSizeRating);
        }
        for(int i = 0; i < battleCharacters.Count; ++i)
        {
            battleCharacters[i].teamIndex = i;
            if (battleCharacters[i].isHeroTeam)
            {
                if(battleCharacters[i].character.entersOnWave > 0)
                {
                    m.AddDelayedEntryPlayerCharacter(battleCharacters[i].transform, i);
                }
                else
                {
                    m.AddPlayerCharacter(battleCharacters[i].transform, i);
                }
            }
            else
            {
                m.AddOpponentCharacter(groupNumber, battleCharacters[i].transform, i, false);
            }
        }
    }

    /// <summary>
    /// Compares by the radius of the first CapsuleCollider found among the children, inactive ones
    /// included.
    /// </summary>
    private int CompareSizeRating(BattleCharacter character, BattleCharacter otherCharacter)
    {
        return CalculateSizeRating(character).CompareTo(CalculateSizeRating(otherCharacter));
    }
    private float CalculateSizeRating(BattleCharacter character)
    {
        CapsuleCollider characterCollider = character.GetComponentInChildren<CapsuleCollider>(true);
        return characterCollider.radius;
    }

    /// <summary>
    /// Builds a child path; group 2 and spot 3 look for "g2/" followed by the prefix and 3.
    /// </summary>
    private Transform getStartingTransform(int group, int spot, GameObject startingPos, string spotPrefix)
    {
        return startingPos.transform.Find("g" + group + "/" + spotPrefix + spot);
    }

    /// <summary>
    /// Loads the class prefab from the Resources folder under "classes/", using the resource name
    /// of the class ID, and returns the instantiated root.
    /// </summary>
    private UnityEngine.GameObject instantiateFromResources(int classID)
    {
        GameObject prefab = Resources.Load<GameObject>("classes/" + GSCharacter.ByClassID(classID).resourceName);
        GameObject classPartsObject = Object.Instantiate(prefab);
        BattleChar part = classPartsObject.GetComponentInChildren<BattleChar>();
        return classPartsObject;
    }
}
