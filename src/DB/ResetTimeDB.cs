using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How long each resettable action (ResetTimerManager.ResetType) takes to reset, from the
/// "ResetTimeDB" table of bindata (keyed by reset type).
/// </summary>
namespace DB {
    public class ResetTimeDB {
        [Serializable]
        public class ResetTimeObj {
            public int ID;
            public int sec;
        }

        private static Dictionary<int, ResetTimeObj> s_ResetTimes;

        public static void Reset() {
            s_ResetTimes = null;
        }

        public static ResetTimeObj GetResetTime(int resetType) {
            if (s_ResetTimes == null) {
                TextAsset folderFile = DBFileHelper.TestLoadFromAB("ResetTimeDB");
                s_ResetTimes = new ObjectSerializer<Dictionary<int, ResetTimeObj>>().GetSerializedObjectFromTextAsset(folderFile);
            }
            ResetTimeObj obj;
            return s_ResetTimes.TryGetValue(resetType, out obj) ? obj : new ResetTimeObj { ID = resetType };
        }
    }
}
