using System;
using UnityEngine;

/// <summary>
/// The server's clock (DB time, Unix seconds UTC). It is set from the login reply or a time
/// request and then runs on Time.realtimeSinceStartup. Before any sync the device clock is used.
/// </summary>
public static class DBTimeHelper
{
    private const long SECONDS_PER_DAY = 86400;
    private static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// True once server time is known; stamina updates wait for it.
    /// </summary>
    public static bool initialized;

    private static long s_SyncedTimestamp;
    private static float s_SyncedRealtime;
    private static bool s_Dirty;
    private static long s_DirtyTimestamp;
    private static DateTime s_DirtyDeviceTime;

    public static void SetLoginTime(long dbTime)
    {
        Sync(dbTime);
    }

    /// <summary>
    /// The app went to the background, where the frame clock may stop: until the next server
    /// update, time runs on the device clock from here.
    /// </summary>
    public static void SetTimeDirty()
    {
        s_DirtyTimestamp = GetCurrentDBTimestamp();
        s_DirtyDeviceTime = DateTime.UtcNow;
        s_Dirty = true;
    }

    /// <summary>
    /// Asks the server for its time and resyncs; onUpdated runs after the reply either way.
    /// </summary>
    public static void UpdateTimeFromServer(Action onUpdated)
    {
        ServerManager.Instance.SendMSG_villageGetTime(resp =>
        {
            if (resp != null && resp.success)
            {
                Sync(resp.DBTime);
            }
            if (onUpdated != null)
            {
                onUpdated();
            }
        });
    }

    public static void Reset()
    {
        initialized = false;
        s_Dirty = false;
        s_SyncedTimestamp = 0;
        s_SyncedRealtime = 0f;
    }

    public static long GetCurrentDBTimestamp()
    {
        if (!initialized)
        {
            return (long)(DateTime.UtcNow - s_Epoch).TotalSeconds;
        }
        if (s_Dirty)
        {
            return s_DirtyTimestamp + (long)(DateTime.UtcNow - s_DirtyDeviceTime).TotalSeconds;
        }
        return s_SyncedTimestamp + (long)(Time.realtimeSinceStartup - s_SyncedRealtime);
    }

    public static DateTime GetCurrentDBDateTime()
    {
        return ConvertToDateTime(GetCurrentDBTimestamp());
    }

    public static DateTime ConvertToDateTime(long timestamp)
    {
        return s_Epoch.AddSeconds(timestamp);
    }

    /// <summary>
    /// Signed: negative once the timestamp has passed.
    /// </summary>
    public static float SecondsUntilTimestamp(long timestamp)
    {
        return timestamp - GetCurrentDBTimestamp();
    }

    /// <summary>
    /// The next midnight of the day that starts offsetSeconds after UTC midnight.
    /// </summary>
    public static long NextUTCMidnightTimestamp(int offsetSeconds)
    {
        return NextUTCAlignedPeriod(SECONDS_PER_DAY, offsetSeconds);
    }

    /// <summary>
    /// The next multiple of periodSeconds since the epoch, e.g. every 8 hours from UTC midnight.
    /// </summary>
    public static long NextUTCAlignedPeriod(long periodSeconds, long offsetSeconds = 0)
    {
        long now = GetCurrentDBTimestamp() - offsetSeconds;
        return (now / periodSeconds + 1) * periodSeconds + offsetSeconds;
    }

    public static int GetSecsTillNextDay()
    {
        return (int)(NextUTCMidnightTimestamp(0) - GetCurrentDBTimestamp());
    }

    private static void Sync(long dbTime)
    {
        s_SyncedTimestamp = dbTime;
        s_SyncedRealtime = Time.realtimeSinceStartup;
        s_Dirty = false;
        initialized = true;
    }
}
