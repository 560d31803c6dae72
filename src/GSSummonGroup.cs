/*
 * Queries summon group rows, each linking a group id to one character with a chance weight and a
 * hero piece range. Summon keys map an item ID to a group id. Every lookup here scans all rows
 * linearly rather than using an index.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSSummonGroup : GSStaticData<GSSummonGroup>
{
	public string summonGroupID;
	public string characterID;
	public float chanceWeight;
	public int heroPiecesMin;
	public int heroPiecesMax;
	public int owningCondition;

	/// <summary>
	/// Returns the first row whose group id matches. Otherwise it logs an error and returns null.
	/// </summary>
	public static GSSummonGroup BySummonGroupID(string summonGroupID)
	{
		if (data == null)
		{
			return null;
		}
		
		foreach (GSSummonGroup cur in data.Values)
		{
			if (cur.summonGroupID == summonGroupID)
			{
				return cur;
			}
		}

		Debug.LogError(tableName + ": could not find summonGroupID \"" + summonGroupID + "\"");
		return null;
	}

	/// <summary>
	/// Returns null when the item is not a summon key. Rows naming an unknown character are logged
	/// and skipped, so the list can be shorter than the number of matching rows.
	/// </summary>
	public static List<GSCharacter> CharactersForItemID(int itemID)
	{
		GSSummonKey summonKey = GSSummonKey.ByItemID(itemID);
		if (summonKey == null)
		{
			Debug.LogError("itemID " + itemID + " is not a SummonKey");
			return null;
		}
		string summonGroupID = summonKey.summonGroupID;

		List<GSCharacter> characterList = new List<GSCharacter>();
		foreach (GSSummonGroup cur in data.Values)
		{
			if (cur.summonGroupID == summonGroupID)
			{
				GSCharacter character = GSCharacter.ByID(cur.characterID);
				if (character != null)
				{
					characterList.Add(character);
				}
				else
				{
					Debug.LogError("GSSummonGroup lists an invalid characterID: " + cur.characterID);
				}
			}
		}

		return characterList;
	}

	public static List<GSSummonGroup> GetSummonGroupsForItemID(int itemID)
	{
		List<GSSummonGroup> result = new List<GSSummonGroup>();

		GSSummonKey summonKey = GSSummonKey.ByItemID(itemID);
		if (summonKey == null)
		{
			Debug.LogError("itemID " + itemID + " is not a SummonKey");
			return null;
		}

		// If the group id has no rows this is null, and an empty list is returned.
		GSSummonGroup group = GSSummonGroup.BySummonGroupID(summonKey.summonGroupID);
		if (group == null)
		{
			return result;
		}
		// The single-row lookup above only proves the group has at least one row; this loop then
		// gathers every row sharing that group id.
		foreach (GSSummonGroup cur in data.Values)
		{
			if (cur.summonGroupID == group.summonGroupID)
			{
				result.Add(cur);
			}
		}
		return result;
	}

	/// <summary>
	/// Returns an empty list when no row names the character.
	/// </summary>
	public static List<GSSummonGroup> GetSummonGroupsForCharaterID(string characterID)
	{
		List<GSSummonGroup> result = new List<GSSummonGroup>();

		foreach (GSSummonGroup cur in data.Values)
		{
			if (cur.characterID == characterID)
			{
				result.Add(cur);
			}
		}
		return result;
	}
}
