/*
 * Daily goals tab of the goals menu. It lists the visible daily quests and shows a placeholder
 * when none remain. Once the user has the configured key, it counts down to the next daily reset
 * and then asks for a fresh quest list. It also records when a tutorial goal counts as collected.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class submenu_DailyGoals : submenu_DailyGoalsBase
{
	[SerializeField]
	private GameObject m_NewQuestTimerContainer;
	
	[SerializeField]
	private Text m_NewQuestTimerText;

	[SerializeField]
	private GameObject m_EmptyListObject;

	public bool TutorialGoalIsCollected { get { return m_TutorialGoalIsCollected; } }

	private bool m_TutorialGoalIsCollected = false;
	private int? m_NextUpdateTimestamp = null;

	private void Update()
	{
		// During the tutorial the countdown neither updates nor triggers a refresh.
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}
		
		if (m_NextUpdateTimestamp != null)
		{
			float timeRemaining = DBTimeHelper.SecondsUntilTimestamp(m_NextUpdateTimestamp.Value);
			UpdateTimerText((int)timeRemaining);
			
			if (timeRemaining <= 0)
			{
				// Cleared before refreshing so the request is sent only once. The refresh callback
				// sets a new timestamp through SetupQuestsTimer.
				m_NextUpdateTimestamp = null;
				RefreshQuests();
			}
		}
	}

	protected override void OnSetup()
	{
		SetupQuestsTimer();

		if (IntroTutorialManager.isTutorial && m_ActiveQuests.Count == 0)
		{
			m_TutorialGoalIsCollected = true;
		}
	}

	protected override void OnRewardsCollected(ActiveQuest activeQuest, RectTransform targetTransform)
	{
		m_EmptyListObject.SetActive(m_ActiveQuests.Count == 0);
		// Every collect, not only the tutorial one, sets this flag.
		m_TutorialGoalIsCollected = true;
	}

	protected override void OnQuestsRefreshed()
	{
		SetupQuestsTimer();
	}

	protected override IEnumerable<ActiveQuest> GetVisibleQuests()
	{
		return QuestManager.Instance.GetVisibleQuests();
	}

	private void SetupQuestsTimer()
	{
		m_EmptyListObject.SetActive(m_ActiveQuests.Count == 0);

		int dailyGoalTipsStopShowingKey = GSProperties.ByIdAsInt("stop showing goal tips key");
		bool shouldDisplayTimer = BlitzHelper.currentUser.HasKey(dailyGoalTipsStopShowingKey);
		m_NewQuestTimerContainer.SetActive(shouldDisplayTimer);

		if (shouldDisplayTimer)
		{
			// The configured offset is in hours and is passed on in seconds, so 2 becomes 7200.
			m_NextUpdateTimestamp = (int)DBTimeHelper.NextUTCMidnightTimestamp(GSProperties.ByIdAsInt("UTC offset daily goals") * 3600);
		}
	}

	private int GetClampedUpdateTimestamp(int questExpireTimestamp)
	{
		int maxTimerLimit = GSProperties.ByIdAsInt("max goal refresh duration");
		int maxTimeInFuture = (int)DBTimeHelper.GetCurrentDBTimestamp() + maxTimerLimit;
		return Mathf.Min(questExpireTimestamp, maxTimeInFuture);
	}

	private void UpdateTimerText(int timeRemaining)
	{
		string timeFormatted = TimeStringConverter.SecToString(timeRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		m_NewQuestTimerText.text = LocUtil.Localize("TXT_UI_NewDailyGoals", timeFormatted); 
	}
}
