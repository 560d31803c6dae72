using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ca.melvario.localnotifications;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ScheduleAndNewsTests
{
    static VillageManager Village()
    {
        World.Village();
        Assert.True(World.Until(() => !IntroTutorialManager.isTutorial));
        return VillageManager.Instance;
    }

    static void LogInAgain()
    {
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        ServerObjects.ServerObj_Response answer = null;
        string login = JsonConvert.SerializeObject(new Dictionary<string, string> { { "cmd", "user.login" }, { "userID", "" + rec.userID }, { "pass", rec.pass } });
        ServerManager.Instance.SendWWWMessage("json", login, "login", null, r => answer = r);
        Assert.True(World.Until(() => answer != null, 3000));
    }

    static JObject Row(string id, DateTime preStart, DateTime start, DateTime end)
    {
        return new JObject { { "id", id }, { "event_type", "RewardEvent" }, { "scheduleItemID", "se1" }, { "preStart", preStart }, { "start", start }, { "end", end }, { "postEnd", end.AddHours(1) } };
    }

    [Fact]
    public void EventOfTheLoginScheduleIsAnnouncedWhenItStartsAndWhenItEnds()
    {
        World.Village();
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        GSStaticData<GSRewardEvent>.RuntimeFill(new Dictionary<string, GSRewardEvent> { { "se1", new GSRewardEvent { id = "se1", Title = "T_Reward" } } });
        // The login sets the game's clock to the server's.
        DateTime now = DBTimeHelper.ConvertToDateTime(GameServer.Server.Now());
        rec.schedule = new JObject { { "soon", Row("soon", now.AddHours(-1), now.AddSeconds(2), now.AddSeconds(3)) }, { "past", Row("past", now.AddHours(-3), now.AddHours(-2), now.AddHours(1)) } };
        ISchedulable[] started = null, ended = null;
        Action<ISchedulable[]> onStart = s => started = s, onEnd = s => ended = s;
        ScheduleManager manager = null;
        try
        {
            LogInAgain();
            // As at the app's start, the manager is made by its first subscriber (GSStoreItems) before it scans.
            UnityEngine.Object.Destroy(ScheduleManager.Instance.gameObject);
            World.Until(() => false, 1);
            typeof(GSStoreItems).GetMethod("InitializeOnLoad", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            manager = ScheduleManager.Instance;
            manager.OnEventsStarted += onStart;
            manager.OnEventsEnded += onEnd;
            Assert.True(World.Until(() => started != null, 90));
            Assert.Equal("soon", Assert.Single(started).schedule.id);
            Assert.Null(ended);
            Assert.True(World.Until(() => ended != null, 90));
            Assert.Equal("soon", Assert.Single(ended).schedule.id);
        }
        finally
        {
            if (manager != null)
            {
                manager.OnEventsStarted -= onStart;
                manager.OnEventsEnded -= onEnd;
            }
            rec.schedule = new JObject();
            GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule>());
            new GSRewardEvent().ClearStaticCache();
        }
    }

    static void Pause(NotificationQueue queue, bool paused)
    {
        typeof(NotificationQueue).GetMethod("OnApplicationPause", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(queue, new object[] { paused });
    }

    [Fact]
    public void KeysReminderWaitsOutItsCooldownUnlessItHasNone()
    {
        World.Village();
        Assert.True(World.Until(() => NotificationManager.Instance.GetComponent<NotificationQueue>() != null));
        NotificationQueue queue = NotificationManager.Instance.GetComponent<NotificationQueue>();
        GSNotifications keys = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
        int cooldown = keys.cooldown;
        PlayerPrefs.DeleteKey(keys.id);
        ItemManager.UpdateItems(new Dictionary<int, int> { { 301, 2 } }, "test");
        try
        {
            Pause(queue, true);
            Assert.True(queue.QueuedNotifications().ContainsKey(keys.id));
            Pause(queue, false);
            Pause(queue, true);
            Assert.False(queue.QueuedNotifications().ContainsKey(keys.id));
            Pause(queue, false);
            keys.cooldown = -1;
            Pause(queue, true);
            Assert.True(queue.QueuedNotifications().ContainsKey(keys.id));
        }
        finally
        {
            keys.cooldown = cooldown;
            Pause(queue, false);
            PlayerPrefs.DeleteKey(keys.id);
            ItemManager.UpdateItems(new Dictionary<int, int> { { 301, -2 } }, "test");
        }
    }

    [Fact]
    public void CustomSettingsStartLogsInAgainInTheConnectionScene()
    {
        World.Village();
        try
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("CustomSettings");
            SettingsSceneManager settings = null;
            Assert.True(World.Until(() => (settings = UnityEngine.Object.FindObjectOfType<SettingsSceneManager>()) != null));
            LoginManager.loggedIn = false;
            settings.startGame();
            Assert.True(World.Until(() => LoginManager.loggedIn, 3000));
            Assert.Equal(GameServer.Server.Record.userID, BlitzHelper.currentUser.ID);
        }
        finally
        {
            // Logged in and past the start, the start scene goes on to the village.
            UnityEngine.SceneManagement.SceneManager.LoadScene("StartScene");
            World.Village();
        }
    }

    [Fact]
    public void DailyGoalsOpenFromTheVillageWithTheirGoalsListed()
    {
        VillageManager village = Village();
        LocalUser user = BlitzHelper.currentUser;
        ActiveQuest[] quests = user.activeQuests;
        user.activeQuests = new[] { new ActiveQuest { ID = 911, questID = 1, progress = 1f }, new ActiveQuest { ID = 912, questID = 2, progress = 0.5f } };
        try
        {
            village.ButtonDailyQusts();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_DailyQuests)));
            menu_DailyGoalsAndAchievements menu = village.GetMenu<menu_DailyGoalsAndAchievements>();
            submenu_DailyGoals goals = menu.GetComponentInChildren<submenu_DailyGoals>();
            ScrollBox2 list = goals.GetComponentInChildren<ScrollBox2>(true);
            Assert.Equal(new[] { 911, 912 }, Enumerable.Range(0, list.GetCount()).Select(i => list.GetData<DailyQuestData>(i).ActiveQuest().ID));
            // The rows are laid in over the next frames.
            World.Until(() => false, 30);
            string[] titles = user.activeQuests.Select(q => DB.QuestDB.GetDataForActiveQuest(q).localizedName.ToUpper()).ToArray();
            Assert.Equal(titles, goals.GetComponentsInChildren<listItem_DailyQuest>(true).Select(row => row.GetComponentInChildren<UnityEngine.UI.Text>(true).text));
            village.CloseMenu(VillageManager.MenuType.Menu_DailyQuests);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DailyQuests)));
        }
        finally
        {
            user.activeQuests = quests;
        }
    }

    static void News(JArray news)
    {
        GameServer.Server.Record.pending["news.getNews"] = new JObject { { "news", news } };
        bool done = false;
        NewsManager.CheckForNews(() => done = true);
        Assert.True(World.Until(() => done, 3000));
    }

    [Fact]
    public void GoOnTheNewsOfARunningEventTakesThePlayerToTheEvent()
    {
        VillageManager village = Village();
        long now = DBTimeHelper.GetCurrentDBTimestamp();
        ChallengeRunning();
        GenericPopup[] before = PopupManager.Instance().GetComponentsInChildren<GenericPopup>();
        News(new JArray { new JObject { { "id", "n1" }, { "newsType", "event" }, { "title", "Big event" }, { "EventScheduleID", "ce1" }, { "startTime", now - 3600 }, { "endTime", now + 3600 } } });
        try
        {
            village.ButtonMail();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_Mail)));
            NewsMenuEvent page = village.GetMenu<menu_Mail>().GetComponentInChildren<NewsMenuEvent>(true);
            Assert.True(page.gameObject.activeSelf);
            page.GetComponentInChildren<UnityEngine.UI.Button>(true).onClick.Invoke();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge) && !village.IsMenuOpen(VillageManager.MenuType.Menu_Mail)));
            village.CloseMenu(VillageManager.MenuType.Menu_EventChallenge);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));
        }
        finally
        {
            // The mail screen's first opening tells its tutorial story in a popup.
            foreach (GenericPopup story in PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Except(before))
                story.m_RightButton.onClick.Invoke();
            News(new JArray());
            NoChallenge();
        }
    }

    [Fact]
    public void RunningEventHasAVillageBadgeWithItsIconThatOpensIt()
    {
        VillageManager village = Village();
        ChallengeRunning();
        try
        {
            village.m_TrackingBadgeList.UpdateBadges();
            UnityEngine.UI.Button badge = Assert.Single(village.m_TrackingBadgeList.GetComponentsInChildren<UnityEngine.UI.Button>());
            Assert.Equal("Icon_Challenge", badge.GetComponent<UnityEngine.UI.Image>().sprite.name);
            badge.onClick.Invoke();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));
            village.CloseMenu(VillageManager.MenuType.Menu_EventChallenge);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_EventChallenge)));
        }
        finally
        {
            NoChallenge();
            village.m_TrackingBadgeList.UpdateBadges();
        }
    }

    static void ChallengeRunning()
    {
        GSStaticData<GSChallengeEventBattle>.RuntimeFill(new Dictionary<string, GSChallengeEventBattle>());
        GSStaticData<GSChallengeEvent>.RuntimeFill(new Dictionary<string, GSChallengeEvent> { { "ce1", new GSChallengeEvent { id = "ce1", Title = "TXT_Event_Title" } } });
        DateTime at = DBTimeHelper.GetCurrentDBDateTime();
        GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule> { { "s1", new GSSchedule { id = "s1", event_type = GSSchedule.EventType.ChallengeEvent, scheduleItemID = "ce1", start = at.AddHours(-1), end = at.AddHours(1), hudIcon = "Icon_Challenge" } } });
    }

    static void NoChallenge()
    {
        BlitzPlayerPrefs.SetInt("ChallengeEventSeence1", 0);
        GSStaticData<GSSchedule>.RuntimeFill(new Dictionary<string, GSSchedule>());
        new GSChallengeEvent().ClearStaticCache();
        new GSChallengeEventBattle().ClearStaticCache();
    }
}
