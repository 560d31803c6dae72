using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The side quests heroes can be sent on, read from the "SideQuestDB" table of bindata (keyed by id).
/// </summary>
namespace DB {
    public class SideQuestDB {
        /// <summary>
        /// A slot rule: type "classID" (value is a hero class) or "affinity" (value is an affinity name).
        /// </summary>
        [Serializable]
        public class SideQuestRequirements {
            public string type;
            public string value;

            public string valueAsString { get { return value; } }
            public int valueAsInt { get { int v; return int.TryParse(value, out v) ? v : 0; } }
        }

        [Serializable]
        public class SideQuest {
            public int ID;
            public string name;
            public string description;
            public float power;
            public float duration;
            public int heroCount;
            public List<SideQuestRequirements> reqs = new List<SideQuestRequirements>();

            public string localizedName { get { return LocUtil.Localize(name); } }
            public string localizedDescription { get { return LocUtil.Localize(description); } }
        }

        private static Dictionary<int, SideQuest> s_SideQuests;

        public static void Reset() {
            s_SideQuests = null;
        }

        public static SideQuest GetSideQuestById(int id) {
            if (s_SideQuests == null) {
                TextAsset folderFile = DBFileHelper.TestLoadFromAB("SideQuestDB");
                s_SideQuests = new ObjectSerializer<Dictionary<int, SideQuest>>().GetSerializedObjectFromTextAsset(folderFile);
            }
            SideQuest quest;
            return s_SideQuests.TryGetValue(id, out quest) ? quest : null;
        }
    }
}
