/// <summary>
/// A scheduled invasion event, built from its static GSInvasionEvent record, with the player's
/// progress that the last reply carried.
/// </summary>
public class InvasionEvent : GSInvasionEvent, ISchedulable
{
	InvasionEventProgress m_Progress;

	public static InvasionEvent currentEvent { get { return GSSchedule.GetPhase<InvasionEvent>(ScheduleState.MainPhase); } }

	public GSSchedule schedule { get; set; }
	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.MainBackgroundImage { get { return MainBackgroundImage; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

	public void SetProgress(InvasionEventProgress progress)
	{
		m_Progress = progress;
	}

	/// <summary>The last progress is for this phase and says it is done.</summary>
	public bool IsCurrentPhaseComplete(GSInvasionEventPhase phase)
	{
		return phase != null && m_Progress != null && m_Progress.phase_id == phase.id && m_Progress.IsPhaseComplete();
	}

	/// <summary>
	/// A battle of the running invasion was won: the per-battle flags of the kept progress no longer
	/// apply until the reply's progress replaces it.
	/// </summary>
	public static void BattleComplete()
	{
		InvasionEvent e = currentEvent;
		if (e != null && e.m_Progress != null)
			e.m_Progress.same_battle = e.m_Progress.same_zone = e.m_Progress.to_easy = e.m_Progress.to_hard = false;
	}

	public void BadgeClicked()
	{
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.state == ScheduleState.MainPhase;
	}

	public void UpdateNotifications()
	{
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("InvasionEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}
}
