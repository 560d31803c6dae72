using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The alerts behind the badges (NotificationHandler): each is an associated ID (a unit, a quest, a
/// mail, a shop tab...) with a type, a category and a quantity. Alerts live for the session; one
/// cleared is raised again when its source still has it (an unread mail, a reward waiting).
/// </summary>
public class AlertManager : MonoBehaviour
{
    public enum AlertType
    {
        New,
        ActionAvailable,
        NewGuildGift = 19,
        GuildChestReady = 20
    }

    public enum AlertCategory
    {
        Hero,
        Awaken,
        Pet,
        DailyQ,
        AchievementQ,
        DailyGoal,
        Achievement,
        VillageCategory,
        VillageAchievements,
        Mail,
        ShopEventItems,
        Pvp,
        GuildGifts,
        GuildChatMessage,
        GuildJoined,
        GuildChest,
        ProgressionEvent,
        DraftDungeon
    }

    public enum AvailableActions
    {
        RedeemGuildGifts = 19
    }

    public const int NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE = 101;
    public const int NOTIFICATION_ID_FOR_GUILD_JOINED = 102;

    public class Alert
    {
        /// <summary>
        /// The ID of a category's own badge (e.g. the shop button, StoreCategory.none).
        /// </summary>
        public const int DEFAULT_ASSOCIATED_ID = 0;
        public const int DEFAULT_UNIQUE_ID = 0;
        public const int DEFAULT_QUANTITY = 1;

        public int associatedID;
        public int uniqueID;
        public int quantity;
        public AlertType type;
        public AlertCategory category;

        public bool Matches(int id, AlertType alertType, AlertCategory alertCategory)
        {
            return associatedID == id && type == alertType && category == alertCategory;
        }
    }

    static readonly List<Alert> s_Alerts = new List<Alert>();
    static AlertManager s_Instance;

    public static AlertManager Get()
    {
        if (s_Instance == null)
        {
            s_Instance = FindObjectOfType<AlertManager>();
            if (s_Instance == null)
            {
                s_Instance = new GameObject("AlertManager").AddComponent<AlertManager>();
                DontDestroyOnLoad(s_Instance.gameObject);
            }
        }
        return s_Instance;
    }

    public static void Notify(int associatedID, AlertType type, AlertCategory category)
    {
        Notify(associatedID, Alert.DEFAULT_UNIQUE_ID, Alert.DEFAULT_QUANTITY, type, category);
    }

    public static void Notify(int associatedID, int quantity, AlertType type, AlertCategory category)
    {
        Notify(associatedID, Alert.DEFAULT_UNIQUE_ID, quantity, type, category);
    }

    /// <summary>
    /// Raises the alert, or sets its quantity when it is up; a quantity of 0 or less takes it down.
    /// </summary>
    public static void Notify(int associatedID, int uniqueID, int quantity, AlertType type, AlertCategory category)
    {
        Alert alert = s_Alerts.Find(a => a.uniqueID == uniqueID && a.Matches(associatedID, type, category));
        if (quantity <= 0)
        {
            s_Alerts.Remove(alert);
            return;
        }
        if (alert == null)
        {
            alert = new Alert { associatedID = associatedID, uniqueID = uniqueID, type = type, category = category };
            s_Alerts.Add(alert);
        }
        alert.quantity = quantity;
    }

    public static void Unnotify(int associatedID, AlertType type, AlertCategory category)
    {
        s_Alerts.RemoveAll(a => a.Matches(associatedID, type, category));
    }

    public bool HasNotification(int associatedID, AlertType type, AlertCategory category)
    {
        return s_Alerts.Exists(a => a.Matches(associatedID, type, category));
    }

    /// <summary>
    /// Takes the alert down. markSeen tells that the player has seen what it told of; whether it is
    /// raised again is its source's to say (MailManager raises one for each mail still unread).
    /// </summary>
    public void ClearNotification(int associatedID, AlertType type, AlertCategory category, bool markSeen = false)
    {
        Unnotify(associatedID, type, category);
    }

    public void ClearNotifications(AlertType type, AlertCategory category, bool markSeen = false)
    {
        foreach (Alert alert in s_Alerts.FindAll(a => a.type == type && a.category == category))
        {
            ClearNotification(alert.associatedID, type, category, markSeen);
        }
    }

    /// <summary>
    /// A new set of daily heroes (a new reset time) is new on the deals tab and the shop button.
    /// </summary>
    public static void UpdateDailyHeroNotifications()
    {
        DailyShopHero daily = BlitzHelper.currentUser.dailyShopHero;
        if (daily == null)
        {
            return;
        }
        string key = "AlertManager_DailyHeroReset";
        if (PlayerPrefs.GetString(key) != daily.resetTS.ToString())
        {
            PlayerPrefs.SetString(key, daily.resetTS.ToString());
            Notify((int)menu_Shop.StoreCategory.deals, AlertType.New, AlertCategory.ShopEventItems);
            Notify(Alert.DEFAULT_ASSOCIATED_ID, AlertType.New, AlertCategory.ShopEventItems);
        }
    }

    /// <summary>
    /// A running store event with something to buy is new on its tab and the shop button.
    /// </summary>
    public static void UpdateStoreEventNotifications()
    {
        foreach (StoreEvent storeEvent in GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>())
        {
            if (storeEvent.BadgeVisible())
            {
                Notify((int)storeEvent.storeCategory, AlertType.New, AlertCategory.ShopEventItems);
                Notify(Alert.DEFAULT_ASSOCIATED_ID, AlertType.New, AlertCategory.ShopEventItems);
            }
        }
    }

    /// <summary>
    /// Each unit that can rank up or awaken now has that action available.
    /// </summary>
    public static void UpdateUpgradeNotifications()
    {
        if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.units == null)
        {
            return;
        }
        foreach (Character unit in BlitzHelper.currentUser.units.Values)
        {
            Notify(unit.unitID, unit.canRankUp ? 1 : 0, AlertType.ActionAvailable, AlertCategory.Hero);
            Notify(unit.unitID, unit.canAwaken ? 1 : 0, AlertType.ActionAvailable, AlertCategory.Awaken);
        }
    }

    public static void UpdateEventNotifications()
    {
        foreach (ISchedulable schedulable in GSSchedule.GetSchedulablesForCurrentDate())
        {
            schedulable.UpdateNotifications();
        }
    }

    /// <summary>
    /// A floor reward or last week's reward waiting in the draft dungeon.
    /// </summary>
    public static void UpdateDraftDungeonNotifications()
    {
        DraftDungeonManager dungeon = DraftDungeonManager.Instance;
        bool available = dungeon.IsRewardAvailable() || dungeon.IsLastWeeksRewardAvailable();
        Notify(Alert.DEFAULT_ASSOCIATED_ID, available ? 1 : 0, AlertType.ActionAvailable, AlertCategory.DraftDungeon);
    }
}
