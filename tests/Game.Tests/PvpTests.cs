/*
 * Drives the game's PvP flows through its menus and checks them against answers queued in
 * Server.Record.pending, keyed by command name. Fight queues a pvp.getOpponents answer, opens the
 * PvP menu and presses fight, then waits for either the versus screen or a new popup. Done clears
 * the cached opponent and closes the menus, so the next step starts from the village. All tests
 * share one running game, so a test that changes keys, the server record or prefs restores them in
 * a finally block. Where the login must carry a change, the test relaunches the game.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

public class PvpTests
{
    /// <summary>
    /// Builds an opponent record in the server's shape: user 900 named Rival, unit 1 of class 1 and
    /// unit 2 of class 2. Its pvpDefenders array holds the single value 2, which makes unit 2 the
    /// defender that OpponentTeamPutsDefendersFirst expects first.
    /// </summary>
    static JObject Rival()
    {
        return new JObject { { "userID", 900 }, { "username", "Rival" }, { "level", 5 }, { "numTrophies", 40 }, { "pvpDefenders", new JArray(2) },
            { "units", new JObject { { "1", new JObject { { "unitID", 1 }, { "classID", 1 }, { "exp", 0 } } }, { "2", new JObject { { "unitID", 2 }, { "classID", 2 }, { "exp", 0 } } } } } };
    }

    /// <summary>Opens the PvP menu from the village and presses fight; the server's opponent is put in its answer.</summary>
    static bool Fight(JObject opponent)
    {
        World.Village();
        Singleton<BrawlManager>.Instance.ClearCachedOpponent();
        // A null opponent queues oppData as null rather than as an empty array.
        // NoOpponentFoundShowsTheArenaIssueAndFightCanBePressedAgain uses this for the no-opponent
        // case.
        Server.Record.pending["pvp.getOpponents"] = new JObject { { "oppData", opponent == null ? null : new JArray(opponent) } };
        VillageManager.Instance.ButtonPvp();
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp));
        // The screen is free to press fight, also for a placed player whose brawl the server has not made yet.
        Assert.True(World.Until(() => !LoadingManager.Instance.m_InputBlocker.activeSelf));
        // Counting the popups before the press means only a popup added by the press ends the
        // wait, not one already open.
        int popups = Popups().Length;
        VillageManager.Instance.GetMenu<menu_Pvp>().StartMatchmaking();
        // Returns true once the versus screen opens or a popup is added. Returns false when
        // neither happens within Until's default 600 frames, which is how a refused fight shows
        // here, since its tooltip adds no popup.
        return World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_PvpVersusMenu) || Popups().Length > popups);
    }

    /// <summary>
    /// Collects the GenericPopup components under the popup manager's object in hierarchy order;
    /// callers press buttons on the last one.
    /// </summary>
    static GenericPopup[] Popups()
    {
        return PopupManager.Instance().GetComponentsInChildren<GenericPopup>();
    }

    /// <summary>
    /// Every fight test ends with this, in its finally block where it has one, so the next test
    /// finds no cached opponent and no open menu.
    /// </summary>
    static void Done()
    {
        Singleton<BrawlManager>.Instance.ClearCachedOpponent();
        // Closing the versus screen goes back to the PvP menu, which is then closed too.
        VillageManager.Instance.CloseAllMenus();
        // Until with a condition that never holds just runs two frames, letting the closed menus
        // go before the second close.
        World.Until(() => false, 2);
        VillageManager.Instance.CloseAllMenus();
        World.Until(() => false, 2);
    }

    /// <summary>A new player's first fights are placement matches: the trainer team stands in for the opponent the server found.</summary>
    [Theory]
    [InlineData(false, "PVP_Trainer")]
    [InlineData(true, "Rival")]
    public void FightFindsTheOpponentAndOpensTheTeamSelect(bool placed, string expected)
    {
        World.Village();
        LocalUser user = BlitzHelper.currentUser;
        // Holding every placement key marks the player as placed, so the queued Rival is fought.
        // Without the keys the fight is a placement match against PVP_Trainer; the two InlineData
        // rows cover both cases.
        foreach (int key in DB.PvpDB.s_PlacementMatchkeys)
            if (placed) user.keys[key] = 1; else user.keys.Remove(key);
        try
        {
            Assert.True(Fight(Rival()));
            Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_PvpVersusMenu));
            // Single throws unless exactly one potential opponent was stored.
            Assert.Equal(expected, BattleInitData.potentialOpponentsData.Single().username);
            // The versus screen takes the place of the PvP menu rather than opening on top of it.
            Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp));
        }
        finally
        {
            // The keys are removed in both runs, so the player is left unplaced afterwards
            // whatever keys they held before.
            foreach (int key in DB.PvpDB.s_PlacementMatchkeys)
                user.keys.Remove(key);
            Done();
        }
    }

    [Fact]
    public void NoOpponentFoundShowsTheArenaIssueAndFightCanBePressedAgain()
    {
        // With no opponent, Fight still returns true, because a popup appears instead of the
        // versus screen.
        Assert.True(Fight(null));
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_PvpVersusMenu));
        Assert.False(VillageManager.Instance.GetMenu<menu_Pvp>().isMatchmaking);
        // The last popup's right button dismisses the arena issue before Done closes the menus.
        Popups().Last().m_RightButton.onClick.Invoke();
        Done();
    }

    /// <summary>
    /// At the last daily chest's kill count, fight shows the max-kill tooltip and refuses the match
    /// once; the next press that day goes on to matchmaking, and the next day refuses once again.
    /// </summary>
    [Fact]
    public void FightAtTheDailyKillCapIsRefusedOnceEachDay()
    {
        World.Village();
        // Saves the PVPKillsMax pref to put back in finally. It is then zeroed so that no earlier
        // refusal counts for these days.
        int refusedOn = BlitzPlayerPrefs.GetInt("PVPKillsMax", 0);
        // The cap is the kill requirement of the last gauntlet chest. The chest count is read
        // first and formatted into the requirements property's name; for example, a count of 3
        // reads the requirement property for chest 3.
        int cap = GSProperties.ByIdAsInt(string.Format(menu_Pvp.GAUNTLET_CHEST_REQUIREMENTS_PROPERY, GSProperties.ByIdAsInt(menu_Pvp.GAUNTLET_CHEST_COUNT_PROPERTY)));
        // The first day's reset is an hour past server time, and the loop's second pass is 86400
        // seconds later. Each pass is therefore a separate day with its own refusal.
        long reset = Server.Now() + 3600;
        BlitzPlayerPrefs.SetInt("PVPKillsMax", 0);
        try
        {
            foreach (long day in new[] { reset, reset + 86400 })
            {
                // That day's login brings the kills and the chest reset time.
                Server.Record.pending["user.login"] = new JObject { { "userData", new JObject { { "pvpDailyKills", cap }, { "pvpChestResetTS", day } } } };
                // Relaunching makes the queued login answer reach the game, and the next assertion
                // proves the new reset time was loaded.
                World.Relaunch();
                Assert.Equal(day, BlitzHelper.currentUser.pvpChestResetTS);
                Assert.False(Tooltip.Get().IsOpen());
                // The first press each day is refused: neither the versus screen nor a popup
                // appears, so Fight returns false.
                Assert.False(Fight(Rival()), "fight at the cap was not refused on the day resetting at " + day);
                Assert.True(Tooltip.Get().IsOpen());
                Assert.Contains(I2.Loc.LocalizationManager.GetTranslation(GSTooltip.ByID("ArenaMaxKill").headerText), Tooltip.Get().GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text));
                // The opponents answer is still queued, which shows the refused press never asked
                // the server for an opponent.
                Assert.True(Server.Record.pending.ContainsKey("pvp.getOpponents"));
                Tooltip.Get().CloseTooltip();
                Done();
                // A second press on the same day goes on to matchmaking and opens the versus
                // screen.
                Assert.True(Fight(Rival()));
                Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_PvpVersusMenu));
                Done();
            }
        }
        finally
        {
            // Restores the pref, drops any answers left unconsumed and relaunches, so later tests
            // get a normal login.
            BlitzPlayerPrefs.SetInt("PVPKillsMax", refusedOn);
            Server.Record.pending.Remove("user.login");
            Server.Record.pending.Remove("pvp.getOpponents");
            World.Relaunch();
        }
    }

    [Fact]
    public void OpponentTeamPutsDefendersFirst()
    {
        pvpOppData opponent = Rival().ToObject<pvpOppData>();
        // GetOpponentTeam must list unit 2, named in pvpDefenders, ahead of unit 1, even though
        // Rival lists unit 1 first.
        Assert.Equal(new[] { 2, 1 }, menu_PvpMatchFound.GetOpponentTeam(opponent).Select(c => c.unitID));
    }

    /// <summary>The battle logs from the server are listed from the PvP menu with the opponent's heroes, and a row opens the battle's stats.</summary>
    [Fact]
    public void BattleLogsAreListedAndARowOpensItsStats()
    {
        World.Village();
        // One side record serves as both the player and the opponent. Its single unit gives the
        // one hero card the row is expected to show.
        JObject side = new JObject { { "userID", 1 }, { "trophies", 40 }, { "trophyChange", 12 },
            { "units", new JArray(new JObject { { "unitNumber", 0 }, { "classID", 1 }, { "lvl", 3 }, { "rank", 1 }, { "power", 120 } }) } };
        Server.Record.pending["pvp.getPVPLogs"] = new JObject { { "PVPLogs", new JArray(
            new JObject { { "oppID", 900 }, { "username", "Rival" }, { "userlevel", 5 }, { "status", 1 }, { "endTime", Server.Now() - 60 }, { "player", side }, { "opponent", side } }) } };
        VillageManager.Instance.ButtonPvp();
        VillageManager.Instance.GetMenu<menu_Pvp>().ShowBattleLogs();
        menu_PvpBattleLogs logs = VillageManager.Instance.GetMenu<menu_PvpBattleLogs>();
        // The rows are waited for over frames rather than checked at once, until exactly one log
        // row is listed.
        Assert.True(World.Until(() => logs.GetComponentsInChildren<listItem_PvpBattleLog>().Length == 1));
        // The opponent's hero shows as a card in the log's row.
        Assert.Single(logs.GetComponentInChildren<listItem_PvpBattleLog>().GetComponentsInChildren<listItem_UnitPvp>());
        logs.GetComponentInChildren<listItem_PvpBattleLog>().OpenBattleStats();
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_PvpBattleStats));
        Done();
    }
    /// <summary>The world ranking from the server is listed, one row per player in rank order, from the PvP menu.</summary>
    [Fact]
    public void WorldLeaderboardListsTheServersRanking()
    {
        World.Village();
        // The users arrive in reverse rank order, so the assertion below proves the list is sorted
        // by rank, not by the order received.
        Server.Record.pending["pvp.getBigBrawlRankings"] = new JObject { { "users", new JArray(
            new JObject { { "userID", 901 }, { "username", "Second" }, { "level", 4 }, { "rank", 2 } },
            new JObject { { "userID", 900 }, { "username", "Rival" }, { "level", 5 }, { "rank", 1 } }) } };
        VillageManager.Instance.ButtonPvp();
        VillageManager.Instance.GetMenu<menu_Pvp>().ShowLeaderboard("world");
        menu_PvpLeaderboard board = VillageManager.Instance.GetMenu<menu_PvpLeaderboard>();
        Assert.True(World.Until(() => board.GetComponentsInChildren<listItem_PvpLeaderboard>().Length == 2));
        // Of all texts on the board, only the two names are kept, in hierarchy order, which is the
        // order they are shown in.
        Assert.Equal(new[] { "Rival", "Second" }, board.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).Where(t => t == "Rival" || t == "Second"));
        Done();
    }
    /// <summary>
    /// A tournament of the login's schedule shows its badge in the village; the badge opens its menu
    /// with the player's standing from the server, and its fight goes through the team select to a
    /// tournament battle whose result comes back on the PvP results screen and leads to the village.
    /// </summary>
    [Fact]
    public void TournamentOfTheLoginScheduleIsFoughtFromItsBadge()
    {
        World.Village();
        PlayerRecord rec = Server.Record;
        System.DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        // The schedule entry is live: pre-start two hours ago, start one hour ago, end in two
        // hours and post-end in three. A login during the test therefore finds the tournament
        // running.
        rec.schedule = new JObject { { "t1", new JObject { { "id", "t1" }, { "event_type", "TournamentEvent" }, { "scheduleItemID", "tournament_1" }, { "hudIcon", "Icon_Tournament" },
            { "preStart", now.AddHours(-2) }, { "start", now.AddHours(-1) }, { "end", now.AddHours(2) }, { "postEnd", now.AddHours(3) } } } };
        // Unit 9302 of class 3 gives the team select a class 3 hero to pick below.
        rec.units[9302] = JObject.FromObject(new Unit(9302, 3, 1, 0, 1, "", null));
        // The event info shows 42 trophies and the end-of-match answer brings 50, so the results
        // screen must show 50 − 42 = +8.
        rec.pending["tournament.getEventInfo"] = new JObject { { "tournamentEvent", new JObject { { "personalTrophies", 42 }, { "personalRank", 3 } } } };
        rec.pending["tournament.getOpponent"] = new JObject { { "oppData", new JArray(Rival()) } };
        rec.pending["tournament.endMatch"] = new JObject { { "tournamentEvent", new JObject { { "personalTrophies", 50 }, { "personalRank", 2 } } } };
        try
        {
            World.Relaunch();
            VillageManager village = VillageManager.Instance;
            UnityEngine.UI.Button badge = null;
            // Allows up to 60 frames for the badge. SingleOrDefault throws if more than one button
            // shows, so exactly one badge is expected.
            Assert.True(World.Until(() => (badge = village.m_TrackingBadgeList.GetComponentsInChildren<UnityEngine.UI.Button>().SingleOrDefault()) != null, 60));
            badge.onClick.Invoke();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_EventTournament)));
            menu_EventTournament menu = village.GetMenu<menu_EventTournament>();
            Assert.True(World.Until(() => menu.GetComponentsInChildren<UnityEngine.UI.Text>(true).Any(t => t.text == "42")));
            menu.ButtonFight();
            SubMenu_PvpTeamSelect select = menu.GetComponentInChildren<SubMenu_PvpTeamSelect>(true);
            Assert.True(World.Until(() => select.gameObject.activeSelf));
            Assert.Equal("Rival", select.m_OpponentName.text);
            // Picks a class 3 panel that is neither an enemy panel nor already selected, that is
            // one from the player's hero list, and presses its info button to pick it.
            select.GetComponentsInChildren<MapHeroPanel>().First(p => p.m_ClassID == 3 && !select.m_EnemyPanels.Contains(p) && !select.m_SelectedPanels.Contains(p)).m_InfoButton.onClick.Invoke();
            select.StartBattle();
            // Loading gets up to 600 frames; the automatic battle below gets up to 6000 frames to
            // reach its results.
            Assert.True(World.Until(() => BattleManager.Instance() != null && BattleManager.Instance().loadingComplete, 600));
            Assert.True(BattleInitData.tournament);
            menu_BattleOptions.ToggleAutoBattle(true);
            RewardSequencePVP2 results = null;
            // The results must be shown and the endMatch answer consumed, which proves the game
            // reported the match to the server.
            Assert.True(World.Until(() => (results = BattleUIManager.Instance().rewardSequencePVP).gameObject.activeInHierarchy && !rec.pending.ContainsKey("tournament.endMatch"), 6000));
            results.UpdateValuesEvent(); // as its animation calls it
            Assert.Equal("+8", results.m_PlayerTrophyChangeText.text);
            // Okay is pressed twice to leave the results and go back toward the village.
            results.ButtonOkay();
            results.ButtonOkay();
            Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
        }
        finally
        {
            // Clears the schedule, the unit and the tournament answers, and drops
            // TournamentEvent's cached state. The relaunch then logs in without the tournament.
            rec.schedule = new JObject();
            rec.units.Remove(9302);
            foreach (string cmd in new[] { "tournament.getEventInfo", "tournament.getOpponent", "tournament.endMatch" })
                rec.pending.Remove(cmd);
            TournamentEvent.currentState = null;
            World.Relaunch();
        }
    }

    /// <summary>Once the week's tournament has ended, the PvP menu shows its final standings; closing them shows what the player won.</summary>
    [Fact]
    public void EndedTournamentShowsItsStandingsAndClosingThemShowsTheRewards()
    {
        World.Village();
        LocalUser user = BlitzHelper.currentUser;
        foreach (int key in DB.PvpDB.s_PlacementMatchkeys)
            user.keys[key] = 1;
        bool dropped = false;
        // Waits until an ended-brawl request made now has called back, before the ended brawl
        // below is set up.
        Singleton<BrawlManager>.Instance.GetEndedBrawl(r => dropped = true);
        Assert.True(World.Until(() => dropped));
        // The brawl ended a minute ago, with the player ranked 2 and Rival ranked 1.
        JObject brawl = new JObject { { "tier", 1 }, { "week", 3 }, { "end", Server.Now() - 60 }, { "users", new JArray(
            new JObject { { "userID", user.ID }, { "username", "Me" }, { "rank", 2 }, { "trophies", 30 } },
            new JObject { { "userID", 900 }, { "username", "Rival" }, { "rank", 1 }, { "trophies", 50 } }) } };
        Server.Record.brawl = brawl;
        // The answer's one added item is what the rewards screen shows once the standings are
        // closed.
        Server.Record.pending["pvp.getEndedBrawl"] = new JObject { { "endedBrawl", brawl }, { "itemsAdded", new JArray(new JObject { { "itemID", 301 }, { "quantity", 1 } }) } };
        try
        {
            VillageManager.Instance.ButtonPvp();
            subMenu_TournamentEnd end = VillageManager.Instance.GetMenu<menu_Pvp>().subMenuTournamentEnd;
            Assert.True(World.Until(() => end.GetComponentsInChildren<listItem_PvpLeaderboardEnd>().Length == 2));
            // The player's own rank text must read 2, found by name among all texts, including
            // inactive ones.
            Assert.Contains(end.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.name == "m_TxtRank" && t.text == "2");
            end.CloseMenu();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_ShowRewards)));
        }
        finally
        {
            foreach (int key in DB.PvpDB.s_PlacementMatchkeys)
                user.keys.Remove(key);
            Server.Record.brawl = null;
            // After the record's brawl is cleared, the ended brawl is asked for once more, with no
            // callback.
            Singleton<BrawlManager>.Instance.GetEndedBrawl(null);
            Done();
        }
    }

    /// <summary>
    /// The team select shows the player and the opponent's heroes; a hero picked from its list and the
    /// fight button start the PvP battle, which the player flees through its results back to the village.
    /// </summary>
    [Fact]
    public void TeamSelectShowsBothTeamsAndItsFightStartsTheBattle()
    {
        World.Village();
        GameServer.PlayerRecord rec = Server.Record;
        long exp = rec.exp;
        JObject brawl = rec.brawl;
        // The server's record holds the PvP level with its level-ups claimed and a rogue; a login brings them.
        List<int> lent = new List<int>(DB.PvpDB.s_PlacementMatchkeys);
        // Lends the placement keys and the account level keys from level 1 up to the level that
        // unlocks PvP. Keys the record already holds are taken out of the list, so finally removes
        // only what was lent.
        for (int level = 1; level <= GSLevelUnlock.ByFeature("pvp"); level++)
            lent.Add(DB.AccountLevelDB.GetAccountLevelData(level).keyID);
        lent.RemoveAll(key => rec.keys.ContainsKey(key));
        foreach (int key in lent)
            rec.keys[key] = 1;
        // Exp is set to exactly the experience for the PvP unlock level.
        rec.exp = DB.AccountLevelDB.ExpToLevel(GSLevelUnlock.ByFeature("pvp"));
        // A running brawl that ends in an hour, with the player alone in it at rank 2 with 0
        // trophies.
        rec.brawl = JObject.Parse("{'tier':1,'week':3,'end':" + (Server.Now() + 3600) + ",'users':[{'userID':" + rec.userID + ",'username':'Me','rank':2,'trophies':0}]}");
        rec.units[9301] = JObject.FromObject(new Unit(9301, 3, 1, 0, 1, "", null));
        // The relaunch comes before matchOver is queued, so only the match's end consumes that
        // answer.
        World.Relaunch();
        rec.pending["pvp.matchOver"] = JObject.Parse("{'itemsAdded':[{'itemID':201,'quantity':3}]}");
        LocalUser user = BlitzHelper.currentUser;
        try
        {
            Assert.True(Fight(Rival()));
            SubMenu_PvpTeamSelect select = VillageManager.Instance.GetMenu<menu_PvpVersusMenu>().m_TeamSelect;
            Assert.Equal(user.GetUsername(), select.m_PlayerName.text);
            // Both of Rival's units show as active enemy panels.
            Assert.Equal(2, select.m_EnemyPanels.Count(p => p.gameObject.activeSelf));
            MapHeroPanel hero = select.GetComponentsInChildren<MapHeroPanel>().First(p => p.m_ClassID == 3 && !select.m_EnemyPanels.Contains(p) && !select.m_SelectedPanels.Contains(p));
            hero.m_InfoButton.onClick.Invoke();
            select.StartBattle();
            Assert.True(World.Until(() => BattleManager.Instance() != null && BattleManager.Instance().loadingComplete, 600));
            Assert.Equal(3, BattleInitData.heroes.Single().classID);
            // The battle gets exactly one hero, of class 3, and one enemy team whose classes sort
            // descending to 2 and 1.
            Assert.Equal(new[] { 2, 1 }, BattleInitData.enemies.Single().Select(c => c.classID).OrderByDescending(c => c));
            menu_BattleOptions.ToggleAutoBattle(true);
            menu_BattleOptions.Get().Flee();
            // Flee raises a popup, and its left button is pressed to go on to the results.
            Popups().Last().m_LeftButton.onClick.Invoke();
            RewardSequencePVP2 results = null;
            Assert.True(World.Until(() => BattleUIManager.Instance() != null && (results = BattleUIManager.Instance().rewardSequencePVP).gameObject.activeSelf, 600));
            results.ButtonOkay();
            results.ButtonOkay();
            Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
            // The match's leftover rewards wait in the PvP menu's daily chest; its tap leads to the reward screen, which uses the chest up.
            VillageManager.Instance.ButtonPvp();
            menu_Pvp pvp = VillageManager.Instance.GetMenu<menu_Pvp>();
            Assert.True(World.Until(() => pvp.gauntletChestButton.gameObject.activeSelf));
            pvp.ButtonGauntletChest();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence), 300));
            VillageManager.Instance.GetMenu<RewardSequenceScreen>().CloseMenu();
            Assert.False(pvp.gauntletChestButton.gameObject.activeSelf);
            // Once the chest is used, the uncollected rewards stored in PlayerPrefs must be gone.
            Assert.True(string.IsNullOrEmpty(PlayerPrefs.GetString(menu_Pvp.UNCOLLECTED_REWARDS_JSON_KEY, null)));
            Done();
        }
        finally
        {
            // Removes only the lent keys, then restores the unit, exp and brawl, and relaunches so
            // the login carries the original record.
            foreach (int key in lent)
                rec.keys.Remove(key);
            rec.units.Remove(9301);
            rec.exp = exp;
            rec.brawl = brawl;
            World.Relaunch();
        }
    }
}
