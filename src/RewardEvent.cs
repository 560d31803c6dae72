/// <summary>
/// Scheduled reward event: FromStatic copies the static row through a JSON round trip and attaches
/// the schedule, currentEvent asks GSSchedule for the main-phase one, and the badge, notification
/// and seen hooks do nothing.
/// </summary>
public class RewardEvent : GSRewardEvent, ISchedulable
{
	public RewardEvent() 
	{
	}

	public GSSchedule schedule { get; set; }

	#region Static Startup data

	public static RewardEvent FromStatic(string id, GSSchedule schedule)
	{
		var e = GSStaticData<GSRewardEvent>.ByID(id);
		string serialData = Newtonsoft.Json.JsonConvert.SerializeObject(e);
		RewardEvent newEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<RewardEvent>(serialData);
		newEvent.schedule = schedule;

		return newEvent;
	}

	public static RewardEvent currentEvent { get { return GSSchedule.GetPhase<RewardEvent>(ScheduleState.MainPhase); } }
	#endregion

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

	public void MarkSeen()
	{
	}
}
