/// <summary>
/// A runtime event bound to its GSSchedule row (StoreEvent, ChallengeEvent, ProgressionEvent...).
/// </summary>
public interface ISchedulable
{
	GSSchedule schedule { get; set; }
	string Title { get; }
	string Desc { get; }
	string MainBackgroundImage { get; }
	string ActionButtonImage { get; }
	string InfoTooltipID { get; }
	string RulesTitleText { get; }
	string RulesTooltipHeaderText { get; }
	string RulesTooltipInfoText { get; }

	void BadgeClicked();
	bool BadgeVisible();
	void UpdateNotifications();
	void MarkSeen();
}
