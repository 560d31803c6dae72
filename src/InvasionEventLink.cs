/*
 * Shows the time left in an invasion event's current phase, refreshed once per second of unscaled
 * time during the main phase. It uses the phase-complete text when the phase is complete and that
 * text is set, and empties the label when there is no phase.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// invasion event link object
/// </summary>
public class InvasionEventLink : EventLinkBase<InvasionEvent>
{
    [SerializeField]
    private Text m_PhaseTimer;
    /// <summary>
    /// Starts below zero so the first main-phase update writes the text at once.
    /// </summary>
    private float m_UpdateTimer = -1f;

    private void Start()
    {
        // must do update event in start!!! because this object was disabled at first (invasion page)
        if (m_Event != null)
            OnUpdate();
    }

    protected override void OnUpdate()
    {
        if (m_Event.schedule.state != ScheduleState.MainPhase)
            return;

        // Unscaled time keeps the countdown going while Time.timeScale is 0.
        m_UpdateTimer -= Time.unscaledDeltaTime;
        if (m_UpdateTimer < 0f)
        {
            m_UpdateTimer = 1f;
            GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(m_Event);
            if (phase == null)
                m_PhaseTimer.text = Str.EMPTY;
            else
            {
                string timerStr = m_Event.IsCurrentPhaseComplete(phase) && !Str.IsEmpty(m_Event.phaseCompleteTimerLoc) ? m_Event.phaseCompleteTimerLoc : m_Event.phaseTimerLoc;
                // If the chosen text key is empty, the label keeps its previous text.
                if (!Str.IsEmpty(timerStr))
                    m_PhaseTimer.text = LocUtil.Localize(timerStr, TimeStringConverter.SecToString(GSInvasionEventPhase.TimeLeft(m_Event), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
        }
    }
}
