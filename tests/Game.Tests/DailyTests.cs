using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Each test runs in the village past the intro; menus left open are closed after it.</summary>
public class DailyTests : System.IDisposable
{
    readonly VillageManager village;
    readonly bool m_PastIntro;

    public DailyTests()
    {
        World.Village();
        village = VillageManager.Instance;
        m_PastIntro = BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1);
        BlitzHelper.currentUser.keys[IntroTutorialManager.KEY_TUTORIAL_END_1] = 1;
    }

    public void Dispose()
    {
        village.CloseAllMenus();
        World.Until(() => !village.IsAnyMenuOpen(), 60);
        if (!m_PastIntro)
            BlitzHelper.currentUser.keys.Remove(IntroTutorialManager.KEY_TUTORIAL_END_1);
    }

    [Fact]
    public void DailyRewardFromTheServerIsShownThenPlayedAndClosed()
    {
        LocalUser user = BlitzHelper.currentUser;
        int before = user.items.ContainsKey(2) ? user.items[2] : 0;
        int startTs = (int)DBTimeHelper.GetCurrentDBTimestamp() - 3600;
        GameServer.Server.Record.pending["village.getDailyRewardTest"] = new JObject
        {
            { "itemsAdded", new JArray(new JObject { { "itemID", 2 }, { "quantity", 1 } }) }, { "totalDays", 3 }, { "totalLimitSecs", 7 * 86400 },
            { "dailyRewardJson", new JObject { { "dailyRewardID", 1 }, { "dayClaimed", 3 }, { "realDay", 3 }, { "startTs", startTs }, { "GSSummonKeyID", "key_bronze" } }.ToString() }
        };
        try
        {
            ServerManager.Instance.SendMSG_getDailyReward();
            Assert.True(World.Until(() => user.items.ContainsKey(2) && user.items[2] == before + 1));
            menu_DailyRewards menu = MenuManager.GetMenu<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards);
            menu.OnEnterVillage();
            // Menus that earlier village entries queued open first; they are closed as they come.
            Assert.True(World.Until(() =>
            {
                if (!village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards))
                    village.CloseAllMenus();
                return village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards) && ResetTimerManager.DaysClaimed() == 3;
            }));
            Assert.InRange(ResetTimerManager.GetSecsTillNextDailyReward(), 3 * 86400 - 3700, 3 * 86400 - 3500);

            // The first close plays the reward sequence; the menu closes after it.
            ((menu_DailyRewards)village.GetMenu(VillageManager.MenuType.Menu_DailyRewards)).ButtonClose();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
            Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards));
            village.CloseMenu(VillageManager.MenuType.Menu_RewardSequence);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards)));
            // Shown once: entering the village again queues nothing.
            menu.OnEnterVillage();
            World.Until(() => false, 30);
            Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards));
        }
        finally
        {
            GameServer.Server.Record.pending.Remove("village.getDailyRewardTest");
        }
    }

    [Fact]
    public void DailyRewardsMenuWithoutACalendarClosesAtOnce()
    {
        village.OpenMenu<menu_DailyRewards>(VillageManager.MenuType.Menu_DailyRewards, m => m.Setup(new ServerObjects.ServerObj_Response { success = true }));
        Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_DailyRewards) && !village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
    }

    [Fact]
    public void CollectingAFinishedDailyGoalClaimsItOnTheServerAndDropsIt()
    {
        LocalUser user = BlitzHelper.currentUser;
        ActiveQuest[] quests = user.activeQuests;
        ActiveQuest done = new ActiveQuest { ID = 901, questID = 1, progress = 1f }, open = new ActiveQuest { ID = 902, questID = 2, progress = 0.5f };
        user.activeQuests = new[] { done, open, new ActiveQuest { ID = 903, questID = 2, expireTs = 1 } };
        ActiveQuest told = null;
        System.Action<ActiveQuest> listener = q => told = q;
        QuestManager.onQuestCollected += listener;
        try
        {
            // What the goals tab lists: the expired goal is left out, the finished one can be collected.
            Assert.Equal(new[] { 901, 902 }, QuestManager.Instance.GetVisibleQuests().Select(q => q.ID));
            ServerObjects.ServerObj_Response answer = null;
            QuestManager.Instance.CollectQuest(done, r => answer = r);
            Assert.True(World.Until(() => answer != null));
            Assert.Same(done, told);
            Assert.Equal(new[] { 902, 903 }, user.activeQuests.Select(q => q.ID));
        }
        finally
        {
            QuestManager.onQuestCollected -= listener;
            user.activeQuests = quests;
        }
    }

    [Fact]
    public void AchievementCountedByTheClientCompletesAndLeavesTheList()
    {
        GSStaticData<GSAchievement>.RuntimeFill(new Dictionary<string, GSAchievement>
        {
            { "loot3", new GSAchievement { id = "loot3", name = "ACH_Loot_Name", description = "ACH_Loot_Desc", goalType = QuestManager.GOAL_QUICK_LOOT, num = 3, reqClass = -1 } },
            { "wins", new GSAchievement { id = "wins", goalType = 1, num = 10, reqClass = -1 } }
        });
        try
        {
            AchievementManager achievements = Singleton<AchievementManager>.Instance;
            achievements.LoadPlayerAchievementProgress();
            Assert.True(achievements.IsPlayerProgressLoaded());
            Assert.Equal(new[] { "loot3", "wins" }, QuestManager.Instance.GetVisibleAchievements().Select(a => a.achievementID).OrderBy(x => x));
            DB.QuestDB.QuestDaily shown = QuestManager.Instance.GetVisibleAchievements().First(a => a.achievementID == "loot3").GetQuestData();
            Assert.Equal(new object[] { "ACH_Loot_Name", "ACH_Loot_Desc", 1, 3 }, new object[] { shown.name, shown.description, shown.isAchievement, shown.num });
            QuestManager.Instance.OnBattleQuickLooted(1);
            QuestManager.Instance.OnBattleQuickLooted(1);
            Assert.Contains("loot3", QuestManager.Instance.GetVisibleAchievements().Select(a => a.achievementID));
            QuestManager.Instance.OnBattleQuickLooted(1);
            Assert.Equal(new[] { "wins" }, QuestManager.Instance.GetVisibleAchievements().Select(a => a.achievementID));
            // A finished achievement takes no more progress.
            achievements.RecordProgress("loot3", 1);
            Assert.Single(QuestManager.Instance.GetVisibleAchievements());
        }
        finally
        {
            new GSAchievement().ClearStaticCache();
            Singleton<AchievementManager>.Instance.LoadPlayerAchievementProgress();
        }
    }
}
