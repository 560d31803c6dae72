using System.Linq;

/// <summary>
/// A scheduled experience event, built from its static GSExpEvent record.
/// </summary>
public class ExpEvent : GSExpEvent, ISchedulable
{
	public GSSchedule schedule { get; set; }
	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.MainBackgroundImage { get { return MainBackgroundImage; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

	/// <summary>
	/// The period of this event running now (counted from its schedule's start), or null.
	/// </summary>
	public GSExpEventPeriod CurrentlyRunningPeriod()
	{
		double hours = (DBTimeHelper.GetCurrentDBDateTime() - schedule.start).TotalHours;
		return GSStaticData<GSExpEventPeriod>.data.Values.FirstOrDefault(x => x.expEventID == id && x.IsRunning(hours));
	}

	public void BadgeClicked()
	{
	}

	/// <summary>Shown while one of its bonus periods runs.</summary>
	public bool BadgeVisible()
	{
		return CurrentlyRunningPeriod() != null;
	}

	public void UpdateNotifications()
	{
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("ExpEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}
}
