/*
 * One row per enemy slot in a battle, naming the character to spawn and how to modify it.
 * ByBattleID groups all rows by battleID into a lazily built lookup, CreateCharacter turns one row
 * into a Character with its overrides, multipliers and awakening keys applied, and
 * GetBattleEnemies combines the two to return a battle's characters grouped by their group value.
 * OnClearStaticCache drops the lookup so it is rebuilt from current data.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;
using System.Linq;
using DB;
using Core;

[Serializable]
public class GSBattleEnemy : GSStaticData<GSBattleEnemy>
{
    public int battleID;
    public string enemyID;
	public float power;
	public int level;
	public int group;
	public int rank;
	public int awakenLvl;
	public int isBoss;
	public string skill1Override;
	public string skill2Override;
	public string skill3Override;
	public string skill4Override;
	public int useSkillsInSequence;
	public float aiOverride;
	public float statMultiplier = 1.0f;
	public float healthMultiplier = 1.0f;
	
	private static Dictionary<int, List<GSBattleEnemy>> _byBattleID = null;
	public static List<GSBattleEnemy> ByBattleID(int battleID)
	{
		// Built on the first call from all loaded rows; a battle with no rows returns null, not an
		// empty list.
		if (_byBattleID == null)
			_byBattleID = data.Values.GroupBy(x => x.battleID).ToDictionary(x => x.Key, x => x.ToList());
		return _byBattleID.ContainsKey(battleID) ? _byBattleID[battleID] : null;
	}

	protected override void OnClearStaticCache()
	{
		_byBattleID = null;
	}

	public static Character CreateCharacter(string id, int entryWave = 0)
	{
		Character character = null;
		if (data != null && data.ContainsKey(id))
		{
			var bEnemy = data[id];
			GSCharacter staticCharacter = GSStaticData<GSCharacter>.ByID(bEnemy.enemyID);

			if (staticCharacter == null || bEnemy == null)
			{
				return null;
			}

			// A clone is made only when skill1Override is set, otherwise overrides for skills 2 to
			// 4 are ignored. Copying public fields by reflection leaves the shared definition
			// unchanged, and any empty override then clears that skill slot to null.
			if (!string.IsNullOrEmpty(bEnemy.skill1Override))
			{
				GSCharacter vClone = new GSCharacter();
				foreach (var field in typeof(GSCharacter).GetFields())
				{
					field.SetValue(vClone, field.GetValue(staticCharacter));
				}

				staticCharacter = vClone;
				staticCharacter.skillsOverridden = true;
				staticCharacter.skillID1 = string.IsNullOrEmpty(bEnemy.skill1Override) ? null : bEnemy.skill1Override;
				staticCharacter.skillID2 = string.IsNullOrEmpty(bEnemy.skill2Override) ? null : bEnemy.skill2Override;
				staticCharacter.skillID3 = string.IsNullOrEmpty(bEnemy.skill3Override) ? null : bEnemy.skill3Override;
				staticCharacter.skillID4 = string.IsNullOrEmpty(bEnemy.skill4Override) ? null : bEnemy.skill4Override;
			}

			// Experience comes from the enemy's level and the character's rarity.
			int exp = GSLevelExperience.total(bEnemy.level, staticCharacter.rarity);

			character = Character.FromCharacter(staticCharacter, exp, bEnemy.rank, Character.TEMP_UNIT_ID, null, -1, (BattleInitChar.BossType)bEnemy.isBoss);
			character.multiplier = bEnemy.statMultiplier;
			character.healthMultiplier = bEnemy.healthMultiplier;
			character.powerOverride = bEnemy.power;
			character.useSkillsInSequence = bEnemy.useSkillsInSequence == 1;
			character.aiOverride = bEnemy.aiOverride;
			character.battleEnemyID = bEnemy.id;
			character.entersOnWave = entryWave;
			// Adds awakening keys at indexes 1 through awakenLvl-1; e.g. awakenLvl 3 adds keys 1
			// and 2, while 0 or 1 adds none.
			for (int s = 1; s <= bEnemy.awakenLvl - 1; s++)
			{
				character.AddUnitKey(AwakenDB.s_AwakenKeys[s], 1);
			}
		}
		else
		{
			// An unknown id logs an error and returns null.
			Debug.LogError(Str.Build("GSBattleEnemy.CreateCharacter: Cannot find a battle enemy with the id ", id, "."));
		}

		return character;
	}

	public static Dictionary<int, List<Character>> GetBattleEnemies(int battleID)
	{
		Dictionary<int, List<Character>> battleEnemies = new Dictionary<int, List<Character>>();

		List<GSBattleEnemy> bList = ByBattleID(battleID);
		if (bList == null)
		{
			Debug.LogError("Enemies not found for battleID " + battleID);
			return null;
		}
		// Rows keep their list order within each group; a row whose character can't be built adds
		// a null entry.
		foreach (GSBattleEnemy enemy in bList)
		{
			Character cEn = CreateCharacter(enemy.id);
			if (!battleEnemies.ContainsKey(enemy.group))
				battleEnemies[enemy.group] = new List<Character>();
			
			battleEnemies[enemy.group].Add(cEn);
		}

		return battleEnemies;
	}
}
