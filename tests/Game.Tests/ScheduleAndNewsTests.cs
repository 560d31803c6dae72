/*
 * Runs the game from tests through World, which loads the village, relaunches or logs in again and
 * steps the game until a condition holds. It also works through GameServer.Server.Record, whose
 * schedule and pending entries shape what the game receives from the server. Each test sets up the
 * record or the user, acts through the same menu and button methods the interface calls, and then
 * checks what reaches the schedule events, the notification queue, LocalUser or the open menus.
 * Shared state changed by a test is put back in a finally block, because later tests run against
 * the same world and record. The cases are schedule start and end announcements, the keys
 * reminder's cooldown, logging in from the custom settings scene, the daily goals list and the
 * quick loot achievement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ca.melvario.localnotifications;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ScheduleAndNewsTests
{
    /// <summary>
    /// Enters the village and waits for the intro tutorial to end, so the VillageManager it returns
    /// is used with the tutorial over.
    /// </summary>
    static VillageManager Village()
    {
        World.Village();
        Assert.True(World.Until(() => !IntroTutorialManager.isTutorial));
        return VillageManager.Instance;
    }

    static JObject Row(string id, DateTime preStart, DateTime start, DateTime end)
    {
        // Builds one ChallengeEvent row whose postEnd is one hour after its end; an end of now +
        // 100 s gives a postEnd of now + 1 h 100 s.
        return new JObject { { "id", id }, { "event_type", "ChallengeEvent" }, { "scheduleItemID", "ce_coast" }, { "preStart", preStart }, { "start", start }, { "end", end }, { "postEnd", end.AddHours(1) } };
    }

    [Fact]
    public void EventOfTheLoginScheduleIsAnnouncedOnceWhenItStartsAndOnceWhenItEnds()
    {
        GameServer.PlayerRecord rec = GameServer.Server.Record;
        DateTime now = DBTimeHelper.ConvertToDateTime(GameServer.Server.Now());
        // "soon" starts 90 s and ends 100 s after now, so both of its edges fall inside the waits
        // below; "past" began two hours ago and ends in an hour, so it must appear in neither
        // list.
        rec.schedule = new JObject { { "soon", Row("soon", now.AddHours(-1), now.AddSeconds(90), now.AddSeconds(100)) }, { "past", Row("past", now.AddHours(-3), now.AddHours(-2), now.AddHours(1)) } };
        List<string> started = new List<string>(), ended = new List<string>();
        // Each handler appends the schedule ids of its batch, so an event announced twice would
        // show up as a second "soon" in its list.
        Action<ISchedulable[]> onStart = s => started.AddRange(s.Select(x => x.schedule.id)), onEnd = s => ended.AddRange(s.Select(x => x.schedule.id));
        try
        {
            // The manager is made at the game's start and scans the schedule that the login brings.
            World.Relaunch();
            // The handlers are added after the relaunch, so they sit on the manager instance that
            // the relaunch creates.
            ScheduleManager.Instance.OnEventsStarted += onStart;
            ScheduleManager.Instance.OnEventsEnded += onEnd;
            Assert.True(World.Until(() => started.Count > 0, 30 * 100));
            Assert.True(World.Until(() => ended.Count > 0, 30 * 20));
            // A condition that never holds makes Until use its whole budget, which turns this call
            // into a plain wait that gives any repeated start or end time to arrive before the
            // lists are compared.
            World.Until(() => false, 30 * 5);
            Assert.Equal(new[] { "soon" }, started);
            Assert.Equal(new[] { "soon" }, ended);
        }
        finally
        {
            ScheduleManager.Instance.OnEventsStarted -= onStart;
            ScheduleManager.Instance.OnEventsEnded -= onEnd;
            // Clearing the schedule and logging in again gives later tests a login that brings no
            // events.
            rec.schedule = new JObject();
            EventTests.LogInAgain();
        }
    }

    [Fact]
    public void KeysReminderWaitsOutItsCooldownUnlessItHasNone()
    {
        World.Village();
        Assert.True(World.Until(() => NotificationManager.Instance.GetComponent<NotificationQueue>() != null));
        NotificationQueue queue = NotificationManager.Instance.GetComponent<NotificationQueue>();
        // The LeftAppWithKeys entry comes from static notification data; its cooldown is changed
        // below and restored in the finally block.
        GSNotifications keys = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
        int cooldown = keys.cooldown;
        // Deleting the value stored under the notification's id means the first pause below finds
        // nothing stored for it.
        PlayerPrefs.DeleteKey(keys.id);
        // UpdateItems takes changes in quantity, as the -2 in the finally block takes these two of
        // item 301 back.
        ItemManager.UpdateItems(new Dictionary<int, int> { { 301, 2 } }, "test");
        try
        {
            // Pausing the app queues the reminder; the second pause, made right after it, falls
            // within the cooldown and must queue nothing.
            Engine.ApplicationPause(true);
            Assert.True(queue.QueuedNotifications().ContainsKey(keys.id));
            Engine.ApplicationPause(false);
            Engine.ApplicationPause(true);
            Assert.False(queue.QueuedNotifications().ContainsKey(keys.id));
            Engine.ApplicationPause(false);
            // With a cooldown of -1, the reminder queues again on the very next pause.
            keys.cooldown = -1;
            Engine.ApplicationPause(true);
            Assert.True(queue.QueuedNotifications().ContainsKey(keys.id));
        }
        finally
        {
            keys.cooldown = cooldown;
            Engine.ApplicationPause(false);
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
            // Cleared first, so the wait below passes only on a new login that startGame makes.
            LoginManager.loggedIn = false;
            settings.startGame();
            Assert.True(World.Until(() => LoginManager.loggedIn, 3000));
            // The user from this login must carry the server record's user ID.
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
        // Kept so it can be restored, since the menu is fed from the array that replaces it below.
        ActiveQuest[] quests = user.activeQuests;
        // Two quests, one complete and one half done, whose IDs 911 and 912 are what the list's
        // order is checked against.
        user.activeQuests = new[] { new ActiveQuest { ID = 911, questID = 1, progress = 1f }, new ActiveQuest { ID = 912, questID = 2, progress = 0.5f } };
        try
        {
            village.ButtonDailyQusts();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_DailyQuests)));
            menu_DailyGoalsAndAchievements menu = village.GetMenu<menu_DailyGoalsAndAchievements>();
            submenu_DailyGoals goals = menu.GetComponentInChildren<submenu_DailyGoals>();
            ScrollBox2 list = goals.GetComponentInChildren<ScrollBox2>(true);
            // The scroll box's data must follow the order of activeQuests: index 0 gives 911 and
            // index 1 gives 912.
            Assert.Equal(new[] { 911, 912 }, Enumerable.Range(0, list.GetCount()).Select(i => list.GetData<DailyQuestData>(i).ActiveQuest().ID));
            // The rows are laid in over the next frames.
            World.Until(() => false, 30);
            // Each row's first Text must show its quest's localized name from QuestDB, in upper
            // case.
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

    [Fact]
    public void QuickLootMovesTheShippedQuickLootAchievement()
    {
        VillageManager village = Village();
        // The achievement's progress is a fraction of 10 steps and is turned back into a count; a
        // progress of 0.3 gives 3, and after one quick loot the row must read "4/10".
        int looted = Mathf.RoundToInt(QuestManager.Instance.GetVisibleAchievements().Single(a => a.achievementID == "ach_quickloot_10").progress * 10);
        // The pending reply for battle.quickLoot leaves zero stamina, with a timestamp of now.
        GameServer.Server.Record.pending["battle.quickLoot"] = new JObject { { "quickLootStamina", 0 }, { "quickLootStaminaTimestamp", DBTimeHelper.GetCurrentDBTimestamp() } };
        try
        {
            village.ButtonMap();
            menu_Map map = village.GetMenu<menu_Map>();
            // The quick menu is opened only once the map reports a battle ID above zero.
            Assert.True(World.Until(() => map.GetBattleID() > 0));
            map.ButtonQuickMenu();
            DB.SubMenu_QuickLoot quickLoot = map.m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>();
            Assert.True(World.Until(() => quickLoot.gameObject.activeInHierarchy));
            quickLoot.ButtonGO();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
            village.CloseMenu(VillageManager.MenuType.Menu_RewardSequence);
            village.CloseMenu(VillageManager.MenuType.Menu_Map);

            village.ButtonDailyQusts();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_DailyQuests)));
            menu_DailyGoalsAndAchievements menu = village.GetMenu<menu_DailyGoalsAndAchievements>();
            // The achievements tab is reached by finding its button by name and invoking its
            // click.
            menu.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.name == "m_AchievementsTabButton").onClick.Invoke();
            string name = LocUtil.Localize("ACH_QuickLoot_Name").ToUpper();
            listItem_DailyQuest row = null;
            // A row is matched on its first Text against the upper-cased localized name, with a
            // wait of up to 60 for the tab to fill.
            Assert.True(World.Until(() => (row = menu.GetComponentInChildren<submenu_Achievements>().GetComponentsInChildren<listItem_DailyQuest>().FirstOrDefault(r => r.GetComponentInChildren<UnityEngine.UI.Text>().text == name)) != null, 60));
            Assert.Contains((looted + 1) + "/10", row.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
            village.CloseMenu(VillageManager.MenuType.Menu_DailyQuests);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DailyQuests)));
        }
        finally
        {
            // Removes the reply in case the quick loot never used it.
            GameServer.Server.Record.pending.Remove("battle.quickLoot");
        }
    }
}
