/*
 * Refreshes an invasion event's action button label and optional image, at most once per second.
 * It does so only in the event's main phase, while a current phase exists and isn't complete.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class InvasionActionButtonLink : EventLinkBase<InvasionEvent>
{
    [SerializeField]
    private Text m_ActionButtonText;
    [SerializeField]
    private SpriteSwapper m_ActionButtonImage;
    /// <summary>
    /// Starts below zero so the first qualifying update refreshes at once.
    /// </summary>
    private float m_Timer = -1f;

    protected override void OnUpdate()
    {
        m_Timer -= Time.deltaTime;
        // The timer is reset only after a refresh, so while the checks below fail it retries every
        // frame.
        if (m_Timer > 0f)
            return;

        if (m_Event.schedule.state != ScheduleState.MainPhase)
            return;

        GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase(m_Event);
        if (phase == null || m_Event.IsCurrentPhaseComplete(phase))
            return;

        m_Timer = 1; // refresh once per second
        m_ActionButtonText.text = LocUtil.Localize(m_Event.phaseActionButtonLoc); // refresh after 1 seconds.

        if (m_ActionButtonImage != null)
        {
            // An empty image name hides the image; otherwise the sprite is set and shown.
            if (Str.IsEmpty(m_Event.ActionButtonImage))
                m_ActionButtonImage.gameObject.SetActive(false);
            else
            {
                m_ActionButtonImage.SetSprite(m_Event.ActionButtonImage);
                m_ActionButtonImage.gameObject.SetActive(true);
            }
        }
    }
}
