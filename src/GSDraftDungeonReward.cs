/// <summary>
/// What clearing a draft dungeon floor (1-based) gives in a league: coins, an item, and per token
/// rarity (the index) the expected number of hero tokens.
/// </summary>
[System.Serializable]
public class GSDraftDungeonReward : GSStaticData<GSDraftDungeonReward>
{
	public int pvpTier;
	public int floorNumber;
	public int coins;
	public int itemID;
	public float[] tokenChances = new float[0];
}
