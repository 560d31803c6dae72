using System.Collections.Generic;

/// <summary>
/// A leaderboard event: the points image and tooltip, and its rewards by rank.
/// </summary>
[System.Serializable]
public class GSLeaderboardEvent : GSEvent<GSLeaderboardEvent>
{
	public string pointsImage;
	public string pointsTooltip;

	[Newtonsoft.Json.JsonIgnore]
	public List<GSLeaderboardEventReward> rewards
	{
		get { return GSLeaderboardEventReward.ByEventId(id); }
	}
}
