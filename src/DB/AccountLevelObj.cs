using System;

namespace DB {
    /// <summary>
    /// A player level: the total exp it takes, the key and crafting (rewards) it grants, the stamina caps.
    /// </summary>
    [Serializable]
    public class AccountLevelObj {
        public int level;
        public long exp;
        public int keyID;
        public int craftingID;
        public int maxStamPVE;
        public int maxStamQuickLoot;
    }
}
