using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefab content for an Event News Item. An event is for an Event Schedule
/// Item that should be displayed in the news and has a destination on an event
/// tab.
/// </summary>
public class NewsMenuEvent : NewsMenuContent {

	[SerializeField] Text m_TimerTitle;
	[SerializeField] Text m_TimerText;
	[SerializeField] TooltipButton m_InfoButton;
	[SerializeField] GameObject m_GoButton;

	// The event's ScheduleID that would indicate where this button should go in
	// the menu. The schedule manager can be looked at to get a Schedulable from
	// this ID and call OnBadgeClicked to trigger that navigation.
	string m_ScheduleID;
	bool m_EventActive;

	/// <summary>
	/// Initialize the NewsMenuItem using the given News. This News object must be
	/// of type Event.
	/// </summary>
	/// <param name="content"></param>
	public override void Initialize(ServerObjects.News content) {
		if(content == null) {
			return;
		}
		base.Initialize(content);

		// Both countdowns are whole seconds from the current DB time; a positive untilStart means
		// not started, else a positive untilEnd means running, else ended.
		int untilStart = (int)content.startTime - (int)DBTimeHelper.GetCurrentDBTimestamp();
		int untilEnd = (int)content.endTime - (int)DBTimeHelper.GetCurrentDBTimestamp();
		if(untilStart > 0) {
			m_TimerTitle.text = LocUtil.Localize("TXT_UI_Events_Start_Countdown");
			m_TimerText.text = TimeStringConverter.SecToString(untilStart,
				TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			m_EventActive = false;
		} else if(untilEnd > 0) {
			m_TimerTitle.text = LocUtil.Localize("TXT_UI_Events_End_Countdown");
			m_TimerText.text = TimeStringConverter.SecToString(untilEnd,
				TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			m_EventActive = true;
		} else {
			// The ended branch leaves m_TimerText as it was, so a reused view keeps its previous
			// countdown text.
			m_TimerTitle.text = LocUtil.Localize("TXT_SCRIPTS_Event_EventEnded");
			m_EventActive = false;
		}

		// Set up info button if needed
		if(content.moreInfoText != null) {
			m_InfoButton.SetCustomTooltip(content.title, content.moreInfoText);
			m_InfoButton.gameObject.SetActive(true);
		} else {
			m_InfoButton.gameObject.SetActive(false);
		}

		// The destination of the Event News will be set up on the schedulable
		m_ScheduleID = content.EventScheduleID;
		var scheduleItem = GSSchedule.ByScheduleItemID(m_ScheduleID);
		// The go button is only live while the event is running and its schedule item resolves;
		// otherwise it is greyed out.
		if(scheduleItem != null && m_EventActive) {
			UIDesaturater.SetDesaturated(m_GoButton, false);
			// Listeners are cleared first because Initialize can run again on the same view and
			// would otherwise stack handlers.
			m_GoButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
			m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(OnGoClicked);
		} else {
			UIDesaturater.SetDesaturated(m_GoButton, true);
			m_GoButton.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
			if(untilStart > 0) {
				m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(()=>{Tooltip.Get().OpenTooltip("EventNotStartedLB");});
			}
			else if(untilEnd < 0) {
				m_GoButton.GetComponentInChildren<Button>().onClick.AddListener(()=>{Tooltip.Get().OpenTooltip("EventOver");});
			}
		}

		gameObject.SetActive(true);
	}

	/// <summary>
	/// Button click handler for when the go button is clicked.
	/// </summary>
	public void OnGoClicked() {
		if(string.IsNullOrEmpty(m_ScheduleID)) {
			return;
		}

		var scheduleItem = GSSchedule.ByScheduleItemID(m_ScheduleID);
		// Rechecked on click because the schedule item is looked up again and may no longer exist.
		if(scheduleItem != null && m_EventActive) {
			GSSchedule.GetSchedulable(scheduleItem).BadgeClicked();
			VillageManager.TryGetMenu<menu_Mail>().CloseMenu();
		}
	}
}
