/*
 * Loads the campaign's battles and zones from one bindata table on first use and answers questions
 * about them. Lookups by id turn an unknown battle into null, 0, false or an empty reward instead
 * of throwing. Beaten and unlocked checks compare the battle's keys with the current user's keys.
 * Reset clears both dictionaries, so the next getter call reads the table again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The campaign's battles and zones, read from the "BattleDB" table of bindata. A battle is beaten
/// when the player holds its winKey, and unlocked when the player holds its needKey (or it needs none).
/// </summary>
namespace DB {
    public class BattleDB {
        public const int DIFFICULTY_COUNT = 3;

        [Serializable]
        public class BattleRewardObj {
            public int currencyType;
            public int minCurrency;
            public int maxCurrency;
            public int craftingID;
        }

        [Serializable]
        public class BattleDBItem {
            public int ID;
            public string name;
            public string displayName;
            public string desc;
            public int zoneID;
            public int mapID;
            public int difficulty;
            public int staminaCost;
            public int quickLootCost;
            public int needKey;
            public int winKey;
            /// <summary>
            /// A new item starts with an empty reward object rather than null.
            /// </summary>
            public BattleRewardObj rewards = new BattleRewardObj();

            /// <summary>
            /// Localized again on every read; nothing is cached.
            /// </summary>
            public string localizedDisplayName { get { return LocUtil.Localize(displayName); } }
            public string localizedDesc { get { return LocUtil.Localize(desc); } }
        }

        [Serializable]
        public class BattleZone {
            public int ID;
            public string name;
            public string chapterName;
            public string description;
            public string bgSprite;
            public int lvlReq;

            public string localizedName { get { return LocUtil.Localize(name); } }
            public string localizedChapterName { get { return LocUtil.Localize(chapterName); } }
            public string localizedDescription { get { return LocUtil.Localize(description); } }
        }

        [Serializable]
        public class battleImportObj {
            public Dictionary<int, BattleDBItem> battles;
            public Dictionary<int, BattleZone> zones;
        }

        /// <summary>
        /// Null until init runs, and null again after Reset.
        /// </summary>
        public static Dictionary<int, BattleDBItem> s_Battles;
        public static Dictionary<int, BattleZone> s_BattleZones;

        public static void Reset() {
            s_Battles = null;
            s_BattleZones = null;
        }

        /// <summary>
        /// Fills both dictionaries from a single read, so asking for battles also loads the zones.
        /// </summary>
        public static void init() {
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("BattleDB");
            battleImportObj data = new ObjectSerializer<battleImportObj>().GetSerializedObjectFromTextAsset(folderFile);
            // If the table lacks a section, that dictionary stays null and every call to its
            // getter reads the table again.
            s_Battles = data.battles;
            s_BattleZones = data.zones;
        }

        public static Dictionary<int, BattleDBItem> GetAllBattles() {
            if (s_Battles == null) init();
            return s_Battles;
        }

        public static Dictionary<int, BattleZone> GetAllBattleZones() {
            if (s_BattleZones == null) init();
            return s_BattleZones;
        }

        public static BattleDBItem GetBattleByID(int battleID) {
            BattleDBItem battle;
            // Unknown ids give null; the helpers below turn that into a safe default.
            return GetAllBattles().TryGetValue(battleID, out battle) ? battle : null;
        }

        /// <summary>
        /// The zone's battles at a difficulty, in the order they unlock (by id).
        /// </summary>
        public static List<BattleDBItem> GetBattlesInZone(int zoneID, int difficulty) {
            // Scans every battle on each call. For example, zone 2 at difficulty 1 with IDs 205,
            // 201 and 203 comes back as 201, 203, 205.
            return GetAllBattles().Values.Where(x => x.zoneID == zoneID && x.difficulty == difficulty).OrderBy(x => x.ID).ToList();
        }

        public static bool BattleIsBeaten(int battleID) {
            BattleDBItem battle = GetBattleByID(battleID);
            // With no current user, no battle counts as beaten.
            return battle != null && BlitzHelper.currentUser != null && BlitzHelper.currentUser.HasKey(battle.winKey);
        }

        public static bool BattleIsUnlocked(int battleID) {
            BattleDBItem battle = GetBattleByID(battleID);
            // A needKey of 0 or less unlocks the battle even when there is no current user.
            return battle != null && (battle.needKey <= 0 || (BlitzHelper.currentUser != null && BlitzHelper.currentUser.HasKey(battle.needKey)));
        }

        /// <summary>
        /// Quick loot is offered for a battle once it has been beaten.
        /// </summary>
        public static bool BattleQuickLootUnlocked(int battleID) {
            return BattleIsBeaten(battleID);
        }

        /// <summary>
        /// True when no battle of the same zone and difficulty is unlocked by this one's win.
        /// </summary>
        public static bool BattleIsLastInZone(int battleID) {
            BattleDBItem battle = GetBattleByID(battleID);
            // Example: if this battle's winKey is 500 and another battle in the same zone and
            // difficulty needs key 500, this battle isn't last. An unknown id gives false.
            return battle != null && !GetBattlesInZone(battle.zoneID, battle.difficulty).Any(x => x.needKey == battle.winKey);
        }

        public static int GetBattleStaminaCost(int battleID) {
            BattleDBItem battle = GetBattleByID(battleID);
            return battle != null ? battle.staminaCost : 0;
        }

        public static int GetQuickLootCost(int battleID) {
            BattleDBItem battle = GetBattleByID(battleID);
            return battle != null ? battle.quickLootCost : 0;
        }

        public static BattleRewardObj GetBattleRewards(int battleID) {
            BattleDBItem battle = GetBattleByID(battleID);
            // An unknown battle gets a fresh reward object with all fields zero, so callers need
            // no null check.
            return battle != null ? battle.rewards : new BattleRewardObj();
        }

        public static List<CraftingDB.QuantityChanceItem> FlattenBattleRewardsIntoQCI(int battleID) {
            return CraftingDB.FlattenCraftQC(GetBattleRewards(battleID).craftingID);
        }

        /// <summary>
        /// When the battle's daily hero pieces come back (a server timestamp), or 0 when they are not used up.
        /// </summary>
        public static int GetBattlePieceResetTime(int battleID) {
            LocalUser user = BlitzHelper.currentUser;
            if (user == null) return 0;
            // The per-battle list is checked first, so its entry takes precedence over the shared
            // list below.
            if (user.dailyHeroPiecesNew != null) {
                foreach (DailyHeroPieceNew piece in user.dailyHeroPiecesNew) {
                    if (piece.bID == battleID) return piece.resetTS;
                }
            }
            // In this older form, every listed battle shares one reset time.
            if (user.dailyHeroPieces != null && user.dailyHeroPieces.bIDs != null && user.dailyHeroPieces.bIDs.Contains(battleID)) {
                return user.dailyHeroPieces.resetTS;
            }
            // The user has no daily piece entry for this battle.
            return 0;
        }
    }
}
