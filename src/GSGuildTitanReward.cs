using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The chest a guild titan of a level gives: the crafting that fills it.
/// </summary>
[System.Serializable]
public class GSGuildTitanReward : GSStaticData<GSGuildTitanReward>
{
	public int titanID;
	public int level;
	public int craftingID;

	public static List<DB.CraftingDB.QuantityChanceItem> GetRewardQuantityChanceItemsForTitan(int titanID, int level)
	{
		GSGuildTitanReward reward = data.Values.FirstOrDefault(x => x.titanID == titanID && x.level == level);
		return reward != null ? DB.CraftingDB.FlattenCraftQC(reward.craftingID) : null;
	}
}
