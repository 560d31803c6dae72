using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The PvP screen's panel for a running progression event that counts daily actions: the event's
/// resource icon, the actions used of today's limit and the time until they reset. Its tooltip
/// opens by itself the first time for each event.
/// </summary>
public class ProgressionEventDailyActionInfo : MonoBehaviour
{
	[SerializeField] private SpriteSwapper m_Icon;
	[SerializeField] private Text m_ActionsText;
	[SerializeField] private Text m_ResetText;
	[SerializeField] private GameObject m_AutoTooltip;

	private ProgressionEventDailyActions m_DailyActions;

	public void Setup(ProgressionEvent progressionEvent)
	{
		ProgressionEventProgress progress = progressionEvent.GetProgress();
		m_DailyActions = progress != null ? progress.DailyActions : null;
		if (m_Icon != null)
			m_Icon.SetSprite(progressionEvent.GetResourceSprite());
		if (m_ActionsText != null)
		{
			int actions = m_DailyActions != null ? m_DailyActions.Actions : 0;
			m_ActionsText.text = m_DailyActions != null && m_DailyActions.MaxDailyActions > 0 ? actions + "/" + m_DailyActions.MaxDailyActions : actions.ToString();
		}
		if (m_AutoTooltip != null && !progressionEvent.DidShowDailyActionAutoTooltip())
		{
			m_AutoTooltip.SetActive(true);
			progressionEvent.MarkDailyActionAutoTooltipSeen();
		}
		Update();
	}

	private void Update()
	{
		if (m_ResetText != null && m_DailyActions != null)
			m_ResetText.text = TimeStringConverter.SecToString(Mathf.Max(0, (int)DBTimeHelper.SecondsUntilTimestamp(m_DailyActions.ResetTimestamp)), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
	}
}
