/// <summary>
/// The week's draft dungeon reward for the ranks down to this rank in a league.
/// </summary>
[System.Serializable]
public class GSDraftDungeonWeeklyReward : GSStaticData<GSDraftDungeonWeeklyReward>
{
	public int pvpTier;
	public int rank;
	public int coins;
	public int crowns;
	public int itemID;
}
