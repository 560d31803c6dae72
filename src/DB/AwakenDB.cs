using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Awakening: a hero's awakened level is the highest level whose key (s_AwakenKeys) the hero holds;
/// the crafting that awakens a hero of a class to a level comes from the "AwakenDB" table of bindata.
/// </summary>
namespace DB {
    public class AwakenDB {
        public static Color s_AwakenColor1 = new Color(0.33f, 1f, 0.92f);
        public static Color s_AwakenColor2 = new Color(1f, 0.84f, 0.2f);
        public static Color s_AwakenColor3 = new Color(1f, 0.35f, 0.9f);

        // Awakened level -> unit key marking it.
        public static Dictionary<int, int> s_AwakenKeys = new Dictionary<int, int> { { 1, 90001 }, { 2, 90002 }, { 3, 90003 } };

        [System.Serializable]
        public class AwakenObj {
            public int classID;
            public int level;
            public int craftingID;
        }

        private static List<AwakenObj> s_Awakenings;

        public static void Reset() {
            s_Awakenings = null;
        }

        public static int GetAwakendLevel(Dictionary<int, int> unitKeys) {
            int level = 0;
            foreach (KeyValuePair<int, int> kv in s_AwakenKeys) {
                int count;
                if (unitKeys != null && unitKeys.TryGetValue(kv.Value, out count) && count > 0 && kv.Key > level) level = kv.Key;
            }
            return level;
        }

        /// <summary>
        /// The crafting (its costs) that awakens a hero of this class to this level; 0 if none.
        /// </summary>
        public static int GetAwakeningCraftingID(int classID, int level) {
            if (s_Awakenings == null) {
                TextAsset folderFile = DBFileHelper.TestLoadFromAB("AwakenDB");
                s_Awakenings = new ObjectSerializer<List<AwakenObj>>().GetSerializedObjectFromTextAsset(folderFile);
            }
            AwakenObj obj = s_Awakenings.Find(x => x.classID == classID && x.level == level);
            return obj != null ? obj.craftingID : 0;
        }
    }
}
