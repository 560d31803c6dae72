/*
 * Drives the draft dungeon and side quests against the fake server's record. Each test writes
 * dungeon info, side quests, extra heroes, exp or pending answers into the record, then relaunches
 * or logs in so the game loads them, and acts through the village menus as a player would. Each
 * finally block puts back the record's and the client's exp, clears what was written, and drops
 * the added heroes. DungeonInfo and Player build the JSON shapes that the record serves and that
 * DraftDungeonManager initializes from.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ServerObjects;
using Xunit;

public class DungeonAndQuestTests
{
    /// <summary>
    /// The player's current and deepest positions are set to the same floor and battle. weekInfo
    /// carries the week's timing values.
    /// </summary>
    static JObject DungeonInfo(int floor, int battle, params JObject[] players)
    {
        return new JObject
        {
            { "week", 7 }, { "tier", 1 }, { "floorIndex", floor }, { "battleIndex", battle }, { "deepestFloorIndex", floor }, { "deepestBattleIndex", battle },
            { "floors", new JArray(new JObject { { "floorID", "floor1" } }, new JObject { { "floorID", "floor2" } }, new JObject { { "floorID", "gone" } }) },
            { "players", new JArray(players) }, { "weekInfo", new JObject { { "leftSecs", 86400 }, { "timeOffsetSecs", 5 }, { "lockWeekSecs", 60 } } }
        };
    }

    /// <summary>
    /// One leaderboard entry: a user ID and the deepest floor and battle that user has reached.
    /// </summary>
    static JObject Player(int id, int floor, int battle)
    {
        return new JObject { { "userID", id }, { "deepestFloorIndex", floor }, { "deepestBattleIndex", battle } };
    }

    /// <summary>
    /// The first unit ID for added heroes. LogInWithHeroes uses consecutive IDs from here, and
    /// DropHeroes relies on that.
    /// </summary>
    const int HERO = 8801;

    /// <summary>The server's record holds heroes of these classes; the game is started again so that its login brings them.</summary>
    static void LogInWithHeroes(params int[] classIDs)
    {
        for (int i = 0; i < classIDs.Length; i++)
            GameServer.Server.Record.units[HERO + i] = JObject.FromObject(new Unit(HERO + i, classIDs[i], 1, 0, 1, "", null));
        // A relaunch is needed because the client only takes units from the record at login.
        World.Relaunch();
    }

    static void DropHeroes()
    {
        // Removes IDs upward from HERO until the record has none left at the next ID, and removes
        // each from the client as well. A gap in the IDs would stop it early.
        for (int id = HERO; GameServer.Server.Record.units.Remove(id); id++)
            UnitManager.removeUnit(id, "test");
    }

    [Fact]
    public void DraftDungeonOpensAtItsLevelAndFightsItsNextBattleFromItsMenu()
    {
        World.Village();
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        long exp = rec.exp;
        // Exactly the account experience for the level that unlocks the draft dungeon, so the
        // village opens its menu.
        rec.exp = DB.AccountLevelDB.ExpToLevel(GSLevelUnlock.ByFeature("draft dungeon"));
        // The player is at floor 0, battle 3. A second player is deeper, at floor 1.
        rec.dungeonInfo = DungeonInfo(0, 3, Player(rec.userID, 0, 3), Player(5, 1, 0));
        // An empty answer for the battle's result. The record removes it when the call is
        // answered, and the wait below uses that removal.
        rec.pending["dungeon.battleOver"] = new JObject();
        try
        {
            LogInWithHeroes(1, 2, 3, 4);
            VillageManager village = VillageManager.Instance;
            village.ButtonDraftDungeon();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_DraftDungeon)));
            menu_DraftDungeon menu = village.GetMenu<menu_DraftDungeon>();
            // One panel per floor that the data knows, its battles numbered on from the floor before.
            Assert.Equal(Enumerable.Range(1, 10).Select(n => n.ToString()), menu.GetComponentsInChildren<listItem_DraftDungeonPanel>().SelectMany(p => p.m_BattleNumbers.Select(t => t.text)));

            UnityEngine.PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
            menu.ButtonFight();
            // The player picks the first hero offered for each empty place.
            Assert.True(World.Until(() => BattleUIManager.Instance() != null && BattleUIManager.Instance().draftDungeonMenu.isActiveAndEnabled, 3000));
            // Each pass clicks the first button offered, then pauses, until the draft menu closes.
            // The pause's condition never holds and its result is ignored, so it only lets frames
            // pass.
            while (BattleUIManager.Instance().draftDungeonMenu.isActiveAndEnabled)
            {
                BattleUIManager.Instance().draftDungeonMenu.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
                World.Until(() => false, 30);
            }
            // A battle is a wave of the run; once won, its result goes to the server and the player may leave.
            menu_DraftDungeonPostBattle won = BattleUIManager.Instance().draftDungeonPostBattle;
            // A won wave shows the post-battle menu, and the consumed pending entry shows that the
            // result reached the server.
            Assert.True(World.Until(() => won.isActiveAndEnabled && !rec.pending.ContainsKey("dungeon.battleOver"), 6000));
            won.ButtonLeave();
            World.Village();
        }
        finally
        {
            rec.exp = exp;
            // The client's copy is put back too, because the relaunch loaded the raised exp into
            // it.
            BlitzHelper.currentUser.exp = exp;
            rec.dungeonInfo = null;
            rec.pending.Remove("dungeon.battleOver");
            DropHeroes();
        }
    }

    [Fact]
    public void FloorRewardIsClaimedFromTheDungeonMenuAndTheRunStartsOver()
    {
        World.Village();
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        long exp = rec.exp;
        rec.exp = DB.AccountLevelDB.ExpToLevel(GSLevelUnlock.ByFeature("draft dungeon"));
        // The first floor is cleared and its reward not yet claimed.
        rec.dungeonInfo = DungeonInfo(1, 0, Player(rec.userID, 1, 0));
        // Marks the cleared floor's reward as claimable in the record that login loads.
        rec.dungeonInfo["rewardAvailable"] = true;
        rec.pending["dungeon.claimFloorReward"] = JObject.Parse("{'curAdded':[{'currencyType':2,'amount':500}]}");
        try
        {
            World.Relaunch();
            VillageManager village = VillageManager.Instance;
            village.ButtonDraftDungeon();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_DraftDungeon)));
            menu_DraftDungeon menu = village.GetMenu<menu_DraftDungeon>();
            Assert.True(DraftDungeonManager.Instance.IsRewardAvailable());
            menu.ButtonClaimReward();
            // Claiming uses the pending answer and shows the rewards menu. Afterwards the manager
            // no longer reports a reward.
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_ShowRewards)));
            Assert.False(DraftDungeonManager.Instance.IsRewardAvailable());
            village.CloseMenu(VillageManager.MenuType.Menu_ShowRewards);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_ShowRewards)));

            menu.ButtonStartOver();
            // Starting over sets the floor back to 0, while the high score keeps a value.
            Assert.Equal(0, DraftDungeonManager.Instance.GetFloorIndex());
            Assert.Equal(5, DraftDungeonManager.Instance.GetHighScore());
            village.CloseMenu(VillageManager.MenuType.Menu_DraftDungeon);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DraftDungeon)));
        }
        finally
        {
            rec.exp = exp;
            BlitzHelper.currentUser.exp = exp;
            rec.dungeonInfo = null;
            rec.pending.Remove("dungeon.claimFloorReward");
        }
    }

    /// <summary>
    /// Players rank by floor, then by battle. Tied players share a rank, and the next rank skips
    /// the places they took. Against 91 (1,2), 92 (1,0) and 93 (0,1): at (1,2) the player ties 91
    /// for 1 and 92 comes 3rd. At (1,0) the player and 92 share 2. At (0,4) 91 is 1st, 92 2nd and
    /// the player 3rd.
    /// </summary>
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
            // The JSON is converted into the DungeonInfo type that Initialize takes, the same
            // shape the server sends.
            dungeon.Initialize(DungeonInfo(floor, battle, Player(91, 1, 2), Player(92, 1, 0), Player(me, floor, battle), Player(93, 0, 1)).ToObject<DungeonInfo>());
            Assert.Equal(rank, dungeon.GetCurrentRank());
            Assert.Equal(rank, dungeon.GetRank(me));
            // A user not on the list ranks one place after all four entries.
            Assert.Equal(5, dungeon.GetRank(12345));
            // Rank 1 has its own weekly reward entry. Every other rank in these cases shares a
            // single entry.
            Assert.Equal(rank == 1 ? "t1r1" : "t1r10", dungeon.GetCurrentWeeklyRewards().id);
            Assert.Equal(rankOf92, dungeon.GetRank(92));
        }
        finally
        {
            // Clearing the manager keeps these made-up players out of later tests.
            dungeon.Initialize(null);
        }
    }

    [Fact]
    public void SideQuestIsAcceptedFromTheBoardWithTheTeamPicked()
    {
        World.Village();
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        // One incomplete side quest, quest 1, for the board to list.
        rec.sideQuests = new List<JObject> { new JObject { { "userSideQuestID", 41 }, { "sideQuestID", 1 }, { "complete", 0 } } };
        rec.pending["quest.acceptSideQuest"] = new JObject();
        try
        {
            // A druid for the quest's Gaea place, a knight for the other.
            LogInWithHeroes(2, 1);
            VillageManager village = VillageManager.Instance;
            village.ButtonQuests();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests)));
            menu_SideQuests menu = village.GetMenu<menu_SideQuests>();
            UnityEngine.UI.Button[] rows = null;
            // rows is assigned inside the condition, so it holds the quest rows from the poll that
            // found some.
            Assert.True(World.Until(() => (rows = menu.GetComponentsInChildren<UnityEngine.UI.Button>().Where(b => b.name.StartsWith("QuestRow")).ToArray()).Length > 0));
            UnityEngine.UI.Button row = Assert.Single(rows);
            // The row shows the quest's localized name, and the team select opened by the row
            // shows the same name as its title.
            Assert.Equal(DB.SideQuestDB.GetSideQuestById(1).localizedName, row.GetComponentInChildren<UnityEngine.UI.Text>().text);
            row.onClick.Invoke();
            submenu_sideQuestTeamSelect teamSelect = menu.GetComponentInChildren<submenu_sideQuestTeamSelect>();
            Assert.Equal(DB.SideQuestDB.GetSideQuestById(1).localizedName, teamSelect.m_QuestTitleText.text);
            // Auto team fills the quest's places from the heroes loaded at relaunch, so hero IDs
            // are available for acceptance.
            teamSelect.ButtonAutoTeam();
            Assert.NotNull(teamSelect.GetHeroIDsForQuest());
            teamSelect.FightButtonClicked();
            // Acceptance is done once its pending answer has been consumed and the team select has
            // hidden itself.
            Assert.True(World.Until(() => !rec.pending.ContainsKey("quest.acceptSideQuest") && !teamSelect.gameObject.activeSelf));
            village.CloseMenu(VillageManager.MenuType.Menu_SideQuests);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests)));
        }
        finally
        {
            // An empty list, not null, so the next login finds no side quests.
            rec.sideQuests = new List<JObject>();
            rec.pending.Remove("quest.acceptSideQuest");
            DropHeroes();
        }
    }
}
