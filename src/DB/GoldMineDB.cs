/*
 * Serves gold-mine level rows, keyed by integer, from a table read out of the "GoldMineDB" text
 * asset. The dictionary is cached in a static field and filled only on demand, so each getter
 * checks it and calls init first. Reset drops the cache, and the next getter reloads it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// This is the Gold Mine Database
/// 
/// example usage:
///     GoldMineDB.getGoldMineData(1);
/// </summary>
namespace DB {
    public class GoldMineDB {

        [Serializable]
        public class GoldMineItem {
            public int level;
            public int silverPerSecond;
            public int maxSilver;

            public GoldMineItem(int level, int silverPerSecond, int maxSilver) {
                this.level = level;
                this.silverPerSecond = silverPerSecond;
                this.maxSilver = maxSilver;
            }
        }

        /// <summary>
        /// Null until init runs, and null again after Reset.
        /// </summary>
        private static Dictionary<int, GoldMineItem> s_Items;

        public static void Reset()
        {
            s_Items = null;
        }

        public static void initFromEditor() { }
        public static void init() {
            // load the bindata db
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("GoldMineDB");
            ObjectSerializer<Dictionary<int, GoldMineItem>> objectSerializer = new ObjectSerializer<Dictionary<int, GoldMineItem>>();
            s_Items = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);

        }

        private static void initFromJSON() {
        }

        /// <summary >
        /// Gets the gold mine data for the given ID
        /// </summary >
        public static GoldMineItem getGoldMineData(int ID) {
            if(s_Items == null) {
                init();
            }
            // An ID that is not in the table yields null rather than an exception, so callers must
            // check the result.
            if (s_Items.ContainsKey(ID))
                return s_Items[ID];


            return null;
        }

        public static Dictionary<int, GoldMineItem> getAllGoldMineItems()
        {
            if (s_Items == null) {
                init();
            }

            // Returns the cached dictionary itself, not a copy, so any change a caller makes also
            // shows up in later getGoldMineData lookups.
            return s_Items;
        }
    }
}
