/*
 * Scheduled raid event built on GSProgressionEvent that keeps only a per-event seen timestamp in
 * player prefs; its badge click does nothing in any schedule state, and it raises no
 * notifications.
 */
using ServerObjects;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class RaidEvent : GSProgressionEvent, ISchedulable
{
	private const string RAID_EVENT_SEEN_PREFKEY = "RaidEventSeen";
	private const string AUTO_TOOLTIP_PREFS_KEY = "RaidEventDailyActionAutoTooltip";

	public GSSchedule schedule { get; set; }

	#region notification
	public bool SeenToday()
	{
		var lastSeenTimestamp = BlitzPlayerPrefs.GetInt(RAID_EVENT_SEEN_PREFKEY + this.id, 0);
		// Seen means within 86400 seconds of the stored timestamp; an unmarked event stores 0 and
		// counts as unseen.
		return (DBTimeHelper.GetCurrentDBTimestamp() - lastSeenTimestamp) < 86400;
	}
	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt(RAID_EVENT_SEEN_PREFKEY + this.id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public void BadgeClicked()
	{
		switch (schedule.state)
		{
			case ScheduleState.MainPhase:
				break;
			case ScheduleState.Future:
				break;
			case ScheduleState.PrePhase:
				break;
			case ScheduleState.PostPhase:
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

	public void UpdateNotifications()
	{
	}
	#endregion
}
