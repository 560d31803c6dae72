using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The village's list of event badges: one badge per running scheduled event that the player may
/// see, in schedule priority order, showing the event's HUD icon and text; tapping it runs the
/// event's BadgeClicked. The list is rebuilt on UpdateBadges and every second once tracking starts.
/// </summary>
public class TrackingBadgeListController : MonoBehaviour
{
    private const float REFRESH_INTERVAL = 1f;

    [SerializeField] private Button m_BadgeTemplate;

    private readonly List<Button> m_Badges = new List<Button>();
    private bool m_ReadyToTrack;
    private float m_RefreshTimer;

    /// <summary>
    /// An event is shown to players at or above its minimum level.
    /// </summary>
    public static bool SchedulableIsValid(ISchedulable schedulable)
    {
        return schedulable != null && schedulable.schedule != null && BlitzHelper.currentUser != null
            && BlitzHelper.currentUser.GetLevel() >= schedulable.schedule.minPlayerLevel;
    }

    public void SetReadyToTrack()
    {
        m_ReadyToTrack = true;
        UpdateBadges();
    }

    public void UpdateBadges()
    {
        if (!m_ReadyToTrack)
        {
            return;
        }
        m_RefreshTimer = REFRESH_INTERVAL;
        List<ISchedulable> shown = GSSchedule.GetSchedulablesForCurrentDate().Where(SchedulableIsValid).Where(x => x.BadgeVisible()).OrderBy(x => x.schedule.priority).ToList();
        m_BadgeTemplate.gameObject.SetActive(false);
        while (m_Badges.Count < shown.Count)
        {
            m_Badges.Add(Instantiate(m_BadgeTemplate, m_BadgeTemplate.transform.parent, false));
        }
        for (int i = 0; i < m_Badges.Count; i++)
        {
            Button badge = m_Badges[i];
            badge.onClick.RemoveAllListeners();
            badge.gameObject.SetActive(i < shown.Count);
            if (i >= shown.Count)
            {
                continue;
            }
            ISchedulable schedulable = shown[i];
            badge.onClick.AddListener(schedulable.BadgeClicked);
            badge.GetComponent<SpriteSwapper>().SetSprite(schedulable.schedule.hudIcon);
            Text label = badge.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = LocUtil.Localize(schedulable.schedule.iconText);
            }
        }
    }

    private void Update()
    {
        if (!m_ReadyToTrack)
        {
            return;
        }
        m_RefreshTimer -= Time.unscaledDeltaTime;
        if (m_RefreshTimer <= 0f)
        {
            UpdateBadges();
        }
    }
}
