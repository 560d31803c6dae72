/*
 * A HUD badge that one prefab serves in three ways: as a scheduled event, as a quest tracker or as
 * a brawl tracker. Each static factory loads and clones the prefab from Resources, records the
 * BadgeType and switches the name, bar text, progress bar and banner parts on or off.
 * ButtonPressed plays a button sound and then sends the tap on according to that BadgeType. Only
 * the schedulable factory sets m_Data, so only those badges refresh their bar text each frame in
 * Update.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;

public class listItem_TrackerBadge : MonoBehaviour
{
    /// <summary>
    /// NONE is the default value, and tapping a badge still set to it only logs an error.
    /// </summary>
    public enum BadgeType
    {
        NONE,
        trackEvent,
        trackQuest,
        trackBrawl
    }

    [SerializeField] private Text m_TxtName = null;
    [SerializeField] private Text m_BarText = null;
    [SerializeField] private SpriteSwapper m_Img = null;
    [SerializeField] private Image m_ProgressBar = null;
    [SerializeField] private GameObject m_ProgressBg = null;
    [SerializeField] private NotificationHandler m_Notification = null;
    [SerializeField] private Image m_Banner = null;
    [SerializeField] private Text m_BannerText = null;

    private BadgeType m_BadgeType;
    private ISchedulable m_Data;
    /// <summary>
    /// Starts null, so the first Update writes the bar text again even when it already matches the
    /// schedule.
    /// </summary>
    private string m_LastBarText;

    public static listItem_TrackerBadge InstantiateAsSchedulable(ISchedulable e)
    {
        var go = Object.Instantiate(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
        go.m_BadgeType = listItem_TrackerBadge.BadgeType.trackEvent;
        go.m_Data = e;
        go.m_Img.SetSprite(e.schedule.hudIcon);
        go.m_BarText.text = e.schedule.iconText;
        go.m_BarText.gameObject.SetActive(true);
        go.m_TxtName.gameObject.SetActive(false);
        go.m_ProgressBg.SetActive(false);

        // IsDefined is given a string here, so it checks the enum member names. This makes the
        // Parse below safe from throwing. When the event type has no matching alert category, no
        // notification category or ID is attached.
        if (System.Enum.IsDefined(typeof(AlertManager.AlertCategory), e.schedule.event_type.ToString()))
        {
            var alertCategory = (AlertManager.AlertCategory)System.Enum.Parse(typeof(AlertManager.AlertCategory), e.schedule.event_type.ToString());
            NotificationHandler.SetAssociatedCategory(go.gameObject, alertCategory);
            // The notification ID is an int hash of the schedule item's string ID.
            NotificationHandler.SetAssociatedID(go.gameObject, Animator.StringToHash(e.schedule.scheduleItemID));
        }

        // The banner appears only when the schedule has a localization key; its colour comes from
        // the schedule's hex string.
        var showBanner = !string.IsNullOrEmpty(e.schedule.badgeLoc);
        go.m_Banner.gameObject.SetActive(showBanner);
        if (showBanner)
        {
            go.m_Banner.color = ColorConstants.FromHex(e.schedule.badgeColor);
            go.m_BannerText.text = LocUtil.Localize(e.schedule.badgeLoc);
        }

        return go;
    }

    public static listItem_TrackerBadge InstantiateAsQuestTracker(ActiveQuest aq)
    {
        var go = Object.Instantiate(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
        go.m_BadgeType = listItem_TrackerBadge.BadgeType.trackQuest;
        // The quest's short name is written but left hidden. Only the icon and the progress bar
        // are shown.
        go.m_TxtName.text = QuestDB.GetDataForActiveQuest(aq).localizedSmallName;
        go.m_TxtName.gameObject.SetActive(false);
        go.m_BarText.gameObject.SetActive(false);
        go.m_ProgressBg.SetActive(true);
        // Image.fillAmount holds values from 0 to 1, so the progress fills the bar in that range.
        go.m_ProgressBar.fillAmount = aq.progress;
        go.m_Img.SetSprite(QuestDB.GetDataForActiveQuest(aq).icon);
        go.m_Banner.gameObject.SetActive(false);
        return go;
    }

    public static listItem_TrackerBadge InstantiateAsBrawlTracker(Brawl brawl)
    {
        var go = Object.Instantiate(Resources.Load<listItem_TrackerBadge>("UI/ListItems/listItem_TrackerBadge"));
        go.m_BadgeType = listItem_TrackerBadge.BadgeType.trackBrawl;
        go.m_TxtName.gameObject.SetActive(false);
        go.m_BarText.gameObject.SetActive(false);
        go.m_ProgressBg.SetActive(false);
        go.m_Banner.gameObject.SetActive(true);
        // The icon sprite name is read from a GSProperties entry, while the banner text is a fixed
        // string.
        go.m_Img.SetSprite(GSProperties.ByIdAsString("big brawl hud badge"));
        go.m_BannerText.text = "BRAWL";
        return go;
    }

    public void ButtonPressed()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        switch (m_BadgeType)
        {
            case BadgeType.trackQuest:
                VillageManager.Instance.OpenMenu<menu_DailyGoalsAndAchievements>(VillageManager.MenuType.Menu_DailyQuests, (menu) => {
                    menu.Setup();
                });
                break;
            case BadgeType.trackEvent:
                EventButtonPressed();
                break;
            case BadgeType.trackBrawl:
                OpenBrawlMenu();
                break;
            default:
                Debug.LogError("Unsupported badge type tapped: "+m_BadgeType.ToString());
                break;
        }
    }

    private void EventButtonPressed()
    {       
        // Event badges hand the tap to the schedulable itself rather than opening a menu here.
        m_Data.BadgeClicked();
    }

    private void OpenBrawlMenu()
    {
        VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu) => {
            menu.Setup();
            menu.ShowSeasonRewards();
        });
    }

    /// <summary>
    /// Polls the schedule's icon text every frame and writes to the Text only when the string has
    /// changed.
    /// </summary>
    private void Update()
    {
        if (m_Data != null)
        {
            ISchedulable schedulable = m_Data;
            string displayText = schedulable.schedule.iconText;
            // Update badge text when we should
            if (displayText != m_LastBarText)
            {
                m_BarText.text = displayText;
                m_LastBarText = displayText;
            }
        }
    }
}
