/*
 * Loads the quest table lazily. The first read of the quests property deserializes the "QuestDB"
 * asset into a dictionary and caches it in s_Quests, and every lookup goes through that property.
 * Reset drops the cache, so the next lookup loads the table again. GetDataForActiveQuest looks in
 * this table first and only then asks GSAchievement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The daily quests (goals), from the "QuestDB" table of bindata (keyed by quest id). Achievements
/// are shown as quests too (GSAchievement.QuestDataFromAchievementID).
/// </summary>
namespace DB {
    public class QuestDB {
        /// <summary>
        /// Numbered from 0 in declaration order, so Any is 0 and Draft is 4.
        /// </summary>
        public enum BattleType {
            Any,
            PVE,
            PVP,
            Tournament,
            Draft
        }

        [Serializable]
        public class QuestDaily {
            public int ID;
            public int type;
            public string name;
            public string smallName;
            public string description;
            public string icon;
            public int goalType;
            public int num;
            public string reqProperty;
            public int reqClass;
            public int reqBattleDifficulty;
            public int var3;
            public int minLvl;
            public int maxLvl;
            public int weight;
            public int displayKey;
            public int displayPriority;
            public int isAchievement;
            public int refreshAfterCollect;
            /// <summary>
            /// Starts as an empty list rather than null.
            /// </summary>
            public List<int> rewardItemIDs = new List<int>();

            public string localizedName { get { return LocUtil.Localize(name); } }
            public string localizedSmallName { get { return LocUtil.Localize(smallName); } }
            public string localizedDescription { get { return LocUtil.Localize(description); } }
        }

        private static Dictionary<int, QuestDaily> s_Quests;

        public static void Reset() {
            s_Quests = null;
        }

        /// <summary>
        /// Each caller reads the table through here, so none of them needs to check whether it has
        /// been loaded.
        /// </summary>
        private static Dictionary<int, QuestDaily> quests {
            get {
                if (s_Quests == null) {
                    TextAsset folderFile = DBFileHelper.TestLoadFromAB("QuestDB");
                    s_Quests = new ObjectSerializer<Dictionary<int, QuestDaily>>().GetSerializedObjectFromTextAsset(folderFile);
                }
                return s_Quests;
            }
        }

        /// <summary>
        /// Loads the table on the first call. Checks only the quest table, not achievements.
        /// </summary>
        public static bool QuestExists(int questID) {
            return quests.ContainsKey(questID);
        }

        /// <summary>
        /// The quest an active quest follows, or the achievement it stands for.
        /// </summary>
        public static QuestDaily GetDataForActiveQuest(ActiveQuest activeQuest) {
            QuestDaily quest;
            // A quest id found in the table wins even when the active quest also carries an
            // achievement id.
            if (quests.TryGetValue(activeQuest.questID, out quest)) return quest;
            // Gives null when the quest id is unknown and the achievement id is null or empty.
            return string.IsNullOrEmpty(activeQuest.achievementID) ? null : GSAchievement.QuestDataFromAchievementID(activeQuest.achievementID);
        }
    }
}
