/*
 * Schedules the game's local reminders from static notification data and the player's state. Init
 * loads timing limits from server properties, then adds a NotificationQueue and a
 * PushNotifications component and hands the queue PrepNotifications as a callback. Each step in
 * PrepNotifications checks player state and, for most steps, a cooldown stamp in PlayerPrefs
 * before calling QueueNotification. QueueNotification looks up the notification, settles clashes
 * with already-queued entries by priority, moves non-exempt delays out of quiet hours, picks a
 * badge count and passes the result to the queue. GetProperties runs lazily, so the limits are
 * loaded before the first delay is adjusted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using ca.melvario.localnotifications;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Until Init has run, m_NotificationQueue is null and QueueNotification queues nothing.
/// </summary>
public class NotificationManager : Singleton<NotificationManager> 
{
    /// <summary>
    /// Keys are battle ids; DaysInactiveNotifications uses the entry for a battle the player has
    /// not won yet, with key 0 as the fallback when no other key qualifies.
    /// </summary>
    static readonly Dictionary<int, NotificationType> INACTIVE_NOTIFICATIONS = new Dictionary<int, NotificationType>
    {
        { 0, NotificationType.Inactive01 },
        { 107, NotificationType.Inactive02 },
        { 207, NotificationType.Inactive03 }
    };
    private const string NOTIFICATION_COLOR = "#7D49FFFF"; //notification color

    public static readonly string NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY = "minimum notification period"; // minimum number of hours between notification - device to device
    public static readonly string NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY = "notification restriction start hour"; // hour at which to stop sending notifications (0-23)
    public static readonly string NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY = "notification restriction end hour"; // hour to resume sending notification (0-23)
    public static readonly string NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY = "minimum time between notifications in seconds"; // min time between notifications in seconds

    /// <summary>
    /// Stays -1 until GetProperties runs, and GetProperties runs before any delay is adjusted.
    /// </summary>
    int m_RestrictionStart = -1;  //hour to stop sending notifications
    int m_RestrictionEnd = -1; //hour to resume sending notificatins
    /// <summary>
    /// In seconds: a new delay that lands within this window after an already-queued entry counts
    /// as a clash in CheckNotificationGap.
    /// </summary>
    int m_NotificationGap = -1; //time between notification - server check

    NotificationQueue m_NotificationQueue;
    PushNotifications m_PushNotification;
    bool m_IsInited;
         
    bool m_GotProperties;

    bool m_ShowLogs;//if true Debug.Log the notification

    /// <summary>
    /// These types skip CheckRestrictedTime, so they can fire during quiet hours.
    /// </summary>
    private static readonly HashSet<NotificationType> TIME_RESTRICTION_EXCEPTIONS = new HashSet<NotificationType>
    {
        NotificationType.LeaveAppWithUnclaimedGoals,
        NotificationType.LeaveAppWithKeys
    };

    /// <summary> 
    /// initialize the class. Call all function needed to send notification go here.
    /// </summary>
    public void Init()
    {
        // Properties load once; the same guard in QueueNotification covers calls made before Init.
        if (!m_GotProperties)
        {
            GetProperties();
        }

        // Keeps a second Init call from adding a second pair of components to the same GameObject.
        if (!m_IsInited)
        {
            m_IsInited = true;
            m_NotificationQueue = gameObject.AddComponent<NotificationQueue>();
            m_PushNotification = gameObject.AddComponent<PushNotifications>();

            if (m_NotificationQueue != null)
            { 
                // PrepNotifications is handed over as a callback; this method does not call it
                // itself.
                m_NotificationQueue.Init((Color32)ColorConstants.FromHex(NOTIFICATION_COLOR), m_ShowLogs, PrepNotifications); //add local notification
            }

            if (m_PushNotification != null)
            { 
                m_PushNotification.Init(m_ShowLogs);
            }
        }
    }

    /// <summary>
    /// Get the properties and set interal variables
    /// </summary>
    void GetProperties()
    {
        // Any value above 0 turns logging on, and Init passes the flag to both components.
        m_ShowLogs = GSDebugProperties.ByIdAsInt("NotificationLogs") > 0;
        m_RestrictionEnd = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY);
        m_RestrictionStart = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY);
        m_NotificationGap = GSProperties.ByIdAsInt(NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY);
        m_GotProperties = true;
    }


    public void QueueNotification(string id, float delay)
    {
        if (!m_GotProperties)
        {
            GetProperties();
        }

        bool isLocalNotif = true; //pushnotif is off.. change to false if you want to re-enable it
        // If the id has no static entry, notification is null and nothing is queued on the local
        // path.
        GSNotifications notification = GSStaticData<GSNotifications>.ByID(id);
        if (m_NotificationQueue && isLocalNotif)
        {
            if (notification != null)
            {
                // The gap check can return -1 when a higher-priority entry already holds the
                // window. Because -1 fails the delay > 0 test, the quiet-hour step is skipped and
                // -1 reaches the queue unchanged.
                delay = CheckNotificationGap(id, delay);

                //if the type of notification isn't in the exception list and the delay is valid, check if we're allowed to schedule notifications at the delay time
                if (!TIME_RESTRICTION_EXCEPTIONS.Contains(notification.type) && delay > 0f)
                {
                    // push a notification further down the pipe due to bedtime hour settings
                    delay = CheckRestrictedTime(delay);
                }

                int badgeCount = 0;
                // LeaveAppWithKeys shows the player's current summon key count as its badge. Every
                // other type uses the fixed badge count from its static data.
                switch (notification.type)
                {
                    case NotificationType.LeaveAppWithKeys:
                        badgeCount = BlitzHelper.currentUser.GetItemCategoryCount((int) ItemCategories.SummonKeys); break;
                    default:
                        badgeCount = notification.badges; break;
                }

                m_NotificationQueue.QueueNotification( id, notification.localizedHeaderText, notification.localizedDisplayText, delay, badgeCount);
            }
        }
        else if (m_PushNotification != null && !isLocalNotif)
        {
            //notification is for push notification
            m_PushNotification.ScheduleNotification(notification.type, notification.localizedDisplayText, notification.image, (int)delay);
        }
    }

    /// <summary>
    /// Compares the new delay with each queued entry. When they clash, the entry with higher
    /// priority keeps its slot. For example, take gap 3600 and a queued entry at delay 1000. A new
    /// delay of 2000 lies between 1000 and 4600, so it clashes. If the queued entry's priority is 5
    /// and the new one's is 3, the new one gets -1. Otherwise the queued entry is re-queued at 2000
    /// + 3600 = 5600.
    /// </summary>
    private float CheckNotificationGap(string id, float delay, bool reschedule=false)
    {
        foreach (KeyValuePair<string, NotificationQueue.QueuedNotificationEntry> queueEntry in m_NotificationQueue.QueuedNotifications())
        {
            // Only a delay strictly after a queued entry, and less than m_NotificationGap past it,
            // counts as a clash. A new delay earlier than a queued entry is not compared with that
            // entry.
            if (delay > queueEntry.Value.delay && delay < queueEntry.Value.delay + m_NotificationGap)
            {
                //notification existed in the time range
                GSNotifications compareToNotif = GSStaticData<GSNotifications>.ByID(queueEntry.Key);
                GSNotifications notificationToAdd = GSStaticData<GSNotifications>.ByID(id);

                // Ties go to the new notification: when priorities are equal, the queued entry is
                // the one that moves.
                if (compareToNotif.priority > notificationToAdd.priority)
                {
                    // The second pass rescans from the start with the same delay. It returns -1 at
                    // the first higher-priority clash it meets, so the new notification is dropped
                    // rather than moved later.
                    if (reschedule)
                        return -1f;
                    else
                        return CheckNotificationGap(id, delay, true);
                }
                else
                {
                    // Re-queuing through QueueNotification runs the gap and quiet-hour checks
                    // again for the moved entry, so a displaced notification can in turn displace
                    // the next one.
                    QueueNotification(queueEntry.Key, delay + m_NotificationGap);
                }
            }
        }

        return delay;
    }

    /// <summary>
    /// Moves a delay out of quiet hours. Hours before m_RestrictionEnd are pushed forward to that
    /// hour, for example a 03:xx time with end hour 8 gains 5 hours. Hours at or after
    /// m_RestrictionStart are pulled back to the second before the start hour, for example 23:40:00
    /// with start 22 loses 1h40m1s, or, when that is not ahead of now, pushed forward to the end
    /// hour of the next morning. It uses local device time.
    /// </summary>
    private float CheckRestrictedTime(float delay)
    {
        float newDelay = delay;
        DateTime now = DateTime.Now;
        DateTime notifTime = now.AddSeconds(delay);

        // Minutes and seconds are kept when a time is moved forward, so 03:20 with end hour 8
        // becomes 08:20.
        if (notifTime.Hour < m_RestrictionEnd)
            newDelay += (m_RestrictionEnd - notifTime.Hour) * 3600;
        else if (m_RestrictionStart <= notifTime.Hour)
        {
            // Example of the fallback: now 22:30, delay 600, start 22, end 8. Then notifTime is
            // 22:40 and newDelay is 600 − 0 − 2401 < 0. The delay therefore becomes 600 + (24 − 22
            // + 8) × 3600 = 36600, which is 08:40 the next morning.
            newDelay -= (notifTime.Hour - m_RestrictionStart) * 3600;
            // The extra second puts the result in the last second before the start hour rather
            // than on it.
            newDelay -= notifTime.Minute * 60 + notifTime.Second + 1;
            // When quiet hours have already begun, the time moves on to the end hour instead.
            if (newDelay <= 0f)
                newDelay = delay + (24 - notifTime.Hour + m_RestrictionEnd) * 3600;
        }

        return newDelay;
    }

    public void CancelNotification(string id)
    {
        if (m_NotificationQueue)
        {
            m_NotificationQueue.CancelNotification(id);
        }
    }

    public Dictionary<string, NotificationQueue.QueuedNotificationEntry> QueuedNotifications()
    {
        if (m_NotificationQueue)
        {
            return m_NotificationQueue.QueuedNotifications();
        }

        // Before Init this returns an empty dictionary, so callers can always enumerate the
        // result.
        return new Dictionary<string, NotificationQueue.QueuedNotificationEntry>();
    }
    public void SetupDailyRewardNotification()
    {
        // Only the first DailyRewardReady entry whose index equals the claimed-day count is
        // queued. GetSecsTillNextDailyReward returns -10 when no daily reward is cached, and a
        // negative delay skips the quiet-hour step.
        List<string> ids = GSNotifications.GetAllOfType(NotificationType.DailyRewardReady);
        int daysClaimed = ResetTimerManager.DaysClaimed();
        for(int i = 0; i < ids.Count; i++)
        {
            GSNotifications notif = GSStaticData<GSNotifications>.ByID(ids[i]);
            if (notif.index == daysClaimed)
            {
                QueueNotification(notif.id, ResetTimerManager.GetSecsTillNextDailyReward());
                break;
            }
        }
    }

    public void SetupBrawlOver()
    {
        List<string> ids = GSNotifications.GetAllOfType(NotificationType.BrawlOver);
        int daysClaimed = ResetTimerManager.DaysClaimed();
        for (int i = 0; i < ids.Count; i++)
        {
            GSNotifications notif = GSStaticData<GSNotifications>.ByID(ids[i]);
            // The current brawl tier picks the entry; the seconds until the brawl ends are
            // truncated to whole seconds for the delay.
            if (BrawlManager.Instance.GetBrawlCache().tier == notif.index)
            {
                QueueNotification(notif.id, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd);
                break;
            }
        }
    }

    /// <summary>
    /// Order matters: each step queues entries that the later steps are gap-checked against.
    /// </summary>
    public void PrepNotifications()
    {
        LootTokenNotification();
        DaysInactiveNotifications();
        LeaveAppWithSummonKeys();
        LeaveAppWithUnclaimedGoals();
        DailyGoalExpireWarning();
        MysteryLetter();
        QuestComplete();
        BrawlEnding();
    }

    private void LootTokenNotification()
    {
        float secsUntilNextLootToken = QuickLootStaminaManager.Instance.GetSecondsUntilFullQuickLootStam();
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("StaminaFullGeneric");
        // Queued only while stamina is not yet full, with a delay equal to the seconds until it
        // fills.
        if (QuickLootStaminaManager.Instance != null && QuickLootStaminaManager.Instance.GetSecondsUntilFullQuickLootStam() > 0f)
        {
            QueueNotification(notif.id, secsUntilNextLootToken);
            }
        }

    private void DaysInactiveNotifications()
    {
        if(BlitzHelper.currentUser != null)
        {
            //find the first battle not yet won by the player.
            int battleID = 0;
            // battleID stays 0, which selects Inactive01, when every nonzero key's battle is
            // either missing from BattleDB or already won.
            foreach (int b in INACTIVE_NOTIFICATIONS.Keys)
            {
                if (b != 0 && BattleDB.s_Battles.ContainsKey(b) && !BlitzHelper.currentUser.keys.ContainsKey(BattleDB.s_Battles[b].winKey))
                {
                    battleID = b;
                    break;
                }
            }

            // Every notification of the chosen type is queued, each with its own delaySeconds.
            // Each one goes through the gap check against the ones queued before it.
            List<string> notificationIDs = GSNotifications.GetAllOfType(INACTIVE_NOTIFICATIONS[battleID]);
            if (notificationIDs != null)
            {
                for (int i = 0; i < notificationIDs.Count; i++)
                {
                    GSNotifications notif = GSStaticData<GSNotifications>.ByID(notificationIDs[i]);
                    QueueNotification(notif.id, notif.delaySeconds);
                }
            }
        }
    }

    private void LeaveAppWithSummonKeys()
    {
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
        // Each reminder keeps the DateTime ticks of its last queueing under its id; "0" means never.
        DateTime lastCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(notif.id, "0")));

        if (BlitzHelper.currentUser != null)
        {
            if (BlitzHelper.currentUser.GetItemCategoryCount((int)ItemCategories.SummonKeys) > 0)
            {
                // A stored "0" parses to DateTime.MinValue, so the first run always passes. With
                // cooldown 86400 and a stamp 10 hours old, the stamp is later than now minus 24
                // hours and nothing is queued. A negative cooldown queues every time.
                if (lastCooldown < DateTime.Now.AddSeconds(notif.cooldown * -1) || notif.cooldown < 0)
                {
                    QueueNotification(notif.id, notif.delaySeconds);
                    // The stamp is written under the same key it was read from, which restarts the
                    // cooldown.
                    PlayerPrefs.SetString("LeftAppWithKeys", DateTime.Now.Ticks.ToString());
                }
            }
        }
    }

    private void LeaveAppWithUnclaimedGoals()
    {
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("LeftAppWithUnclaimedGoals");
        DateTime lastCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(notif.id, "0")));

        if (BlitzHelper.currentUser != null)
        {
            if ((lastCooldown < DateTime.Now.AddSeconds(notif.cooldown * -1) || notif.cooldown < 0) && BlitzHelper.currentUser.activeQuests != null)
            {
                for(int i  = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++)
                {
                    // Any one quest at full progress is enough; the break queues the reminder only
                    // once.
                    if (BlitzHelper.currentUser.activeQuests[i].progress >= 1.0f)
                    {
                        QueueNotification(notif.id, notif.delaySeconds);
                        PlayerPrefs.SetString("LeftAppWithUnclaimedGoals", DateTime.Now.Ticks.ToString());
                        break;
                    }
                }
            }
        }
    }

    private void DailyGoalExpireWarning()
    {
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("DailyGoalsExpiring");
        DateTime lastCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(notif.id, "0")));
        float expireTime = -1f;

        if (BlitzHelper.currentUser != null)
        {
            if (lastCooldown < DateTime.Now.AddSeconds(notif.cooldown * -1) || notif.cooldown < 0)
            {
                if (DBTimeHelper.initialized &&  BlitzHelper.currentUser.activeQuests != null && BlitzHelper.currentUser.activeQuests.Length > 0)
                {
                    foreach (ActiveQuest activeQuest in BlitzHelper.currentUser.activeQuests)
                    {
                        float secsUntilDailyGoalExpire = DBTimeHelper.SecondsUntilTimestamp(activeQuest.expireTs);
                        // 604800 seconds is seven days. Quests that have already expired or end
                        // more than a week out are ignored, and expireTime keeps the soonest
                        // remaining expiry.
                        if (secsUntilDailyGoalExpire > 0f && secsUntilDailyGoalExpire < 604800f
                            && (expireTime < 0f || secsUntilDailyGoalExpire < expireTime))
                        {
                            expireTime = (int)secsUntilDailyGoalExpire;
                        }
                    }
                    if (expireTime > 0f)
                    {
                        // expireTime only decides whether to queue; the delay comes from
                        // notif.delaySeconds.
                        QueueNotification(notif.id, notif.delaySeconds);
                        PlayerPrefs.SetString("DailyGoalsExpiring", DateTime.Now.Ticks.ToString());
                    }
                }
            }
        }
    }

    private void MysteryLetter()
    {
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("MysteriousLetterUnread");
        DateTime lastCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(notif.id, "0")));

        // This reminder also requires the player to hold at least one summon key.
        if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetItemCategoryCount((int)ItemCategories.SummonKeys) > 0)
        {
            if (lastCooldown < DateTime.Now.AddSeconds(notif.cooldown * -1) || notif.cooldown < 0)
            {
                List<Mail> mailList = MailManager.GetMail();

                if (mailList == null)
                {
                    return;
                }

                bool hasMystLetter = false;
                for (int i = 0; i < mailList.Count; i++)
                {
                    // A letter counts as unread while readTS is 0 or below.
                    if (mailList[i].mailID == Mail.MYSTERIOUS_LETTER_ID && mailList[i].readTS <= 0)
                    {
                        hasMystLetter = true;
                    }
                }

                if (hasMystLetter)
                {
                    // creationTimestamp is Unix seconds. The reminder fires when the first 24
                    // hours after account creation run out. For example, an account created 20
                    // hours ago gives 86400 − 72000 = 14400, a 4-hour delay.
                    DateTime creationTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
                    int secondsSinceCreation = Mathf.FloorToInt((float)(DBTimeHelper.GetCurrentDBDateTime() - creationTime).TotalSeconds);
                    if (secondsSinceCreation < (24 * 60 * 60))
                    {
                        QueueNotification(notif.id, ((24 * 60 * 60) - secondsSinceCreation));
                        PlayerPrefs.SetString("MysteriousLetterUnread", DateTime.Now.Ticks.ToString());
                    }
                }
            }
        }
    }

    private void QuestComplete()
    {
        // Uses the LeftAppWithKeys entry and its PlayerPrefs stamp, the same as
        // LeaveAppWithSummonKeys, so queuing either one restarts the cooldown for both.
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
        DateTime lastCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(notif.id, "0")));

        if (BlitzHelper.currentUser != null)
        {
            if (lastCooldown < DateTime.Now.AddSeconds(notif.cooldown * -1) || notif.cooldown < 0)
            {
                if (SideQuestManager.Instance != null && SideQuestManager.Instance.userSideQuests != null)
                {
                    // Only the side quest that ends first is considered. If it has already ended,
                    // questEndTS is 0 or below and nothing is queued, even when other quests are
                    // still running.
                    ServerObjects.UserSideQuest sideQuest = SideQuestManager.Instance.userSideQuests.OrderBy(x => x.endTS).FirstOrDefault();
                    int questEndTS = sideQuest != null ? sideQuest.endTS - (int)DBTimeHelper.GetCurrentDBTimestamp() : 0;

                    if (questEndTS > 0)
                    {
                        QueueNotification(notif.id, questEndTS);
                        PlayerPrefs.SetString("LeftAppWithKeys", DateTime.Now.Ticks.ToString());
                    }
                }
            }
        }
    }

    private void BrawlEnding()
    {
        GSNotifications notif = GSStaticData<GSNotifications>.ByID("BrawlWillEnd");
        DateTime lastCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(notif.id, "0")));

        if (BlitzHelper.currentUser != null)
        {
            if (lastCooldown < DateTime.Now.AddSeconds(notif.cooldown * -1) || notif.cooldown < 0)
            {
                // The player's level must be strictly above the pvp unlock level.
                if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pvp") && BrawlManager.Instance != null && BrawlManager.Instance.GetBrawlCache() != null)
                {
                    //check if the user has entered brawl
                    int matchkeyCount = 0;
                    for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; i++)
                    {
                        if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[i]))
                        {
                            matchkeyCount++;
                        }
                    }

                    // Requires every placement matchkey to be held; with an empty key list the
                    // check passes.
                    if (matchkeyCount >= PvpDB.s_PlacementMatchkeys.Length)
                    {
                        QueueNotification(notif.id, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd);
                        PlayerPrefs.SetString("BrawlWillEnd", DateTime.Now.Ticks.ToString());
                    }
                }
            }
        }
    }
}
