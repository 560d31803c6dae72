/*
 * Turns static progression event rows into scheduled ProgressionEvent instances and answers the
 * UI's questions: which event to show, how far the current user is toward personal and shared
 * goals, which goals can be collected, and which alerts to raise. Progress comes from the user's
 * ProgressionEventProgress, which is read from server JSON into the plain classes at the end. Goal
 * definitions come from the inherited goals list, split by the goalType strings "personal" and
 * "shared". Seen and tooltip flags are kept per event ID in player prefs.
 */
using ServerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProgressionEvent : GSProgressionEvent, ISchedulable
{
	private static readonly string PROGRESSION_EVENT_SEEN_PREFKEY = "ProgressionEventSeen";
	private const string AUTO_TOOLTIP_PREFS_KEY = "ProgressionEventDailyActionAutoTooltip";


	public GSSchedule schedule { get; set; }

	/// <summary>
	/// Cached result of releventEvent, plus the schedule state it had when cached; a change of
	/// state forces a recompute.
	/// </summary>
	private static ProgressionEvent _relevantEvent;
	private static ScheduleState _relevantEventState;

	#region Static Startup data

	/// <summary>
	/// Serializing the static row and deserializing it as ProgressionEvent gives a separate
	/// instance of the derived type with the same fields, to which the schedule is then attached.
	/// </summary>
	public static ProgressionEvent FromStatic(string id, GSSchedule schedule)
	{
		var e = GSStaticData<GSProgressionEvent>.ByID(id);
		string serialData = Newtonsoft.Json.JsonConvert.SerializeObject(e);
		ProgressionEvent newEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ProgressionEvent>(serialData);
		newEvent.schedule = schedule;

		return newEvent;
	}
	#endregion

	public static ProgressionEvent pastEvent { get { return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.PostPhase); } }
	public static ProgressionEvent currentEvent { get { return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.MainPhase); } }
	public static ProgressionEvent futureEvent { get { return GSSchedule.GetPhase<ProgressionEvent>(ScheduleState.PrePhase); } }

	public static ProgressionEvent releventEvent
	{
		get
		{
			// When recomputing, a main-phase event wins. Otherwise the past or future event closer
			// to now is chosen, with ties going to the past one: a past event that ended 2 hours
			// ago beats a future one starting in 5 hours. A missing side counts as
			// TimeSpan.MaxValue, so when both are missing the result is null.
			if(_relevantEvent == null || _relevantEvent.schedule.state != _relevantEventState)
			{
				var past = pastEvent;
				var current = currentEvent;
				var future = futureEvent;

				var currentTime = DBTimeHelper.GetCurrentDBDateTime();
				if(current != null)
				{
					_relevantEvent = current;
					return _relevantEvent;
				}

				TimeSpan timeSincePastEnd = TimeSpan.MaxValue;
				TimeSpan timeUntilFutureStart = TimeSpan.MaxValue;
				if(past != null)
				{
					timeSincePastEnd = currentTime - past.schedule.end;
				}
				if(future != null)
				{
					timeUntilFutureStart = future.schedule.start - currentTime;
				}

				if(timeSincePastEnd <= timeUntilFutureStart)
				{
					_relevantEvent = past;
				}
				else if(timeUntilFutureStart < timeSincePastEnd)
				{
					_relevantEvent = future;
				}

				if(_relevantEvent != null)
				{
					_relevantEventState = _relevantEvent.schedule.state;
				}
			}

			return _relevantEvent;
		}
	}

	#region notification
	public bool SeenToday()
	{
		// Seen means within 86400 seconds of the stored timestamp, not the same calendar day; an
		// event never marked stores 0 and counts as unseen.
		var lastSeenTimestamp = BlitzPlayerPrefs.GetInt(PROGRESSION_EVENT_SEEN_PREFKEY + this.id, 0);
		return (DBTimeHelper.GetCurrentDBTimestamp() - lastSeenTimestamp) < 86400;
	}
	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(PROGRESSION_EVENT_SEEN_PREFKEY + this.id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}
	/// <summary>
	/// With no current user both progress lookups return null, and the progress properties below
	/// then read as 0.
	/// </summary>
	public ProgressionEventProgress GetProgress()
	{
		if(BlitzHelper.currentUser == null)
		{
			return null;
		}

		return BlitzHelper.currentUser.GetProgressionEventProgress(this.id);
	}
	public ProgressionEventProgress GetPreviousProgress()
	{
		if(BlitzHelper.currentUser == null)
		{
			return null;
		}

		return BlitzHelper.currentUser.GetPreviousProgressionEventProgress(this.id);
	}

	public int personalProgress
	{
		get
		{
			var progress = GetProgress();
			return progress != null ? progress.PersonalProgress : 0;
		}
	}

	public int sharedProgress
	{
		get
		{
			var progress = GetProgress();
			return progress != null ? progress.SharedProgress : 0;
		}
	}

	/// <summary>
	/// The maximum is the largest requiredCount among goals of that type, or 0 when there are none.
	/// </summary>
	public int personalMaxProgress
	{
		get
		{
			return GetMaxProgressByType("personal");
		}
	}

	public int sharedMaxProgress
	{
		get
		{
			return GetMaxProgressByType("shared");
		}
	}

	/// <summary>
	/// Gives the fraction toward the first goal not yet reached, measured from zero rather than
	/// from the previous goal: goals 100 and 250 with progress 180 give 180 / 250 = 0.72. Returns 1
	/// when every goal is reached or there are no shared goals.
	/// </summary>
	public float GetFractionalSharedProgress()
	{
		int progress = this.sharedProgress;
		List<GSProgressionEventGoal> goals = GetSortedSharedGoals();

		for (int i = 0; i < goals.Count; ++i)
		{
			if (progress < goals[i].requiredCount)
			{
				return (float)progress / (float)goals[i].requiredCount;
			}
		}

		return 1.0f;
	}

	/// <summary>
	/// The next goal is the first one that is uncollected or not yet reached, so a goal that is
	/// reached but uncollected is still reported. Falls back to the largest shared requiredCount
	/// when there is no progress or every goal is reached and collected.
	/// </summary>
	public int GetNextSharedGoalRequiredCount()
	{
		var progress = GetProgress();
		if(progress != null)
		{
			List<GSProgressionEventGoal> goals = GetSortedSharedGoals();

			for(int i = 0; i < goals.Count; ++i)
			{
				if(!progress.IsGoalCollected(goals[i].id) || progress.SharedProgress < goals[i].requiredCount)
				{
					return goals[i].requiredCount;
				}
			}
		}

		return sharedMaxProgress;
	}

	public int GetNextPersonalGoalRequiredCount()
	{
		var progress = GetProgress();
		if(progress != null)
		{
			List<GSProgressionEventGoal> goals = GetSortedPersonalGoals();

			for(int i = 0; i < goals.Count; ++i)
			{
				if(!progress.IsGoalCollected(goals[i].id) || progress.PersonalProgress < goals[i].requiredCount)
				{
					return goals[i].requiredCount;
				}
			}
		}

		return personalMaxProgress;
	}

	/// <summary>
	/// Collection is ignored here: returns the first goal above shared progress, else the last goal
	/// once all are reached, else null when there are no goals or no progress.
	/// </summary>
	public GSProgressionEventGoal GetTargetSharedGoal()
	{
		var progress = GetProgress();
		if(progress != null)
		{
			var goals = GetSortedSharedGoals();
			for(int i = 0; i < goals.Count; ++i)
			{
				if(progress.SharedProgress < goals[i].requiredCount)
				{
					return goals[i];
				}
			}
			return goals.Count > 0 ? goals[goals.Count - 1] : null;
		}

		return null;
	}
	public int GetNumberOfPersonalGoals()
	{
		return this.GetGoalsByType("personal").Count;
	}

	public int GetNumberOfSharedGoals()
	{
		return this.GetGoalsByType("shared").Count;
	}

	/// <summary>
	/// Counts goals reached by progress, whether or not they have been collected.
	/// </summary>
	public int GetNumberOfCompletedPersonalGoals()
	{
		return this.GetNumberOfCompletedGoalsByType("personal", personalProgress);
	}

	public int GetNumberOfCompletedSharedGoals()
	{
		return this.GetNumberOfCompletedGoalsByType("shared", sharedProgress);
	}

	public int GetNumberOfUncollectedPersonalGoals()
	{
		return this.GetNumberOfUncollectedGoalsByType("personal");
	}

	public int GetNumberOfUncollectedSharedGoals()
	{
		return this.GetNumberOfUncollectedGoalsByType("shared");
	}

	/// <summary>
	/// A goal needs collection when it is reached and not yet collected. Goals not typed "personal"
	/// are measured against shared progress and are included only if CanCollectSharedGoals passes.
	/// The list keeps the order of this.goals.
	/// </summary>
	public List<GSProgressionEventGoal> GetGoalsNeedingCollection()
	{
		var goals = new List<GSProgressionEventGoal>();

		var canCollectSharedGoals = this.CanCollectSharedGoals();
		var progress = this.GetProgress();
		if (progress != null)
		{
			foreach (var goal in this.goals)
			{
				var goalProgress =
					(goal.goalType == "personal") ? progress.PersonalProgress : progress.SharedProgress;

				if (!progress.IsGoalCollected(goal.id) && goalProgress >= goal.requiredCount)
				{
					if (goal.goalType == "personal" || canCollectSharedGoals)
					{
						goals.Add(goal);
					}
				}
			}
		}

		return goals;
	}

	/// <summary>
	/// Applies the same test as GetGoalsNeedingCollection, but stops at the first match instead of
	/// building a list.
	/// </summary>
	public bool HasGoalsNeedingCollection()
	{
		var canCollectSharedGoals = this.CanCollectSharedGoals();
		var progress = this.GetProgress();
		if (progress != null)
		{
			foreach (var goal in this.goals)
			{
				var goalProgress =
					(goal.goalType == "personal") ? progress.PersonalProgress : progress.SharedProgress;

				if (!progress.IsGoalCollected(goal.id) && goalProgress >= goal.requiredCount)
				{
					if (goal.goalType == "personal" || canCollectSharedGoals)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Sorts personal goals by goalIndex and returns the first whose requiredCount is above the
	/// given progress, or null once every goal is reached.
	/// </summary>
	public GSProgressionEventGoal GetNextPersonalGoalByProgress(int progress)
	{
		var goals = this.GetGoalsByType("personal");
		goals.Sort((x, y) => { return x.goalIndex.CompareTo(y.goalIndex); });

		for(int i = 0; i < goals.Count; ++i)
		{
			if(progress < goals[i].requiredCount)
			{
				return goals[i];
			}
		}

		return null;
	}

	public GSProgressionEventGoal GetPersonalGoalByIndex(int index)
	{
		var goals = GetGoalsByType("personal");

		for(int i = 0; i < goals.Count; ++i)
		{
			if(goals[i].goalIndex == index)
			{
				return goals[i];
			}
		}

		return null;
	}

	/// <summary>
	/// The final goal is the one with the highest goalIndex, which need not be the largest
	/// requiredCount.
	/// </summary>
	public GSProgressionEventGoal GetFinalPersonalGoal()
	{
		var goals = this.GetGoalsByType("personal");

		if(goals.Count > 0)
		{
			goals.Sort((x, y) => { return x.goalIndex.CompareTo(y.goalIndex); });
			return goals[goals.Count - 1];
		}

		return null;
	}

	/// <summary>
	/// Item-based types show the image of the item whose ID is progressionId; xp, unknown types and
	/// items not found all yield an empty string.
	/// </summary>
	public string GetResourceSprite()
	{
		switch(progressionType)
		{
			case GSProgressionEvent.ProgressionType.item:
			case GSProgressionEvent.ProgressionType.summon:
			case GSProgressionEvent.ProgressionType.bounty:
			case GSProgressionEvent.ProgressionType.pvp_kills:
				{
					var item = DB.ItemDB.GetItem(this.progressionId);
					if(item != null)
					{
						return item.img;
					}
				}
				break;
			case GSProgressionEvent.ProgressionType.xp:
				// Nothing to do. Value of type string.Empty is returned below.
				break;
			default:
				Debug.LogWarningFormat("Unsupported ProgressionType getting resource sprite: {0}", this.progressionType);
				break;
		}

		return string.Empty;
	}

	/// <summary>
	/// The flag is stored as 1 under a key per event ID, so each event's tooltip is recorded
	/// separately.
	/// </summary>
	public bool DidShowDailyActionAutoTooltip()
	{
		return BlitzPlayerPrefs.GetInt(AUTO_TOOLTIP_PREFS_KEY + this.id, 0) == 1;
	}

	public void MarkDailyActionAutoTooltipSeen()
	{
		BlitzPlayerPrefs.SetInt(AUTO_TOOLTIP_PREFS_KEY + this.id, 1);
	}

	private int GetNumberOfCompletedGoalsByType(string goalType, int progress)
	{
		var goals = this.GetGoalsByType(goalType);
		var completedCount = 0;

		for (int i = 0; i < goals.Count; ++i)
		{
			if (progress >= goals[i].requiredCount)
			{
				completedCount++;
			}
		}

		return completedCount;
	}

	/// <summary>
	/// Counts goals that are reached but uncollected; unlike GetGoalsNeedingCollection, it skips
	/// the guild tenure check for shared goals.
	/// </summary>
	private int GetNumberOfUncollectedGoalsByType(string goalType)
	{
		var numUncollected = 0;
		var progress = this.GetProgress();
		if (progress != null)
		{
			var goals = this.GetGoalsByType(goalType);

			for (int i = 0; i < goals.Count; ++i)
			{
				var goalProgress =
					(goals[i].goalType == "personal") ? progress.PersonalProgress : progress.SharedProgress;
				if (!progress.IsGoalCollected(goals[i].id) && goalProgress >= goals[i].requiredCount)
				{
					numUncollected++;
				}
			}
		}

		return numUncollected;
	}

	private int GetProgressByType(string goalType)
	{
		var progression = this.GetProgress();
		if (progression == null)
		{
			return 0;
		}

		if (goalType == "personal")
		{
			return progression.PersonalProgress;
		}
		else if (goalType == "shared")
		{
			return progression.SharedProgress;
		}
		else
		{
			return 0;
		}
	}

	private int GetMaxProgressByType(string goalType)
	{
		var goals = GetGoalsByType(goalType);

		return goals.Count > 0 ? goals.Max(x => x.requiredCount) : 0;
	}

	/// <summary>
	/// Filters on the exact goalType string and returns a new list, so callers can sort it without
	/// reordering this.goals.
	/// </summary>
	private List<GSProgressionEventGoal> GetGoalsByType(string goalType)
	{
		return this.goals.Where(goal => goal.goalType == goalType).ToList();
	}

	/// <summary>
	/// Shared goals are collectable only with a nonzero guildId and at least the configured number
	/// of seconds since joining: joined 3600 seconds ago with a minimum of 86400 gives false. An
	/// absent property reads as 0, so any non-negative membership time passes.
	/// </summary>
	private bool CanCollectSharedGoals()
	{
		bool hasGuild = BlitzHelper.currentUser.guildId != 0;
		if (hasGuild)
		{
			// An unknown join time is long.MaxValue, which makes this difference negative, so the
			// check fails.
			long secondsSinceJoined = DBTimeHelper.GetCurrentDBTimestamp() - GetJoinedGuildTimestamp();
			int minimumSecondsInGuild
				= GSProperties.ByIdAsInt("minimum guild seconds for shared progression event goal collect");

			return secondsSinceJoined >= minimumSecondsInGuild;
		}

		return false;
	}

	private long GetJoinedGuildTimestamp()
	{
		if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null
			&& BlitzHelper.currentUser.guild.guildInfo.guildMembers != null)
		{
			var entry = BlitzHelper.currentUser.guild.guildInfo.guildMembers.Find(member => member.userID == BlitzHelper.currentUser.ID);
			if (entry != null)
			{
				return entry.joinedTimestamp;
			}
		}

		return long.MaxValue;
	}

	/// <summary>
	/// Opens the event menu in the pre, main and post phases; the future and ended states do
	/// nothing.
	/// </summary>
	public void BadgeClicked()
	{
		switch(schedule.state)
		{
			case ScheduleState.MainPhase:
				menu_EventProgression.OpenMenu(this);
				break;
			case ScheduleState.Future:
				break;
			case ScheduleState.PrePhase:
				menu_EventProgression.OpenMenu(this);
				break;
			case ScheduleState.PostPhase:
				menu_EventProgression.OpenMenu(this);
				break;
			case ScheduleState.Ended:
			default:
				break;
		}
	}

	public bool BadgeVisible()
	{
		return true;
	}

	/// <summary>
	/// In the main phase the alert count is the number of goals ready to collect. In the post
	/// phase, the first linked leaderboard event is queried asynchronously, adding one for a ranked
	/// user and one for a ranked guild, for a count of 0 to 2. The alert ID is the hash of the
	/// event ID, and nothing is sent for a count of 0.
	/// </summary>
	public void UpdateNotifications()
	{
		if(schedule.state == ScheduleState.MainPhase)
		{
			int uncollected = GetGoalsNeedingCollection().Count;
			if(uncollected > 0)
			{
				int id = Animator.StringToHash(this.id);
				AlertManager.Notify(id, uncollected, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent);
			}
		}
		else if(schedule.state == ScheduleState.PostPhase)
		{
			var events = GSSchedule.ByLinkID(schedule.linkingId);
			for(int i = 0; i < events.Count; i++)
			{
				if(events[i].schedule.event_type == GSSchedule.EventType.LeaderboardEvent)
				{
					ServerManager.Instance.SendMSG_GetLeaderboardRanking(events[i].schedule.scheduleItemID, (ServerObjects.ServerObj_Response response) =>
					{
						if(response != null && response.success)
						{
							int uncollected = 0;
							if(response.userRanking != null && response.userRanking.IsRanked)
							{
								uncollected++;
							}
							if(response.guildRanking != null && response.guildRanking.IsRanked)
							{
								uncollected++;
							}

							if(uncollected > 0)
							{
								int id = Animator.StringToHash(this.id);
								AlertManager.Notify(id, uncollected, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent);
							}
						}
					});
					break;
				}
			}
		}
	}
	#endregion
}

/// <summary>
/// Per-user progress for one event, filled from server JSON through the JsonProperty names on its
/// fields.
/// </summary>
public class ProgressionEventProgress
{
	[Newtonsoft.Json.JsonProperty("eventID")]
	private string m_EventID = string.Empty;

	[Newtonsoft.Json.JsonProperty("personalProgress")]
	private int m_PersonalProgress = 0;

	[Newtonsoft.Json.JsonProperty("sharedProgress")]
	public int m_SharedProgress = 0;

	[Newtonsoft.Json.JsonProperty("goals")]
	private Dictionary<string, ProgressionEventGoal> m_Goals = null;

	[Newtonsoft.Json.JsonProperty("dailyActions")]
	private ProgressionEventDailyActions m_DailyActions = null;

	public string EventID { get { return this.m_EventID; } }
	public int PersonalProgress { get { return this.m_PersonalProgress; } }
	public int SharedProgress { get { return this.m_SharedProgress; } }
	public IEnumerable<KeyValuePair<string, ProgressionEventGoal>> Goals
	{
		get
		{
			foreach(var kvp in m_Goals)
			{
				yield return kvp;
			}
		}
	}
	public ProgressionEventDailyActions DailyActions { get { return this.m_DailyActions; } }

	/// <summary>
	/// A goal ID missing from the map counts as not collected.
	/// </summary>
	public bool IsGoalCollected(string goalID)
	{
		ProgressionEventGoal goal = null;
		if (m_Goals.TryGetValue(goalID, out goal))
		{
			return goal.Collected;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Changes only this local object; an ID not in the map is ignored.
	/// </summary>
	public void MarkGoalAsCollected(string goalID)
	{
		ProgressionEventGoal goal = null;
		if (m_Goals.TryGetValue(goalID, out goal))
		{
			goal.SetCollected();
		}
	}
};

public class ProgressionEventGoal
{
	[Newtonsoft.Json.JsonProperty("collected")]
	private bool m_Collected = false;

	public bool Collected { get { return this.m_Collected; } }

	public void SetCollected()
	{
		this.m_Collected = true;
	}
}

public class ProgressionEventDailyActions
{
	[Newtonsoft.Json.JsonProperty("actions")]
	private int m_Actions = 0;

	[Newtonsoft.Json.JsonProperty("resetTimestamp")]
	private int m_ResetTimestamp = 0;

	[Newtonsoft.Json.JsonProperty("maxDailyActions")]
	private int m_MaxDailyActions = 0;

	public int Actions { get { return this.m_Actions; } }
	public int ResetTimestamp { get { return this.m_ResetTimestamp; } }
	public int MaxDailyActions { get { return this.m_MaxDailyActions; } }
	/// <summary>
	/// A maximum of 0 means no daily limit; otherwise actions must stay below it, so 3 used of 3
	/// gives false.
	/// </summary>
	public bool HasActionsRemaining { get { return m_MaxDailyActions == 0 || m_Actions < m_MaxDailyActions; } }
}
