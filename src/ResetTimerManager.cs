using System;
using System.Collections.Generic;
using ServerObjects;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Tracks the free summon and daily reward timers in prefs and syncs them with the server.
/// </summary>
public class ResetTimerManager
{
    public delegate void TimersUpdated(ResetTime[] newTimes);
    public static event TimersUpdated OnTimersUpdated;

    public static readonly int DAILY_SUMMON_KEY_ID = 210;
    public static readonly string dailyRewardPrefKey = "RESETPREF_DAILYREWARD";

    public enum ResetType
    {
        freeSummon = 1,
        dailyReward = 2
    }
    /// <summary>
    /// Types with a server request in flight. They stop duplicate requests and are removed when the
    /// response arrives.
    /// </summary>
    private static List<ResetType> activeActionTries = new List<ResetType>();

    public class ResetTime
    {
        public int ID;
        public long lastResetTS;

        public ResetTime(int ID, long lastResetTS)
        {
            this.ID = ID;
            this.lastResetTS = lastResetTS;
        }
    }

    public class DailyRewardJsonObject
    {
        public int dailyRewardID;
        public int dayClaimed;
        public int realDay;
        public int startTs;
        public string GSSummonKeyID;
    }
    #region public methods

    public static bool TryingResetableAction(ResetType type)
    {
        return activeActionTries.Contains(type);
    }

    private static void TryResetableAction(ResetType type, System.Action actionResetCallback = null)
    {
        if (IntroTutorialManager.isTutorial || activeActionTries.Contains(type))
        {
            return;
        }

        // If no local timestamp is stored, the server is asked anyway so it can supply the timers.
        if (PlayerPrefs.HasKey("RESETPREF_" + type.ToString()))
        {
            int difference = TimeTillNextReset(type);
            // make sure we can do the action locally
            if (difference <= 0)
            {
                activeActionTries.Add(type);

                // attempt the action on the server
                ServerManager.Instance.SendMSG_doResetableAction(type, (ServerObj_Response resp) =>
                {
                    if (activeActionTries.Contains(type))
                    {
                        // The type is released before the null check, so a failed response still
                        // allows a retry.
                        activeActionTries.Remove(type);
                    }
                    if (resp != null)
                    {
                        // check if the user was actually able to get the action resolved...
                        // check server times against UI... if the UI is different from the server probiding resp object then update the players times...
                        if (resp.resetTimers != null)
                        {
                            CacheServerTimeResponse(resp.resetTimers);
                        }

                        if (actionResetCallback != null)
                        {
                            actionResetCallback.Invoke();
                        }
                    }
                });
            }
        }
        else
        {
            activeActionTries.Add(type);
            // attempt the action on the server anyways, in case the server did not update us 
            ServerManager.Instance.SendMSG_doResetableAction(type, (ServerObj_Response resp) =>
            {
                if (activeActionTries.Contains(type))
                {
                    activeActionTries.Remove(type);
                }
                if (resp != null)
                {
                    // check if the user was actually able to get the action resolved...
                    // check server times against UI... if the UI is different from the server probiding resp object then update the players times...
                    if (resp.resetTimers != null)
                    {
                        CacheServerTimeResponse(resp.resetTimers);
						
						// update summ keys if summons were done.
						if (VillageManager.Instance != null)
						{
							menu_HeroSummoner summonerMenu = VillageManager.Instance.GetMenu<menu_HeroSummoner>(VillageManager.MenuType.Menu_HeroSummoner);
							if(summonerMenu)
							{
								summonerMenu.ForceCheckKeys();
							}
						}
                    }

                    if (actionResetCallback != null)
                    {
                        actionResetCallback.Invoke();
                    }
               }
            });
        }
    }

    public static int GetSecsTillNextDailyReward()
    {
        if (BlitzPlayerPrefs.HasKey(dailyRewardPrefKey))
        {
            string json = BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null);
            DailyRewardJsonObject cache = JsonConvert.DeserializeObject<DailyRewardJsonObject>(BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null));

            // The next reward is due one day for each claimed day after startTs. For example,
            // startTs plus 2 claimed days gives startTs + 172800.
            return (int)DBTimeHelper.SecondsUntilTimestamp(cache.startTs + cache.dayClaimed * 24 * 60 * 60);
        }
        
        return -10;
    }

    public static int DaysClaimed()
    {
        if (BlitzPlayerPrefs.HasKey(dailyRewardPrefKey))
        {
            string json = BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null);
            DailyRewardJsonObject cache = JsonConvert.DeserializeObject<DailyRewardJsonObject>(BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null));

            return cache.dayClaimed;
        }
        
        return 0;
    }


    //check and see if user can use local summons or should wait for then to reset
    public static void DailyKeyTimeCheck(System.Action actionResetCallback = null)
    {
        // Players below level 3 never trigger the free summon check.
        if (BlitzHelper.currentUser.GetLevel() < 3)
        {
            return;
        }
        // send a server response to the client to see if the timer was completed on the server side by another device
        if (!BlitzHelper.currentUser.HasItems(new Dictionary<int, int>() { { DAILY_SUMMON_KEY_ID, 1 } }))
        {
            TryResetableAction(ResetType.freeSummon, actionResetCallback);
        }
    }

    /// <summary>
    /// Returns the reset period in seconds plus the signed time until the last reset timestamp.
    /// Once the last reset is in the past, that second term is negative, so a result of zero or
    /// less means the reset is due.
    /// </summary>
    public static int TimeTillNextReset(ResetTimerManager.ResetType resetType)
    {
        int lastCompletionTime = (int)DBTimeHelper.SecondsUntilTimestamp(PlayerPrefs.GetInt("RESETPREF_" + resetType.ToString(), 0));

        return DB.ResetTimeDB.GetResetTime((int)resetType).sec + lastCompletionTime;
    }
    #endregion

    #region private methods

    private static void CacheServerTimeResponse(ResetTimerManager.ResetTime[] resetTimes)
    {
        for(int i = 0; i < resetTimes.Length; i++)
        {
            ResetTimerManager.ResetType resetTimerType = (ResetTimerManager.ResetType)resetTimes[i].ID;

            // update prefs
            PlayerPrefs.SetInt("RESETPREF_" + resetTimerType.ToString(), (int)resetTimes[i].lastResetTS);
        }

        if(OnTimersUpdated != null)
        {
            OnTimersUpdated.Invoke(resetTimes);
        }

        // Update any missing upgrade notifications
        AlertManager.UpdateUpgradeNotifications();
    }

    #endregion
}
