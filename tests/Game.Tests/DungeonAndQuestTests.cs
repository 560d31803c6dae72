using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ServerObjects;
using Xunit;

public class DungeonAndQuestTests
{
    static JObject DungeonInfo(int floor, int battle, params JObject[] players)
    {
        return new JObject
        {
            { "week", 7 }, { "tier", 1 }, { "floorIndex", floor }, { "battleIndex", battle }, { "deepestFloorIndex", floor }, { "deepestBattleIndex", battle },
            { "floors", new JArray(new JObject { { "floorID", "floor1" } }, new JObject { { "floorID", "floor2" } }, new JObject { { "floorID", "gone" } }) },
            { "players", new JArray(players) }, { "weekInfo", new JObject { { "leftSecs", 86400 }, { "timeOffsetSecs", 5 }, { "lockWeekSecs", 60 } } }
        };
    }

    static JObject Player(int id, int floor, int battle)
    {
        return new JObject { { "userID", id }, { "deepestFloorIndex", floor }, { "deepestBattleIndex", battle } };
    }

    [Fact]
    public void DraftDungeonOpensAtItsLevelAndClimbsAFloorToItsReward()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        long exp = user.exp, recExp = rec.exp;
        DraftDungeonManager dungeon = DraftDungeonManager.Instance;
        dungeon.Initialize(null);
        rec.dungeonInfo = DungeonInfo(0, 3, Player(user.ID, 0, 3), Player(5, 1, 0));
        try
        {
            ServerManager.Instance.SendMSG_giveUserExp(DB.AccountLevelDB.ExpToLevel(GSLevelUnlock.ByFeature("draft dungeon")) - user.exp);
            Assert.True(World.Until(() => !dungeon.IsDisabled()));
            Assert.Equal(2, dungeon.GetFloors().Count);
            Assert.Equal(2, dungeon.GetCurrentRank());
            Assert.Equal(new[] { 2, 2 }, dungeon.GetEnemyGroups().Values.Select(g => g.Count));
            Assert.False(dungeon.IsRewardAvailable());

            dungeon.CompleteBattle(new Dictionary<int, BattleCharacter>(), true);
            Assert.Null(dungeon.ClaimFloorReward());
            dungeon.CompleteBattle(new Dictionary<int, BattleCharacter>(), true);
            Assert.Equal(1, dungeon.GetFloorIndex());
            Assert.Equal(0, dungeon.GetBattleIndex());
            Assert.True(dungeon.IsRewardAvailable());
            Assert.Equal(500, dungeon.ClaimFloorReward().coins);
            Assert.False(dungeon.IsRewardAvailable());

            dungeon.CompleteBattle(new Dictionary<int, BattleCharacter>(), false);
            Assert.True(dungeon.IsStuck());
            dungeon.CompleteBattle(new Dictionary<int, BattleCharacter>(), true);
            Assert.Equal(0, dungeon.GetBattleIndex());
            dungeon.StartOver();
            Assert.False(dungeon.IsStuck());
            Assert.Equal(0, dungeon.GetFloorIndex());
            Assert.Equal(5, dungeon.GetHighScore());
        }
        finally
        {
            user.exp = exp;
            rec.exp = recExp;
            rec.dungeonInfo = null;
            dungeon.Initialize(null);
        }
    }

    [Theory]
    [InlineData(1, 2, 1, 3)]
    [InlineData(1, 0, 2, 2)]
    [InlineData(0, 4, 3, 2)]
    public void DungeonRanksShareTiesAndSkipTheirPlaces(int floor, int battle, int rank, int rankOf92)
    {
        World.LogIn();
        DraftDungeonManager dungeon = DraftDungeonManager.Instance;
        int me = BlitzHelper.currentUser.ID;
        try
        {
            dungeon.Initialize(DungeonInfo(floor, battle, Player(91, 1, 2), Player(92, 1, 0), Player(me, floor, battle), Player(93, 0, 1)).ToObject<DungeonInfo>());
            Assert.Equal(rank, dungeon.GetCurrentRank());
            Assert.Equal(rank, dungeon.GetRank(me));
            Assert.Equal(5, dungeon.GetRank(12345));
            Assert.Equal(rank == 1 ? "t1r1" : "t1r10", dungeon.GetCurrentWeeklyRewards().id);
            Assert.Equal(rankOf92, dungeon.GetRank(92));
        }
        finally
        {
            dungeon.Initialize(null);
        }
    }

    [Fact]
    public void SideQuestsComeFromTheServerAndTheTeamSelectHandsOnItsQuest()
    {
        World.LogIn();
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        LocalUser user = BlitzHelper.currentUser;
        int tutorialEnd = 0;
        Dictionary<int, Character> units = user.units;
        bool pastIntro = false;
        rec.sideQuests = new List<JObject> { new JObject { { "userSideQuestID", 41 }, { "sideQuestID", 1 }, { "complete", 0 } }, new JObject { { "userSideQuestID", 42 }, { "sideQuestID", 1 }, { "units", new JArray(7) }, { "endTS", 1 } } };
        try
        {
            List<UserSideQuest> got = null;
            Singleton<SideQuestManager>.Instance.GetSideQuests(q => got = q);
            Assert.True(World.Until(() => got != null));
            Assert.Equal(new[] { 41, 42 }, got.Select(q => q.userSideQuestID));
            Assert.Same(got, Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests());

            submenu_sideQuestTeamSelect teamSelect = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<submenu_sideQuestTeamSelect>("UI/SubMenus/submenu_sideQuestTeamSelect"));
            UserSideQuest fought = null;
            teamSelect.fightButtonCb = q => fought = q;
            // In the intro and with no heroes yet: the start button's greying and the hero tiles'
            // portraits (scene content not written) are left out.
            user.units = new Dictionary<int, Character>();
            pastIntro = user.keys.TryGetValue(IntroTutorialManager.KEY_TUTORIAL_END_1, out tutorialEnd);
            user.keys.Remove(IntroTutorialManager.KEY_TUTORIAL_END_1);
            teamSelect.Initialize(got[0]);
            Assert.Equal(DB.SideQuestDB.GetSideQuestById(1).localizedName, teamSelect.m_QuestTitleText.text);
            Assert.Equal("0%", teamSelect.m_SuccessRateText.text);
            teamSelect.FightButtonClicked();
            Assert.Same(got[0], fought);
            UnityEngine.Object.Destroy(teamSelect.gameObject);
        }
        finally
        {
            rec.sideQuests = new List<JObject>();
            user.units = units;
            if (pastIntro)
                user.keys[IntroTutorialManager.KEY_TUTORIAL_END_1] = tutorialEnd;
        }
    }

    [Theory]
    [InlineData(0, 0)]
    [InlineData(-5, 0)]
    [InlineData(1, 1)]
    [InlineData(3600, 1)]
    [InlineData(3601, 2)]
    public void HurryingASideQuestCostsEachHourBegun(long secondsLeft, int hours)
    {
        World.LogIn();
        Assert.Equal(hours * GSProperties.ByIdAsInt("side quest hurry cost per hour"), SideQuestManager.sideQuestHurryCost(secondsLeft));
    }

    [Fact]
    public void GoldMineLevelsComeFromTheShippedTable()
    {
        World.LogIn();
        DB.GoldMineDB.Reset();
        Assert.Equal(2000, DB.GoldMineDB.getGoldMineData(2).maxSilver);
        Assert.Equal(3, DB.GoldMineDB.getGoldMineData(3).silverPerSecond);
        Assert.Null(DB.GoldMineDB.getGoldMineData(99));
        Assert.Equal(new[] { 1, 2, 3 }, DB.GoldMineDB.getAllGoldMineItems().Values.Select(i => i.level).OrderBy(l => l));
    }
}
