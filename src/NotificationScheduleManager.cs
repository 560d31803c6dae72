/*
 * Holds private static data: a battle-id to inactivity-notification map matching
 * NotificationManager's, and a prefs key with a repeat limit of 1 for each of the two leave-app
 * reminders.
 */
using System.Collections.Generic;
using DB;

public static class NotificationScheduleManager
{
    static readonly Dictionary<int, NotificationType> INACTIVE_NOTIFICATIONS = new Dictionary<int, NotificationType>
    {
        { 0, NotificationType.Inactive01 },
        { 107, NotificationType.Inactive02 },
        { 207, NotificationType.Inactive03 }
    };

    private const string leaveAppWithKeysRepeatLimitPrefKey = "leaveAppWithKeysRepeatLimit";
    private const int leaveAppWithKeysRepeatLimit = 1;
    private const string leaveAppWithUnclaimedGoalsRepeatLimitPrefKey = "leaveAppWithUnclaimedGoalsRepeatLimit";
    private const int leaveAppWithUnclaimedGoalsRepeatLimit = 1;
}
