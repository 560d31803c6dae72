using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hero classes: their base friendships and the rank-up item each uses, from the "ClassDB" table
/// of bindata (keyed by class id).
/// </summary>
namespace DB {
    public class ClassDB {
        // Numbered as GSItem.property holds them.
        public enum Affinity {
            None = 0,
            Dark = 1,
            Gaea = 2,
            Mirror = 3,
            Elemental = 4,
            Wyld = 5
        }

        [Serializable]
        public class FriendBase {
            public int classID2;
            public int exp;
        }

        [Serializable]
        public class UnitClass {
            public int classID;
            public int rankupItemID;
            public FriendBase[] friendBase;
        }

        private static Dictionary<int, UnitClass> s_Classes;

        public static void Reset() {
            s_Classes = null;
        }

        public static void init() {
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("ClassDB");
            s_Classes = new ObjectSerializer<Dictionary<int, UnitClass>>().GetSerializedObjectFromTextAsset(folderFile);
        }

        public static UnitClass getUnitClass(int classID) {
            if (s_Classes == null) init();
            UnitClass c;
            return s_Classes.TryGetValue(classID, out c) ? c : null;
        }

        /// <summary>
        /// The class whose rank-up item this is; 0 if none.
        /// </summary>
        public static int GetRankupItemClass(int itemID) {
            if (s_Classes == null) init();
            foreach (UnitClass c in s_Classes.Values) {
                if (c.rankupItemID == itemID) return c.classID;
            }
            return 0;
        }
    }
}
