/// <summary>
/// A PvP tournament: its map, the enemy power multiplier, and the level and rank heroes are capped
/// at, per rarity (index = rarity).
/// </summary>
[System.Serializable]
public class GSTournamentEvent : GSEvent<GSTournamentEvent>
{
	public int mapID;
	public float powerMultiplier = 1f;
	public int[] maxLevel = new int[0];
	public int[] maxRank = new int[0];

	public int GetLevelForRarity(int rarity)
	{
		return rarity >= 0 && rarity < maxLevel.Length ? maxLevel[rarity] : int.MaxValue;
	}

	public int GetRankForRarity(int rarity)
	{
		return rarity >= 0 && rarity < maxRank.Length ? maxRank[rarity] : int.MaxValue;
	}

	/// <summary>
	/// The exp a hero of this rarity has at the level cap.
	/// </summary>
	public int GetExpForRarity(int rarity)
	{
		return GSLevelExperience.total(GetLevelForRarity(rarity), rarity);
	}
}
