/*
 * Fills the test server's record with schedule rows, news, pending answers and items, then brings
 * the game to a state that reads them: a relaunch, a login or a news check. It then drives the
 * village, map and battle screens to check each event kind's badges, menus, banners, states and
 * timers. Row builds schedule rows timed in hours around the server's current time, and Schedule
 * stores them and relaunches. Each test undoes its changes in finally, most by calling Schedule
 * with no rows, which relaunches on an empty schedule so later tests start without these events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EventTests
{
    /// <summary>
    /// Times are hours from the current DB time, with a one-hour pre phase before start and a
    /// one-hour post phase after end. Row(..., -1, 1) gives preStart −2h, start −1h, end +1h and
    /// postEnd +2h, so the event runs now. (0.5, 2) is still in its pre phase and (−2, −0.5) in its
    /// post phase; the hero-state theory maps these to ComingSoon, New and Hidden.
    /// </summary>
    static JObject Row(string id, string type, string item, double startH, double endH)
    {
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        return new JObject
        {
            { "id", id }, { "event_type", type }, { "scheduleItemID", item }, { "preStart", now.AddHours(startH - 1) },
            { "start", now.AddHours(startH) }, { "end", now.AddHours(endH) }, { "postEnd", now.AddHours(endH + 1) }
        };
    }

    /// <summary>Logs in again as the game does, so the login answer brings the server's schedule.</summary>
    internal static void LogInAgain()
    {
        // Sends user.login with the record's id and password through the same WWW call the game
        // uses, then waits up to 3000 for the callback. Only the arrival of an answer is checked,
        // not its contents.
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        ServerObjects.ServerObj_Response answer = null;
        string login = JsonConvert.SerializeObject(new Dictionary<string, string> { { "cmd", "user.login" }, { "userID", "" + rec.userID }, { "pass", rec.pass } });
        ServerManager.Instance.SendWWWMessage("json", login, "login", null, r => answer = r);
        Assert.True(World.Until(() => answer != null, 3000));
    }

    [Fact]
    public void ScheduleNamingAChallengeAndAProgressionEventShowsBothFromTheirBadgeAndNews()
    {
        Village();
        JObject challengeRow = Row("s1", "ChallengeEvent", "ce_coast", -1, 1);
        // hudIcon names the badge sprite, which is how the two badges are told apart below.
        challengeRow["hudIcon"] = "Icon_Challenge";
        JObject progressionRow = Row("s2", "ProgressionEvent", "pe_summon", -1, 1);
        progressionRow["hudIcon"] = "Icon_Progression";
        long now = DBTimeHelper.GetCurrentDBTimestamp();
        try
        {
            // The village loads the event menus of the login's schedule.
            Schedule(challengeRow, progressionRow);
            VillageManager village = VillageManager.Instance;
            // Popups already open are noted here so that only the popups this test causes are
            // confirmed at the end.
            GenericPopup[] before = PopupManager.Instance().GetComponentsInChildren<GenericPopup>();
            // The badges are laid out again each second.
            Button[] badges = null;
            // badges is reassigned on every check, so after the wait it holds the array that had
            // two buttons.
            Assert.True(World.Until(() => (badges = village.m_TrackingBadgeList.GetComponentsInChildren<Button>()).Length == 2, 60));
            Button badge = badges.Single(b => b.GetComponent<Image>().sprite.name == "Icon_Challenge");
            badge.onClick.Invoke();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));
            menu_EventChallenge challenge = village.GetMenu<menu_EventChallenge>();
            Assert.Contains(LocUtil.Localize("TXT_Event_CoastChallenge_Title"), challenge.GetComponentsInChildren<Text>().Select(t => t.text));
            // One row per battle in order; only the first can be fought.
            Button[] rows = challenge.GetComponentsInChildren<Button>().Where(b => b.name.StartsWith("BattleRow")).ToArray();
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.GetComponentInChildren<Text>().text));
            Assert.Equal(new[] { true, false }, rows.Select(r => r.interactable));
            village.CloseMenu(VillageManager.MenuType.Menu_EventChallenge);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));

            // The news row names pe_summon as its EventScheduleID and is live from 3600 before
            // this timestamp to 3600 after it; its page is expected to lead to the progression
            // event's menu.
            News(new JArray { new JObject { { "id", "n1" }, { "newsType", "event" }, { "title", "Summon rush" }, { "EventScheduleID", "pe_summon" }, { "startTime", now - 3600 }, { "endTime", now + 3600 } } });
            village.ButtonMail();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_Mail)));
            NewsMenuEvent page = village.GetMenu<menu_Mail>().GetComponentInChildren<NewsMenuEvent>();
            page.GetComponentInChildren<Button>().onClick.Invoke();
            // Following the news closes the mail menu while the progression menu opens, so the
            // wait needs both conditions.
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_EventProgression) && !village.IsMenuOpen(VillageManager.MenuType.Menu_Mail)));
            menu_EventProgression progression = village.GetMenu<menu_EventProgression>();
            Assert.Contains(LocUtil.Localize("TXT_Event_SummonRush_Title"), progression.GetComponentsInChildren<Text>().Select(t => t.text));
            // The personal goal, then the shared one, each with its reward.
            Assert.Equal(new[] { "Ico_Item_401", "Ico_Item_2" }, progression.GetComponentsInChildren<SpriteSwapper>().Where(s => s.name == "Icon").Select(s => s.GetComponent<Image>().sprite.name));
            village.CloseMenu(VillageManager.MenuType.Menu_EventProgression);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_EventProgression)));
            // The mail screen's first opening tells its tutorial story in a popup.
            foreach (GenericPopup story in PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Except(before))
                story.m_RightButton.onClick.Invoke();
        }
        finally
        {
            // Runs even when an assertion fails: an empty news list is fetched and the schedule is
            // emptied with a relaunch, so no event leaks into other tests.
            News(new JArray());
            Schedule();
        }
    }

    /// <summary>The server's schedule holds these rows; the game is launched again, so that its login brings them and the village loads what they need.</summary>
    static void Schedule(params JObject[] rows)
    {
        // Rows are keyed by their id. The record's whole schedule is replaced, so Schedule() with
        // no rows clears it.
        GameServer.Server.Record.schedule = new JObject(rows.Select(r => new JProperty((string)r["id"], r)));
        World.Relaunch();
    }

    static void News(JArray news)
    {
        // The news list is parked as the pending reply to news.getNews. A news check is then run
        // and awaited for up to 3000, so the client holds the news before any menu reads it.
        GameServer.Server.Record.pending["news.getNews"] = new JObject { { "news", news } };
        bool done = false;
        NewsManager.CheckForNews(() => done = true);
        Assert.True(World.Until(() => done, 3000));
    }

    static VillageManager Village()
    {
        World.Village();
        return VillageManager.Instance;
    }

    [Fact]
    public void CollectingTheHeroOfAPersonalEventSchedulesIt()
    {
        // The manager lives from the game's start until a restart, so the game is started afresh.
        World.Relaunch();
        // One challenge row, pe_s, running now, waits as the answer to the personal-event schedule
        // request.
        GameServer.Server.Record.pending["village.getPersonalEventSchedule"] = new JObject { { "personalEventSchedule", new JObject { { "pe_s", Row("pe_s", "ChallengeEvent", "ce_coast", -1, 1) } } } };
        try
        {
            Assert.True(PersonalEventManager.Instance != null, "no manager");
            // The condition is never true, so this only lets a wait of 5 pass. No challenge event
            // may start before the hero is collected.
            World.Until(() => false, 5);
            Assert.Empty(ChallengeEvent.currentEvents);
            // The test expects collecting a hero of pe_mage's class (unit id 9501, as a summon) to
            // start the pending challenge event; before that, none ran.
            UnitManager.addUnits(new[] { Character.FromCharacter(GSCharacter.ByClassID(GSPersonalEvent.ByID("pe_mage").ClassID), 0, 1, 9501) }, "summon");
            Assert.True(World.Until(() => ChallengeEvent.currentEvents.Count == 1));
            Assert.Equal("pe_s", ChallengeEvent.currentEvents[0].schedule.id);
        }
        finally
        {
            UnitManager.removeUnit(9501, "test");
            GameServer.Server.Record.pending.Remove("village.getPersonalEventSchedule");
            // The fetched row lands in the static schedule table, so it is removed from that table
            // as well as from the pending answers.
            GSStaticData<GSSchedule>.data.Remove("pe_s");
        }
    }

    [Theory]
    [InlineData(0.5, 2, HeroState.ComingSoon)]
    [InlineData(-1, 2, HeroState.New)]
    [InlineData(-2, -0.5, HeroState.Hidden)]
    public void AHerosEventStateFollowsItsSchedulePhase(double startH, double endH, HeroState expected)
    {
        World.LogIn();
        // The phase states are pre ComingSoon, main New and post Hidden. The schedule row cs
        // points at c1 through its scheduleItemID.
        GSStaticData<GSCharacterEvent>.RuntimeFill(JsonConvert.DeserializeObject<Dictionary<string, GSCharacterEvent>>(
            "{ 'c1': { 'id': 'c1', 'characterID': 'hero_mage', 'preState': 'ComingSoon', 'mainState': 'New', 'postState': 'Hidden' } }"));
        GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule> { { "cs", Row("cs", "CharacterEvent", "c1", startH, endH).ToObject<GSSchedule>() } });
        try
        {
            CharacterEvent e = (CharacterEvent)Assert.Single(GSSchedule.GetSchedulablesForCurrentDate());
            Assert.Equal(expected, e.CurrentState);
            Assert.Equal(GSCharacter.ByID("hero_mage").classID, e.ClassID);
            // currentEvent is set only while the event is in its main phase; in the other two
            // phases it stays null.
            Assert.Equal(expected == HeroState.New ? e : null, CharacterEvent.currentEvent);
        }
        finally
        {
            GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule>());
            // Clears the cached character events filled above.
            new GSCharacterEvent().ClearStaticCache();
        }
    }

    [Fact]
    public void ResetableActionStoresTheServersTimerAndTellsListeners()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        long exp = user.exp;
        Dictionary<int, int> items = new Dictionary<int, int>(user.items);
        // Kept so that the tutorial key is removed afterwards only if this test added it.
        bool pastIntro = user.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1);
        string key = "RESETPREF_" + ResetTimerManager.ResetType.freeSummon;
        // Dropping the stored value makes the pref checked below come from this run's server
        // answer.
        PlayerPrefs.DeleteKey(key);
        ResetTimerManager.ResetTime[] told = null;
        ResetTimerManager.TimersUpdated listener = t => told = t;
        ResetTimerManager.OnTimersUpdated += listener;
        try
        {
            // These three steps make the player level 3, past the intro and without the daily
            // summon key before the check runs. The first try then succeeds and tells the
            // listeners, and the second try is refused.
            user.exp = DB.AccountLevelDB.ExpToLevel(3);
            user.keys[IntroTutorialManager.KEY_TUTORIAL_END_1] = 1;
            user.items.Remove(ResetTimerManager.DAILY_SUMMON_KEY_ID);
            ResetTimerManager.DailyKeyTimeCheck();
            Assert.True(ResetTimerManager.TryingResetableAction(ResetTimerManager.ResetType.freeSummon));
            Assert.True(World.Until(() => told != null));
            Assert.False(ResetTimerManager.TryingResetableAction(ResetTimerManager.ResetType.freeSummon));
            Assert.Equal(GameServer.Server.Record.resetTimers[(int)ResetTimerManager.ResetType.freeSummon], PlayerPrefs.GetInt(key));
            // Just reset: the next free summon is a whole period away, so a second check asks nothing.
            Assert.InRange(ResetTimerManager.TimeTillNextReset(ResetTimerManager.ResetType.freeSummon), 86300, 86410);
            ResetTimerManager.DailyKeyTimeCheck();
            // After the timer has just been reset, a second check still leaves the action refused.
            Assert.False(ResetTimerManager.TryingResetableAction(ResetTimerManager.ResetType.freeSummon));
        }
        finally
        {
            // Unsubscribed so the static event keeps no listener from this test.
            ResetTimerManager.OnTimersUpdated -= listener;
            user.exp = exp;
            // items is swapped back to the copy taken before, which also restores the removed
            // daily key.
            user.items = items;
            if (!pastIntro)
                user.keys.Remove(IntroTutorialManager.KEY_TUTORIAL_END_1);
        }
    }

    /// <summary>A store event's village badge opens the shop on the event's tab, where its item alone carries the event's bonus and timer banners.</summary>
    [Fact]
    public void StoreEventsBadgeOpensTheShopOnItsTabWithItsItemMarked()
    {
        Village();
        JObject row = Row("se", "StoreEvent", "se_keys", -1, 1);
        row["hudIcon"] = "Icon_KeySale";
        try
        {
            Schedule(row);
            VillageManager village = VillageManager.Instance;
            Button badge = null;
            // SingleOrDefault gives null while no badge is laid out and throws if more than one
            // appears, so the wait also requires exactly one badge.
            Assert.True(World.Until(() => (badge = village.m_TrackingBadgeList.GetComponentsInChildren<Button>().SingleOrDefault()) != null, 60));
            badge.onClick.Invoke();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_Shop)));
            listItem_Shop[] rows = village.GetMenu<menu_Shop>().GetComponentsInChildren<listItem_Shop>();
            // Every listed row belongs to the keys tab, which shows the badge opened the shop on
            // the event's tab.
            Assert.All(rows, r => Assert.Equal((int)menu_Shop.StoreCategory.keys, r.m_StoreObj.tabID));
            // Only the event's item shows the bonus banner; both its banners take the event's colours.
            listItem_Shop marked = rows.Single(r => r.transform.Find("BonusBanner").gameObject.activeSelf);
            // The marked item must be store object 1, carrying the bonus text and the two banner
            // colours expected for this event.
            Assert.Equal(1, marked.m_StoreObj.ID);
            Assert.Equal("+20% bonus", marked.GetComponentsInChildren<Text>().Single(t => t.name == "txtBonusBanner").text);
            Assert.Equal(new[] { ColorConstants.FromHex("#FFC83C"), ColorConstants.FromHex("#D04040") }, new[] { "BonusBanner", "TimeBanner" }.Select(b => marked.transform.Find(b).GetComponent<Image>().color));
            village.CloseMenu(VillageManager.MenuType.Menu_Shop);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_Shop)));
        }
        finally { Schedule(); }
    }

    /// <summary>While a hero's event runs, the hero grid shows the hero as there for a limited time.</summary>
    [Fact]
    public void CharacterEventsHeroShowsLimitedTimeInTheHeroGrid()
    {
        Village();
        try
        {
            Schedule(Row("ch", "CharacterEvent", "hero_rogue", -1, 1));
            VillageManager village = VillageManager.Instance;
            village.ButtonHeroCollection();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid)));
            // Assert.Single with a filter passes only when exactly one row of the whole grid
            // carries the limited-time note.
            Assert.Single(village.GetMenu<menu_HeroGrid>().GetComponentsInChildren<listItem_Character>(), r => r.m_NotificationText.text == LocUtil.Localize("TXT_SCRIPTS_ListItemCharacter_LimitedTime"));
            village.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid)));
        }
        finally { Schedule(); }
    }

    /// <summary>
    /// The team select shows the running exp event's bonus on its fight button and on a picked hero, and the dice event's dice
    /// with their multipliers; a tap on the white die rolls a hero into the next slot and spends that die alone.
    /// </summary>
    [Fact]
    public void TeamSelectShowsTheExpPeriodsBannerAndTheDiceBonusesAndRollsADie()
    {
        MapTests.Heroes();
        // Two white dice and one gold die go into the server's items before the relaunch, so the
        // picker loads them.
        GameServer.Server.Record.items[subMenu_HeroPicker.WHITE_DICE_ID] = 2;
        GameServer.Server.Record.items[subMenu_HeroPicker.GOLD_DICE_ID] = 1;
        try
        {
            Schedule(Row("xp", "ExpEvent", "xp_double", -1, 1), Row("dice", "DiceEvent", "dice_1", -1, 1));
            menu_Map map = MapTests.OpenMap();
            map.ButtonOpenHeroPicker();
            subMenu_HeroPicker picker = map.heroPicker;
            // Every slot is emptied first, so the picked hero and the rolled hero are the only two
            // selections.
            for (int slot = 0; slot < picker.GetSelectedUnits().Length; slot++)
                picker.ButtonClearSlot(slot);
            // Tapping the info button of the first hero panel that is not a die picks that hero.
            // Its window and the fight button then show the exp event's bonus.
            picker.GetComponentsInChildren<MapHeroPanel>().First(p => !p.IsItem() && p.GetUnitID() > 0).m_InfoButton.onClick.Invoke();
            Assert.Equal("+100 XP", picker.m_FightButtonEventText.text);
            Assert.Equal("+100 XP", VillageManager.Instance.m_MapHeroWindows.m_Windows[0].m_EventText.text);
            // Dice panels are the ones with an item id, ordered by that id so their order is fixed
            // for the checks.
            MapHeroPanel[] dice = picker.GetComponentsInChildren<MapHeroPanel>().Where(p => p.GetItemID() > 0).OrderBy(p => p.GetItemID()).ToArray();
            Assert.Equal(new[] { "x3 XP", "x10 XP" }, dice.Select(p => p.m_ItemMultiplierText.text));
            dice[0].m_InfoButton.onClick.Invoke();
            Assert.True(World.Until(() => picker.GetSelectedUnits().Count(u => u > 0) == 2));
            // Starting from 2 white and 1 gold, rolling dice[0] leaves both at x1, so dice[0] is
            // the white die and the gold die is untouched.
            Assert.Equal(new[] { "x1", "x1" }, dice.Select(p => p.m_ItemCountText.text));
            picker.ButtonBack();
            map.CloseMenu();
            Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)));
        }
        finally
        {
            GameServer.Server.Record.items.Remove(subMenu_HeroPicker.WHITE_DICE_ID);
            GameServer.Server.Record.items.Remove(subMenu_HeroPicker.GOLD_DICE_ID);
            Schedule();
            MapTests.Restore();
        }
    }

    /// <summary>A battle won while an invasion runs leaves the note that the server's progress names among the rewards; tapping it reads it out.</summary>
    [Fact]
    public void InvasionsNoteShowsAfterAWonBattle()
    {
        MapTests.Heroes();
        try
        {
            Schedule(Row("inv", "InvasionEvent", "inv_crabs", -1, 1));
            // The battle's progress answer names inv_crabs in the same zone, and the test expects
            // that to put the note among the rewards.
            BattleTests.RunStoryBattle(JObject.Parse("{'eventProgress':{'invasionEventProgress':[{'event_id':'inv_crabs','same_zone':true}]}}"));
            RewardSequencePVE results = BattleUIManager.Instance().rewardSequencePVE;
            Assert.True(World.Until(() => results.gameObject.activeSelf));
            // Passing true includes inactive children, and exactly one note must be found.
            Assert.Single(results.GetComponentsInChildren<listItem_NoteItem>(true)).Click();
            Assert.Contains(LocUtil.Localize("TXT_Note_CrabsClose_Title"), UnityEngine.Object.FindObjectOfType<NotePanel>().GetComponentsInChildren<Text>().Select(t => t.text));
            BattleTests.BackToVillage();
        }
        finally
        {
            Schedule();
            MapTests.Restore();
        }
    }

    /// <summary>A readout event shows its item's icon and the player's count of it beside the currencies, in the village's top bar and in the shop.</summary>
    [Fact]
    public void ReadoutEventShowsItsItemsCountInTheTopBarAndTheShop()
    {
        Village();
        Dictionary<int, int> items = new Dictionary<int, int>(GameServer.Server.Record.items);
        // Seven of item 401 are given so the readout has a count to show. The whole item table is
        // restored from the copy afterwards.
        GameServer.Server.Record.items[401] = 7;
        try
        {
            Schedule(Row("ro", "ReadoutEvent", "ro_crystals", -1, 1));
            VillageManager village = VillageManager.Instance;
            // With true, GetComponentInChildren finds the top bar even when it is inactive.
            // ExtraItems is then awaited until it shows.
            Transform extra = village.GetComponentInChildren<menu_VillageTop>(true).transform.Find("ExtraItems");
            Assert.True(World.Until(() => extra.gameObject.activeInHierarchy));
            Assert.Equal("7", extra.GetComponentInChildren<Text>().text);
            Assert.Equal("Ico_ExpCrystal", extra.GetComponentInChildren<SpriteSwapper>().myImg.sprite.name);
            village.ButtonShop();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_Shop)));
            // The same readout stays on while the shop is open.
            Assert.True(extra.gameObject.activeInHierarchy);
            Assert.Equal("7", extra.GetComponentInChildren<Text>().text);
            village.CloseMenu(VillageManager.MenuType.Menu_Shop);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_Shop)));
        }
        finally
        {
            GameServer.Server.Record.items = items;
            Schedule();
        }
    }

    /// <summary>An ended progression event asks for the ranking of the leaderboard that its schedule links to, and raises its alert when the player is ranked there.</summary>
    [Fact]
    public void EndedProgressionEventsAlertIsRaisedWhenThePlayerIsRankedOnItsLinkedBoard()
    {
        Village();
        // Both rows ended half an hour ago and share the linkingId summon_week. The 40 event
        // points on the board are what the test expects to rank the player there.
        JObject progression = Row("pe", "ProgressionEvent", "pe_summon", -2, -0.5);
        JObject board = Row("lb", "LeaderboardEvent", "lb_summon", -2, -0.5);
        progression["linkingId"] = board["linkingId"] = "summon_week";
        GameServer.Server.Record.eventPoints["lb_summon"] = 40;
        // The alert is keyed by the hash of the progression item's id, the same key that is
        // cleared in finally.
        int alert = Animator.StringToHash("pe_summon");
        try
        {
            Schedule(progression, board);
            Assert.True(World.Until(() => AlertManager.Get().HasNotification(alert, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent)));
        }
        finally
        {
            GameServer.Server.Record.eventPoints.Clear();
            AlertManager.Unnotify(alert, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.ProgressionEvent);
            Schedule();
        }
    }
}
