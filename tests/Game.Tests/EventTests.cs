using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class EventTests
{
    static JObject Row(string id, string type, string item, double startH, double endH)
    {
        DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        return new JObject
        {
            { "id", id }, { "event_type", type }, { "scheduleItemID", item }, { "preStart", now.AddHours(startH - 1) },
            { "start", now.AddHours(startH) }, { "end", now.AddHours(endH) }, { "postEnd", now.AddHours(endH + 1) }
        };
    }

    static void Restore()
    {
        GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule>());
        new GSChallengeEvent().ClearStaticCache();
        new GSChallengeEventBattle().ClearStaticCache();
        new GSRewardEvent().ClearStaticCache();
        new GSProgressionEvent().ClearStaticCache();
    }

    [Fact]
    public void LoginScheduleBringsAChallengeEventToItsMenu()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        GSStaticData<GSChallengeEventBattle>.RuntimeFill(new Dictionary<string, GSChallengeEventBattle>());
        GSStaticData<GSChallengeEvent>.RuntimeFill(new Dictionary<string, GSChallengeEvent> { { "ce1", new GSChallengeEvent { id = "ce1", Title = "TXT_Event_Title", Desc = "TXT_Event_Desc", MainBackgroundImage = "Bg_Event" } } });
        rec.schedule = new JObject { { "s1", Row("s1", "ChallengeEvent", "ce1", -1, 1) } };
        try
        {
            ServerObjects.ServerObj_Response answer = null;
            string login = JsonConvert.SerializeObject(new Dictionary<string, string> { { "cmd", "user.login" }, { "userID", "" + rec.userID }, { "pass", rec.pass } });
            ServerManager.Instance.SendWWWMessage("json", login, "login", null, r => answer = r);
            Assert.True(World.Until(() => answer != null));

            ChallengeEvent challenge = Assert.Single(ChallengeEvent.currentEvents);
            Assert.Equal("s1", challenge.schedule.id);
            Assert.False(challenge.SeenToday);
            // What its HUD badge or its news item runs when tapped.
            challenge.BadgeClicked();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));
            menu_EventChallenge menu = village.GetMenu<menu_EventChallenge>();
            Assert.Contains(LocUtil.Localize("TXT_Event_Title"), menu.GetComponentsInChildren<UnityEngine.UI.Text>(true).Select(t => t.text));
            Assert.True(challenge.SeenToday);
            village.CloseMenu(VillageManager.MenuType.Menu_EventChallenge);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));
        }
        finally
        {
            rec.schedule = new JObject();
            BlitzPlayerPrefs.SetInt("ChallengeEventSeence1", 0);
            Restore();
        }
    }

    [Fact]
    public void CollectingTheHeroOfAPersonalEventSchedulesIt()
    {
        World.Village();
        // PersonalEventManager starts listening in the frames after the village is ready.
        World.Until(() => false, 5);
        GSStaticData<GSRewardEvent>.RuntimeFill(new Dictionary<string, GSRewardEvent> { { "e1", new GSRewardEvent { id = "e1", Title = "T_Reward" } } });
        GameServer.Server.Record.pending["village.getPersonalEventSchedule"] = new JObject { { "personalEventSchedule", new JObject { { "pe_s", Row("pe_s", "RewardEvent", "e1", -1, 1) } } } };
        try
        {
            Assert.Null(RewardEvent.currentEvent);
            UnitManager.addUnits(new[] { Character.FromCharacter(GSCharacter.ByID("hero_mage"), 0, 1, 9501) }, "summon");
            Assert.True(World.Until(() => RewardEvent.currentEvent != null));
            Assert.Equal("pe_s", RewardEvent.currentEvent.schedule.id);
            Assert.Equal("T_Reward", ((ISchedulable)RewardEvent.currentEvent).Title);
        }
        finally
        {
            UnitManager.removeUnit(9501, "test");
            GameServer.Server.Record.pending.Remove("village.getPersonalEventSchedule");
            Restore();
        }
    }

    [Theory]
    [InlineData(2, 3, ScheduleState.Future)]
    [InlineData(0.5, 3, ScheduleState.PrePhase)]
    [InlineData(-1, 3, ScheduleState.MainPhase)]
    [InlineData(-3, -0.5, ScheduleState.PostPhase)]
    [InlineData(-3, -2, ScheduleState.Ended)]
    public void ScheduleStateFollowsTheServerClock(double startH, double endH, ScheduleState expected)
    {
        GSSchedule s = Row("s", "ChallengeEvent", "x", startH, endH).ToObject<GSSchedule>();
        Assert.Equal(expected, s.state);
        Assert.Equal(expected == ScheduleState.Ended, s.timeRemaining == TimeSpan.Zero);
    }

    [Theory]
    [InlineData("ChallengeEvent", typeof(ChallengeEvent))]
    [InlineData("RewardEvent", typeof(RewardEvent))]
    [InlineData("RaidEvent", typeof(RaidEvent))]
    public void EachScheduledRowBecomesItsEventWithTheRowsTexts(string type, Type expected)
    {
        World.LogIn();
        GSStaticData<GSChallengeEvent>.RuntimeFill(new Dictionary<string, GSChallengeEvent> { { "e1", new GSChallengeEvent { id = "e1", Title = "T_Challenge" } } });
        GSStaticData<GSRewardEvent>.RuntimeFill(new Dictionary<string, GSRewardEvent> { { "e1", new GSRewardEvent { id = "e1", Title = "T_Reward" } } });
        GSStaticData<GSProgressionEvent>.RuntimeFill(new Dictionary<string, GSProgressionEvent> { { "e1", new GSProgressionEvent { id = "e1", Title = "T_Raid" } } });
        GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule>
        {
            { "now", Row("now", type, "e1", -1, 1).ToObject<GSSchedule>() },
            { "later", Row("later", type, "e1", 5, 6).ToObject<GSSchedule>() }
        });
        try
        {
            ISchedulable e = Assert.Single(GSSchedule.GetSchedulablesForCurrentDate());
            Assert.IsType(expected, e);
            Assert.Equal("now", e.schedule.id);
            Assert.Equal("T_" + type.Replace("Event", ""), e.Title);
            Assert.Same(e, GSSchedule.GetSchedulable(e.schedule));
        }
        finally
        {
            Restore();
        }
    }

    [Theory]
    [InlineData(0.5, 2, HeroState.ComingSoon)]
    [InlineData(-1, 2, HeroState.New)]
    [InlineData(-2, -0.5, HeroState.Hidden)]
    public void AHerosEventStateFollowsItsSchedulePhase(double startH, double endH, HeroState expected)
    {
        World.LogIn();
        GSStaticData<GSCharacterEvent>.RuntimeFill(JsonConvert.DeserializeObject<Dictionary<string, GSCharacterEvent>>(
            "{ 'c1': { 'id': 'c1', 'characterID': 'hero_mage', 'preState': 'ComingSoon', 'mainState': 'New', 'postState': 'Hidden' } }"));
        GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule> { { "cs", Row("cs", "CharacterEvent", "c1", startH, endH).ToObject<GSSchedule>() } });
        try
        {
            CharacterEvent e = (CharacterEvent)Assert.Single(GSSchedule.GetSchedulablesForCurrentDate());
            Assert.Equal(expected, e.CurrentState);
            Assert.Equal(GSCharacter.ByID("hero_mage").classID, e.ClassID);
            Assert.Equal(expected == HeroState.New ? e : null, CharacterEvent.currentEvent);
        }
        finally
        {
            Restore();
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
        bool pastIntro = user.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1);
        string key = "RESETPREF_" + ResetTimerManager.ResetType.freeSummon;
        PlayerPrefs.DeleteKey(key);
        ResetTimerManager.ResetTime[] told = null;
        ResetTimerManager.TimersUpdated listener = t => told = t;
        ResetTimerManager.OnTimersUpdated += listener;
        try
        {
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
            Assert.False(ResetTimerManager.TryingResetableAction(ResetTimerManager.ResetType.freeSummon));
        }
        finally
        {
            ResetTimerManager.OnTimersUpdated -= listener;
            user.exp = exp;
            user.items = items;
            if (!pastIntro)
                user.keys.Remove(IntroTutorialManager.KEY_TUTORIAL_END_1);
        }
    }
}
