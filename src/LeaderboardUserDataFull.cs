/*
 * Leaderboard row data whose list item type is the PvP leaderboard row.
 */
using System;

[Serializable]
public class LeaderboardUserDataFull : ScrollBox2DataSource
{
	public BrawlUser user;

	public int tier;

	public int index;

	public Type ListItemType()
	{
		return typeof(listItem_PvpLeaderboard);
	}
}
