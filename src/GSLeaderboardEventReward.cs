using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What a leaderboard event gives the ranks startRank..endRank of its "personal" or "guild" board.
/// </summary>
[System.Serializable]
public class GSLeaderboardEventReward : GSStaticData<GSLeaderboardEventReward>
{
	public string eventID;
	public string type;
	public int startRank;
	public int endRank;
	public int itemID;

	public static List<GSLeaderboardEventReward> ByEventId(string eventID)
	{
		return data.Values.Where(x => x.eventID == eventID).ToList();
	}

	public static GSLeaderboardEventReward ByEventIdTypeAndRank(string eventID, string type, int rank)
	{
		return data.Values.FirstOrDefault(x => x.eventID == eventID && x.type == type && rank >= x.startRank && rank <= x.endRank);
	}
}
