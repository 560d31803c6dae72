using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ServerObjects;

/// <summary>
/// A scheduled leaderboard event, built from its static GSLeaderboardEvent record; keeps the event
/// points of the players the server last reported, per event.
/// </summary>
public class LeaderboardEvent : GSLeaderboardEvent, ISchedulable
{
	static Dictionary<string, Dictionary<int, long>> s_Points = new Dictionary<string, Dictionary<int, long>>();

	public GSSchedule schedule { get; set; }
	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.MainBackgroundImage { get { return MainBackgroundImage; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

	/// <summary>1 when the event has no board of that kind (no rewards of that type), else 0.</summary>
	[JsonIgnore] public int hideGuild { get { return rewards.Any(r => r.type == TournamentType.guild.ToString()) ? 0 : 1; } }
	[JsonIgnore] public int hidePersonal { get { return rewards.Any(r => r.type == TournamentType.personal.ToString()) ? 0 : 1; } }

	/// <summary>Keeps the points of each player in the reply's users for the event.</summary>
	public static void UpdateEntries(string eventID, ServerObj_Response response)
	{
		if (response == null || response.users == null)
			return;
		Dictionary<int, long> points;
		if (!s_Points.TryGetValue(eventID, out points))
			s_Points[eventID] = points = new Dictionary<int, long>();
		foreach (LeaderboardUser user in response.users)
			points[user.userID] = user.points;
	}

	/// <summary>0 for a player the server has not reported.</summary>
	public static int GetEventPointsForUser(string eventID, int userID)
	{
		Dictionary<int, long> points;
		long p;
		return s_Points.TryGetValue(eventID, out points) && points.TryGetValue(userID, out p) ? (int)p : 0;
	}

	public void BadgeClicked()
	{
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.state != ScheduleState.Ended;
	}

	public void UpdateNotifications()
	{
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("LeaderboardEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}
}
