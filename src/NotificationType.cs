/// <summary>
/// Kinds of local reminder (GSNotifications.type).
/// </summary>
public enum NotificationType
{
    DailyRewardReady,
    BrawlOver,
    Inactive01,
    Inactive02,
    Inactive03,
    LeaveAppWithKeys,
    LeaveAppWithUnclaimedGoals
}
