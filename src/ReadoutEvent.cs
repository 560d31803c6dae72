/*
 * GSReadoutEvent holds the static item ID, store flag and category for readout events.
 * ReadoutEvent adds a schedule, a per-event seen timestamp in player prefs, and empty badge-click
 * and notification hooks.
 */
using ServerObjects;
using UnityEngine;

[System.Serializable]
public class GSReadoutEvent : GSEvent<GSReadoutEvent>
{
	public int item_id;
	public bool appear_in_store;
	public ReadoutEvent.ReadoutCategory readoutCategory;

	public GSReadoutEvent() : base()
	{
	}
}

public class ReadoutEvent : GSReadoutEvent, ISchedulable
{
	public enum ReadoutCategory
	{
		Null = -1,
		defaulted = 0,
		tournamentTeamSelect = 1,
	}

	public GSSchedule schedule { get; set; }

	public static ReadoutEvent currentEvent { get { return GSSchedule.GetPhase<ReadoutEvent>(ScheduleState.MainPhase); } }

	#region Static Startup data

	/// <summary>
	/// Copies the static row through a JSON round trip into a new ReadoutEvent, then attaches the
	/// schedule.
	/// </summary>
	public static ReadoutEvent FromStatic(string id, GSSchedule schedule)
	{
		var e = GSStaticData<GSReadoutEvent>.ByID(id);
		string serialData = Newtonsoft.Json.JsonConvert.SerializeObject(e);
		ReadoutEvent newEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<ReadoutEvent>(serialData);
		newEvent.schedule = schedule;

		return newEvent;
	}
	#endregion

	public bool SeenToday
	{
		get
		{
			// Seen means within 86400 seconds of the stored timestamp; a missing key reads as 0.
			var lastSeenTimestamp = BlitzPlayerPrefs.GetInt("ReadoutEventSeen" + this.id, 0);
			return (DBTimeHelper.GetCurrentDBTimestamp() - lastSeenTimestamp) < 86400;
		}
	}
	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("ReadoutEventSeen" + this.id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	public void BadgeClicked()
	{
	}

	public bool BadgeVisible()
	{
		return true;
	}

	public void UpdateNotifications()
	{

	}
}
