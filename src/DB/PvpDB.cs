using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ServerObjects;

/// <summary>
/// PvP leagues (tiers by trophies), tournament rewards, the daily wins chests and the placement
/// teams, from the "PvpDB" table of bindata; and the battle log rows the server sends.
/// </summary>
namespace DB {
    public class PvpDB {
        public enum PVPLeague {
            None = 0,
            Bronze = 1,
            Silver = 2,
            Gold = 3,
            Platinum = 4,
            Diamond = 5,
            Master = 6
        }

        // Keys the player gets for each placement match played.
        public static int[] s_PlacementMatchkeys = { 80001, 80002, 80003 };

        [Serializable]
        public class pvpTier {
            public int ID;
            public string name;
            public int minTrophy;
            public int maxTrophy;
            public string icon;
            public string badge;
            public string banner;
            public string chest;
            public string smallChest;

            public string localizedName { get { return LocUtil.Localize(name); } }
            public string localizedNameToLower { get { return localizedName.ToLower(); } }
        }

        [Serializable]
        public class pvpTournyRewardItem {
            public int itemID;
            public int quantity;
        }

        [Serializable]
        public class pvpTournyReward {
            public int tier;
            public int rankMin;
            public int rankMax;
            public pvpTournyRewardItem[] rewards;
        }

        /// <summary>
        /// The chest the daily wins give on reaching a count of wins, and the tokens it takes.
        /// </summary>
        [Serializable]
        public class pvpWinsReward {
            public int tier;
            public int wins;
            public int tokens;
            public int chestTier;
        }

        [Serializable]
        public class savedPet {
            public int itemID;
            public int unitID;
            public int primaryStat;
            public int secondaryStat;
            public int tertiaryStat;
            public int level;
            public int attachedUnit;
        }

        [Serializable]
        public class BattleLogUnit {
            public int unitNumber;
            public int classID;
            public int lvl;
            public int rank;
            public int awakenedLevel;
            public int power;
            public int damageDealt;
            public float hpPct;
        }

        [Serializable]
        public class BattleLogUser {
            public int userID;
            public int trophies;
            public int trophyChange;
            public string enemyGuildName;
            public int enemyGuildFlag = -1;
            public List<BattleLogUnit> units;
            public List<savedPet> pets;
        }

        /// <summary>
        /// One PvP battle: the opponent's name and level, who won (status 1: the player), both sides.
        /// </summary>
        [Serializable]
        public class BattleLog {
            public int oppID;
            public string username;
            public int userlevel;
            public int avatarId;
            public int status;
            public int endTime;
            public BattleLogUser player;
            public BattleLogUser opponent;
        }

        [Serializable]
        public class pvpImportObj {
            public List<pvpTier> tiers;
            public List<pvpTournyReward> tournyRewards;
            public List<pvpWinsReward> winsRewards;
            public List<pvpOppData> placementTeams;
        }

        private static pvpImportObj s_Data;

        private static pvpImportObj pvpData {
            get {
                if (s_Data == null) {
                    TextAsset folderFile = DBFileHelper.TestLoadFromAB("PvpDB");
                    s_Data = new ObjectSerializer<pvpImportObj>().GetSerializedObjectFromTextAsset(folderFile);
                }
                return s_Data;
            }
        }

        public static void Reset() {
            s_Data = null;
        }

        public static pvpTier GetPVPTier(int tier) {
            return pvpData.tiers.FirstOrDefault(x => x.ID == tier);
        }

        /// <summary>
        /// The league whose trophy range holds the count; the top league has no upper bound.
        /// </summary>
        public static pvpTier GetPVPTierByTrophyCount(int trophies) {
            pvpTier found = pvpData.tiers.OrderBy(x => x.minTrophy).FirstOrDefault();
            foreach (pvpTier t in pvpData.tiers.OrderBy(x => x.minTrophy)) {
                if (trophies >= t.minTrophy) found = t;
            }
            return found;
        }

        public static List<pvpTournyReward> GetTournamentRewards(int tier) {
            return pvpData.tournyRewards.Where(x => x.tier == tier).OrderBy(x => x.rankMin).ToList();
        }

        private static string TierSprite(int tier, Func<pvpTier, string> sprite) {
            pvpTier t = GetPVPTier(tier);
            return t != null ? sprite(t) : string.Empty;
        }

        public static string GetLeagueAccountIcon(int tier) { return TierSprite(tier, x => x.icon); }
        public static string GetLeagueAccountBadge(int tier) { return TierSprite(tier, x => x.badge); }
        public static string GetLeagueAccountBanner(int tier) { return TierSprite(tier, x => x.banner); }
        public static string GetLeagueChest(int tier) { return TierSprite(tier, x => x.chest); }
        public static string GetSmallLeagueChest(int tier) { return TierSprite(tier, x => x.smallChest); }

        private static pvpWinsReward NextWinsReward(int wins, int tier) {
            return pvpData.winsRewards.Where(x => x.tier == tier && x.wins > wins).OrderBy(x => x.wins).FirstOrDefault();
        }

        /// <summary>
        /// The next wins chest after this many wins in the league: its wins count and token cost.
        /// </summary>
        public static KeyValuePair<int, int> GetNextWinsRewardsValues(int wins, int tier) {
            pvpWinsReward r = NextWinsReward(wins, tier);
            return r != null ? new KeyValuePair<int, int>(r.wins, r.tokens) : new KeyValuePair<int, int>(0, 0);
        }

        public static int ChestTierForWins(int wins) {
            pvpWinsReward r = NextWinsReward(wins, (int)PVPLeague.Bronze);
            return r != null ? r.chestTier : 0;
        }

        /// <summary>
        /// During placement matches the opponent is the set team for that match.
        /// </summary>
        public static void ReplaceEnemiesWithFakes(ref pvpOppData[] oppData, int placementMatch) {
            if (pvpData.placementTeams != null && placementMatch < pvpData.placementTeams.Count) {
                oppData = new pvpOppData[] { pvpData.placementTeams[placementMatch] };
            }
        }
    }
}
