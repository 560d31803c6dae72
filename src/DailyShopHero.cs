using System.Collections.Generic;

/// <summary>
/// Today's three hero deals of the shop, when they reset, and how many tokens of each hero class
/// the player has bought today.
/// </summary>
public class DailyShopHero
{
	public int classID1;
	public int classID2;
	public int classID3;
	public long resetTS;
	public Dictionary<int, int> boughtQ;

	public int GetBoughtQ(int classID)
	{
		int q;
		return boughtQ != null && boughtQ.TryGetValue(classID, out q) ? q : 0;
	}
}
