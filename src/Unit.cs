using System.Collections.Generic;

/// <summary>
/// A hero as the server sends it: its IDs, experience, rank and the unit keys it holds.
/// The client builds a Character from it with Character.FromCharacter.
/// </summary>
public class Unit
{
	public int unitID;
	public int classID;
	public int level;
	public int exp;
	public int rank;
	public string name;
	public Dictionary<int, int> unitKeys;

	public Unit()
	{
	}

	public Unit(int unitID, int classID, int level, int exp, int rank, string name, Dictionary<int, int> unitKeys)
	{
		this.unitID = unitID;
		this.classID = classID;
		this.level = level;
		this.exp = exp;
		this.rank = rank;
		this.name = name;
		this.unitKeys = unitKeys;
	}

	/// <summary>
	/// Ten levels per rank: a rank 2 hero may reach level 20.
	/// </summary>
	public static int GetMaxLevel(int rank)
	{
		return rank * 10;
	}
}
