/*
 * Runs village tests of the login's daily reward and of achievements counted on the client. The
 * constructor enters the village and marks the intro tutorial as ended in the current user's keys,
 * first noting whether that key was already there. Dispose closes any menus left open and removes
 * the key only if the constructor added it. The tests put answers into the fake server's record
 * under a call name before starting the game flow that makes the call.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Each test runs in the village past the intro; menus left open are closed after it.</summary>
public class DailyTests : System.IDisposable
{
    /// <summary>
    /// Read through VillageManager.Instance on each use, so it still points at the live village
    /// after the game is restarted in the reward test.
    /// </summary>
    static VillageManager village { get { return VillageManager.Instance; } }
    readonly bool m_PastIntro;

    public DailyTests()
    {
        World.Village();
        // Taken before the key is set, so that Dispose can put the user's keys back as they were
        // instead of always removing the key.
        m_PastIntro = BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1);
        BlitzHelper.currentUser.keys[IntroTutorialManager.KEY_TUTORIAL_END_1] = 1;
    }

    public void Dispose()
    {
        village.CloseAllMenus();
        // The wait is bounded and its result is not asserted, so a menu that stays open does not
        // fail the test that just ran.
        World.Until(() => !village.IsAnyMenuOpen(), 60);
        if (!m_PastIntro)
            BlitzHelper.currentUser.keys.Remove(IntroTutorialManager.KEY_TUTORIAL_END_1);
    }

    [Fact]
    public void DailyRewardOfTheLoginOpensAtTheFirstVillageEntryThenIsPlayedAndClosed()
    {
        // Item 2's count on the server before login, or 0 when the record has none, so the check
        // after login also holds for a first grant.
        int before = GameServer.Server.Record.items.ContainsKey(2) ? GameServer.Server.Record.items[2] : 0;
        // The reward window starts one hour before now.
        int startTs = (int)DBTimeHelper.GetCurrentDBTimestamp() - 3600;
        // The daily reward JSON goes in as a string, because the response carries it serialized
        // inside the outer object.
        GameServer.Server.Record.pending["village.getDailyRewardTest"] = new JObject
        {
            { "itemsAdded", new JArray(new JObject { { "itemID", 2 }, { "quantity", 1 } }) }, { "totalDays", 3 }, { "totalLimitSecs", 7 * 86400 },
            { "dailyRewardJson", new JObject { { "dailyRewardID", 1 }, { "dayClaimed", 3 }, { "realDay", 3 }, { "startTs", startTs }, { "GSSummonKeyID", "key_bronze" } }.ToString() }
        };
        // A restart makes the login and the first village entry run again, so they pick up the
        // pending daily reward answer.
        StartSceneManager.RestartGame();
        Assert.True(World.Until(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000));
        World.Village();
        // The login answer's itemsAdded adds one of item 2 to the client's copy.
        Assert.Equal(before + 1, BlitzHelper.currentUser.items[2]);
        // Menus that the same entry queued open first; they are closed as they come.
        Assert.True(World.Until(() =>
        {
            // Other menus queued by the same entry may open first. Each poll closes them until the
            // daily rewards menu opens.
            if (!village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards))
                village.CloseAllMenus();
            return village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards) && ResetTimerManager.DaysClaimed() == 3;
        }));
        // Three days minus the hour already gone since startTs gives 259200 − 3600 = 255600
        // seconds. The range allows 100 seconds either side for the time the login and village
        // entry took.
        Assert.InRange(ResetTimerManager.GetSecsTillNextDailyReward(), 3 * 86400 - 3700, 3 * 86400 - 3500);

        // The first close plays the reward sequence; the menu closes after it.
        ((menu_DailyRewards)village.GetMenu(VillageManager.MenuType.Menu_DailyRewards)).ButtonClose();
        Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
        // The daily rewards menu stays open underneath while the reward sequence plays.
        Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards));
        // Only once the reward sequence is closed does the daily rewards menu finish closing.
        village.CloseMenu(VillageManager.MenuType.Menu_RewardSequence);
        Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards)));
    }

    [Fact]
    public void DailyRewardsMenuWithoutACalendarClosesAtOnce()
    {
        bool setUp = false;
        // The response is successful but carries no calendar data. setUp flips only after Setup
        // has run, so the next wait cannot pass before the menu has seen the response.
        village.OpenMenu<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards, m => { m.Setup(new ServerObjects.ServerObj_Response { success = true }); setUp = true; });
        Assert.True(World.Until(() => setUp));
        // Neither menu may stay open, which also shows that no reward sequence was started.
        Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards) && !village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
    }

    [Fact]
    public void AchievementCountedByTheClientCompletesAndLeavesTheList()
    {
        // Replaces the static achievement data with two entries. loot3 counts quick loots up to 3,
        // and wins has goal type 1 and a target of 10.
        GSStaticData<GSAchievement>.RuntimeFill(new Dictionary<string, GSAchievement>
        {
            { "loot3", new GSAchievement { id = "loot3", name = "ACH_Loot_Name", description = "ACH_Loot_Desc", goalType = QuestManager.GOAL_QUICK_LOOT, num = 3, reqClass = -1 } },
            { "wins", new GSAchievement { id = "wins", goalType = 1, num = 10, reqClass = -1 } }
        });
        // The finally block clears the filled cache and reloads progress, so later tests do not
        // see these two achievements.
        try
        {
            AchievementManager achievements = Singleton<AchievementManager>.Instance;
            // Progress is loaded after the fill so that it is built against the two entries just
            // added.
            achievements.LoadPlayerAchievementProgress();
            Assert.True(achievements.IsPlayerProgressLoaded());
            Assert.Equal(new[] { "loot3", "wins" }, QuestManager.Instance.GetVisibleAchievements().Select(a => a.achievementID).OrderBy(x => x));
            DB.QuestDB.QuestDaily shown = QuestManager.Instance.GetVisibleAchievements().First(a => a.achievementID == "loot3").GetQuestData();
            // The quest view of an achievement keeps its name and description terms, has
            // isAchievement set to 1, and has num set to the goal of 3.
            Assert.Equal(new object[] { "ACH_Loot_Name", "ACH_Loot_Desc", 1, 3 }, new object[] { shown.name, shown.description, shown.isAchievement, shown.num });
            QuestManager.Instance.OnBattleQuickLooted(1);
            QuestManager.Instance.OnBattleQuickLooted(1);
            // After two quick loots, 2 of 3, the achievement is still listed.
            Assert.Contains("loot3", QuestManager.Instance.GetVisibleAchievements().Select(a => a.achievementID));
            QuestManager.Instance.OnBattleQuickLooted(1);
            // The third loot reaches 3 of 3. The completed achievement drops out of the visible
            // list and only wins is left.
            Assert.Equal(new[] { "wins" }, QuestManager.Instance.GetVisibleAchievements().Select(a => a.achievementID));
            // A finished achievement takes no more progress.
            achievements.RecordProgress("loot3", 1);
            // Extra progress on a completed achievement does not bring it back. Only one
            // achievement stays visible.
            Assert.Single(QuestManager.Instance.GetVisibleAchievements());
        }
        finally
        {
            // ClearStaticCache is called on a new instance to empty the cache that RuntimeFill
            // filled.
            new GSAchievement().ClearStaticCache();
            Singleton<AchievementManager>.Instance.LoadPlayerAchievementProgress();
        }
    }
}
