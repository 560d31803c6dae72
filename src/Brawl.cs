using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The player's weekly PvP league group: its tier, players, week and season, and when it ends.
/// Tier 0 means the player is in none.
/// </summary>
public class Brawl
{
	public int tier;
	public int week;
	public long end;
	public List<BrawlUser> users;
	public ServerObjects.BrawlSeason season;

	/// <summary>The reply this brawl came in, for the week's hero rewards it carries.</summary>
	[JsonIgnore] public ServerObjects.ServerObj_Response parentResponse;

	[JsonIgnore] public long secondsUntilEnd { get { return end - DBTimeHelper.GetCurrentDBTimestamp(); } }

	public BrawlUser UserByID(int userID)
	{
		return users == null ? null : users.Find(u => u.userID == userID);
	}
}
