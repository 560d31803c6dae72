using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player levels, read from the "AccountLevelDB" table of bindata (keyed by level).
/// </summary>
namespace DB {
    public class AccountLevelDB {
        // Player prefs keys holding the level bar as it stood before a battle.
        public const string S_PlayerPctToLevelBeforeBattle = "PlayerPctToLevelBeforeBattle";
        public const string S_PlayerTextToLevelBeforeBattle = "PlayerTextToLevelBeforeBattle";
        public const string S_PlayerLevelTextBeforeBattle = "PlayerLevelTextBeforeBattle";

        private static Dictionary<int, AccountLevelObj> s_Levels;

        public static void Reset() {
            s_Levels = null;
        }

        private static Dictionary<int, AccountLevelObj> levels {
            get {
                if (s_Levels == null) {
                    TextAsset folderFile = DBFileHelper.TestLoadFromAB("AccountLevelDB");
                    s_Levels = new ObjectSerializer<Dictionary<int, AccountLevelObj>>().GetSerializedObjectFromTextAsset(folderFile);
                }
                return s_Levels;
            }
        }

        public static AccountLevelObj GetAccountLevelData(int level) {
            AccountLevelObj obj;
            return levels.TryGetValue(level, out obj) ? obj : null;
        }

        /// <summary>
        /// The highest level whose total exp the given exp reaches (at least 1).
        /// </summary>
        public static int GetAccountLevel(long exp) {
            int level = 1;
            foreach (AccountLevelObj obj in levels.Values) {
                if (exp >= obj.exp && obj.level > level) level = obj.level;
            }
            return level;
        }

        public static int ExpToLevel(int level) {
            AccountLevelObj obj = GetAccountLevelData(level);
            return obj != null ? (int)obj.exp : 0;
        }

        /// <summary>
        /// How far the current player is from their level to the next, 0 to 1 (1 at the top level).
        /// </summary>
        public static float GetExpPctToNextLevel() {
            long have, need;
            if (!ExpIntoLevel(out have, out need)) return 1f;
            return Mathf.Clamp01((float)have / need);
        }

        /// <summary>
        /// "exp into this level/exp this level takes", or the exp alone at the top level.
        /// </summary>
        public static string GetExpTextToNextLevel() {
            long have, need;
            if (!ExpIntoLevel(out have, out need)) return have.ToString();
            return have + "/" + need;
        }

        private static bool ExpIntoLevel(out long have, out long need) {
            LocalUser user = BlitzHelper.currentUser;
            long exp = user != null ? user.exp : 0;
            int level = GetAccountLevel(exp);
            AccountLevelObj cur = GetAccountLevelData(level), next = GetAccountLevelData(level + 1);
            have = exp - (cur != null ? cur.exp : 0);
            need = next != null ? next.exp - (cur != null ? cur.exp : 0) : 0;
            return need > 0;
        }
    }
}
