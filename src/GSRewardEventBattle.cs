using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Extra loot (a crafting) a reward event adds to battles; 0 for battle, zone or difficulty matches any.
/// </summary>
[System.Serializable]
public class GSRewardEventBattle : GSStaticData<GSRewardEventBattle>
{
	public string rewardEventID;
	public int battleID;
	public int zoneID;
	public int difficulty;
	public int craftingID;

	public static List<GSRewardEventBattle> ByRewardEventID(string rewardEventID)
	{
		return data.Values.Where(x => x.rewardEventID == rewardEventID).ToList();
	}
}
