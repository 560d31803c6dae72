/*
 * Keeps the player's achievement progress in memory, built by merging the social platform's
 * reported achievements with the static achievement table, and mirrors each unfinished achievement
 * as an ActiveQuest for the goals screen. LoadPlayerAchievementProgress must run first, because
 * its callback creates both collections. Until then, IsPlayerProgressLoaded is false,
 * RecordProgress only logs an error, and GetActiveAchievementsAsQuests returns an empty list.
 * RecordProgress adds to the stored percentage, keeps the matching quest in step or removes it on
 * completion, and reports the new total only while the player is authenticated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using Facebook.Unity;
using UnityEngine.SocialPlatforms;
using Core;

/// <summary>
/// Achievement manager.
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
    //--------Public Methods
    public bool IsPlayerProgressLoaded()
    {
        // Both collections are created together in LoadedPlayerAchievementProgress, so this
        // becomes true as soon as any load callback has run.
        return (m_PlayerAchievementProgress != null && m_PlayerActiveAchievementQuests != null);
    }

    public void LoadPlayerAchievementProgress()
    {
        // The flag is cleared only when the load callback runs, so calls made while a platform
        // request is pending are ignored. A call after loading finishes rebuilds both collections
        // from scratch.
        if (m_LoadingPlayerAchievementProgress)
        {
            return;
        }

        m_LoadingPlayerAchievementProgress = true;

        if (SocialManager.Instance.authenticationSuccessful)
        {
            Social.LoadAchievements(LoadedPlayerAchievementProgressAndroid);
        }
        else
        {
            // Without authentication the callback runs at once with no reported entries, so every
            // static achievement starts at zero progress and not completed.
            LoadedPlayerAchievementProgressAndroid(new IAchievement[0]);
        }
    }

    /// <summary>
    /// Returns a list of active quests (for quest manager screen) based on current achievement progress.
    /// </summary>
    /// <returns>The active achievement quests.</returns>
    public List<ActiveQuest> GetActiveAchievementsAsQuests()
    {
        if (!IsPlayerProgressLoaded())
        {
            return new List<ActiveQuest>();
        }

        // This is the stored list itself, which RecordProgress edits in place.
        return m_PlayerActiveAchievementQuests;
    }

    public void RecordProgress(string achievementID, int progress)
    {
        if (!IsPlayerProgressLoaded())
        {
            Debug.LogError("AchievementManager.RecordProgress: Users progress has not been loaded.");
            return;
        }

        // achievementID must be one of the loaded keys, since the dictionary indexer throws
        // KeyNotFoundException for any other.
        var recordedAchievement = m_PlayerAchievementProgress[achievementID];

        if (recordedAchievement.completed)
        {
            return;
        }

        // progress is an increment, not a total: with num 20, a call with 5 adds 25 percent. The
        // float cast keeps the division from truncating.
        float percentProgress = ((float)progress / recordedAchievement.num) * 100.0f;

        //Nothing to record.
        if (percentProgress <= 0.0)
        {
            return;
        }

        recordedAchievement.percentProgress += percentProgress;

        // EPSILON absorbs float rounding in summed increments, so with num 3, three calls of 1
        // that sum to just under 100 still complete the achievement. The value is then clamped to
        // exactly 100.
        if (recordedAchievement.percentProgress >= 100.0f -Util.EPSILON)
        {
            recordedAchievement.percentProgress = 100.0f;
            recordedAchievement.completed = true;

            int activeQuestsCount = m_PlayerActiveAchievementQuests.Count;
            for (int i = 0; i < activeQuestsCount; i++)
            {
                if (Str.Equals(m_PlayerActiveAchievementQuests[i].achievementID, recordedAchievement.id))
                {
                    // A completed achievement leaves the quest list so the goals screen stops
                    // showing it; only the first matching quest is removed.
                    m_PlayerActiveAchievementQuests.RemoveAt(i);
                    break;
                }
            }

            Debug.Log("AchievementManager.RecordProgress: Recording achievement \"" + recordedAchievement.name + "\" with ID \"" + recordedAchievement.id + "\" completed.");
        }
        else
        {
            // The goals screen shows the achievement's quest, so it takes the progress too.
            foreach (ActiveQuest quest in m_PlayerActiveAchievementQuests)
            {
                if (Str.Equals(quest.achievementID, recordedAchievement.id))
                {
                    // Quest progress is a fraction below 1 here, unlike the stored percentage.
                    quest.progress = recordedAchievement.percentProgress / 100f;
                }
            }
            Debug.Log("AchievementManager.RecordProgress: Recording progress " + recordedAchievement.percentProgress + "% for achievement \"" + recordedAchievement.name + "\" with ID \"" + recordedAchievement.id + "\".");
        }

        if (SocialManager.Instance.authenticationSuccessful)
        {
            // Sends the running total percentage rather than the increment; ProgressRecorded
            // ignores the result.
            Social.ReportProgress(recordedAchievement.id, recordedAchievement.percentProgress, ProgressRecorded);
        }
    }

    //--------Private Methods
    private void LoadedPlayerAchievementProgress()
    {
        m_LoadingPlayerAchievementProgress = false;
        m_PlayerAchievementProgress = new Dictionary<string, Achievement>(GSStaticData<GSAchievement>.data.Count);
        m_PlayerActiveAchievementQuests = new List<ActiveQuest>(GSStaticData<GSAchievement>.data.Count);
    }

    private void LoadedPlayerAchievementProgressAndroid(IAchievement[] recordedAchievementProgress)
    {
        LoadedPlayerAchievementProgress();

        string debugStr = "AchievementManager.LoadedPlayerAchievementProgress(Android):";

        for (int i = 0; i < recordedAchievementProgress.Length; i++)
        {
            // Null and hidden entries are skipped here, so their IDs stay missing from the
            // dictionary and the loop below adds them at zero progress.
            if (recordedAchievementProgress[i] == null || recordedAchievementProgress[i].hidden)
            {
                continue;
            }

            var staticAchievement = GSStaticData<GSAchievement>.ByID(recordedAchievementProgress[i].id);
            // Reported IDs with no static definition are dropped.
            if (staticAchievement == null)
            {
                continue;
            }

            var achievement = Achievement.FromStaticAchievement(staticAchievement, (float)recordedAchievementProgress[i].percentCompleted, recordedAchievementProgress[i].completed);
            m_PlayerAchievementProgress.Add(
                achievement.id,
                achievement
            );

            if (!achievement.completed)
            {
                m_PlayerActiveAchievementQuests.Add(Achievement.ActiveQuestFromAchievement(achievement));
            }

            debugStr += "\n " + achievement.name + "(" + achievement.id + ") percentProgress: " + achievement.percentProgress + " completed: " + achievement.completed;
        }

        // Fills in each static achievement the platform did not report, at zero progress and as an
        // active quest, so the dictionary covers the whole static table.
        foreach (var staticAchievement in GSStaticData<GSAchievement>.data.Values)
        {
            if (m_PlayerAchievementProgress.ContainsKey(staticAchievement.id))
            {
                continue;
            }

            var newAchievement = Achievement.FromStaticAchievement(staticAchievement, 0f, false);
            m_PlayerAchievementProgress.Add(newAchievement.id, newAchievement);
            m_PlayerActiveAchievementQuests.Add(Achievement.ActiveQuestFromAchievement(newAchievement));
            debugStr += "\n " + newAchievement.name + "(" + newAchievement.id + ") percentProgress: " + newAchievement.percentProgress + " completed: " + newAchievement.completed;
        }

        Debug.Log(debugStr);
    }

    private void ProgressRecorded(bool something)
    {

    }

    //--------Variables
    //----Private
    private bool m_LoadingPlayerAchievementProgress;
    /// <summary>
    /// Keyed by achievement ID; after loading it holds one entry per static achievement.
    /// </summary>
    private Dictionary<string, Achievement> m_PlayerAchievementProgress;
    private List<ActiveQuest> m_PlayerActiveAchievementQuests;
}
