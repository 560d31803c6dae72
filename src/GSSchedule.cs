using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

/// <summary>
/// When an event runs: the phases preStart..start (pre), start..end (main), end..postEnd (post).
/// event_type names the runtime class (StoreEvent, ProgressionEvent...) built from the row
/// scheduleItemID of its static table by that class's FromStatic(id, schedule), or as a copy of that row.
/// </summary>
[Serializable]
public class GSSchedule : GSStaticData<GSSchedule>
{
	public enum EventType
	{
		None, ChallengeEvent, CharacterEvent, DiceEvent, ProgressionEvent, RaidEvent, ReadoutEvent, RewardEvent,
		StoreEvent, InvasionEvent, LeaderboardEvent, ExpEvent, TournamentEvent
	}

	public EventType event_type;
	public string scheduleItemID;
	public string linkingId;
	public DateTime preStart;
	public DateTime start;
	public DateTime end;
	public DateTime postEnd;
	public int priority;
	public int minPlayerLevel;
	public string hudIcon;
	public string iconText;
	public string badgeLoc;
	public string badgeColor;

	private static Dictionary<GSSchedule, ISchedulable> s_Schedulables = new Dictionary<GSSchedule, ISchedulable>();

	public ScheduleState state
	{
		get
		{
			DateTime now = DBTimeHelper.GetCurrentDBDateTime();
			if (now < (preStart == default(DateTime) ? start : preStart)) return ScheduleState.Future;
			if (now < start) return ScheduleState.PrePhase;
			if (now < end) return ScheduleState.MainPhase;
			if (now < (postEnd == default(DateTime) ? end : postEnd)) return ScheduleState.PostPhase;
			return ScheduleState.Ended;
		}
	}

	/// <summary>Time left until the end of the current phase.</summary>
	public TimeSpan timeRemaining
	{
		get
		{
			DateTime now = DBTimeHelper.GetCurrentDBDateTime();
			switch (state)
			{
				case ScheduleState.Future: return (preStart == default(DateTime) ? start : preStart) - now;
				case ScheduleState.PrePhase: return start - now;
				case ScheduleState.MainPhase: return end - now;
				case ScheduleState.PostPhase: return postEnd - now;
				default: return TimeSpan.Zero;
			}
		}
	}

	// The table is filled from the server, so it starts empty rather than missing.
	private static IEnumerable<GSSchedule> all
	{
		get
		{
			if (data == null) RuntimeFill(new Dictionary<string, GSSchedule>());
			return data.Values;
		}
	}

	public static ISchedulable GetSchedulable(GSSchedule schedule)
	{
		ISchedulable s;
		if (schedule == null) return null;
		if (s_Schedulables.TryGetValue(schedule, out s)) return s;
		Type t = typeof(GSSchedule).Assembly.GetType(schedule.event_type.ToString());
		var from = t == null ? null : t.GetMethod("FromStatic", new Type[] { typeof(string), typeof(GSSchedule) });
		if (from != null)
		{
			s = from.Invoke(null, new object[] { schedule.scheduleItemID, schedule }) as ISchedulable;
		}
		else if (t != null)
		{
			// No FromStatic: a copy of the static row (looked up through the class's table) gets the schedule.
			MethodInfo byID = t.GetMethod("ByID", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			object row = byID == null ? null : byID.Invoke(null, new object[] { schedule.scheduleItemID });
			s = row == null ? null : JsonConvert.DeserializeObject(JsonConvert.SerializeObject(row), t) as ISchedulable;
			if (s != null) s.schedule = schedule;
		}
		if (s != null) s_Schedulables[schedule] = s;
		return s;
	}

	public static GSSchedule ByScheduleItemID(string scheduleItemID)
	{
		return all.FirstOrDefault(x => Core.Str.Equals(x.scheduleItemID, scheduleItemID));
	}

	/// <summary>The schedulables of the schedules with this id or linking id.</summary>
	public static List<ISchedulable> ByLinkID(string linkID)
	{
		return all.Where(x => Core.Str.Equals(x.linkingId, linkID) || Core.Str.Equals(x.id, linkID)).Select(x => GetSchedulable(x)).Where(x => x != null).ToList();
	}

	/// <summary>Every schedulable that is in its pre, main or post phase now.</summary>
	public static List<ISchedulable> GetSchedulablesForCurrentDate()
	{
		return all.Where(x => x.state != ScheduleState.Future && x.state != ScheduleState.Ended).Select(x => GetSchedulable(x)).Where(x => x != null).ToList();
	}

	public static List<T> GetSchedulablesForCurrentDate<T>() where T : class, ISchedulable
	{
		return GetSchedulablesForCurrentDate().OfType<T>().ToList();
	}

	public static List<T> GetPhaseAll<T>(ScheduleState phase) where T : class, ISchedulable
	{
		return all.Where(x => x.state == phase).Select(x => GetSchedulable(x)).OfType<T>().ToList();
	}

	public static T GetPhase<T>(ScheduleState phase) where T : class, ISchedulable
	{
		return GetPhaseAll<T>(phase).FirstOrDefault();
	}

	public static T GetSchedulableByItem<T>(string scheduleItemID) where T : class, ISchedulable
	{
		return all.Where(x => Core.Str.Equals(x.scheduleItemID, scheduleItemID)).Select(x => GetSchedulable(x)).OfType<T>().FirstOrDefault();
	}

	protected override void OnClearStaticCache()
	{
		s_Schedulables.Clear();
	}
}
