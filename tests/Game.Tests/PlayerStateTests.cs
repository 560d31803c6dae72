/*
 * Checks how server answers change the local player: currencies, units, pets and quest progress.
 * Reply is the shared driver. Decide stores in Server.Record.pending the fields that the fake
 * server returns for a command's next run, and To sends that command through ServerManager and
 * runs frames until the callback receives the response. Tests that install listeners or replace
 * the user's quests undo that in finally blocks before they assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using ServerObjects;
using Xunit;

/// <summary>Sends one command through ServerManager and runs frames until its answer has been applied.</summary>
static class Reply
{
    /// <summary>
    /// Logs in first, so every command goes through a live session. send gets a callback that
    /// captures the response. The test fails with "no answer" if none arrives in time.
    /// </summary>
    public static ServerObj_Response To(Action<Action<ServerObj_Response>> send)
    {
        World.LogIn();
        ServerObj_Response answer = null;
        send(r => answer = r);
        Assert.True(World.Until(() => answer != null), "no answer");
        return answer;
    }

    /// <summary>What the server decides for the next run of cmd.</summary>
    public static void Decide(string cmd, object fields)
    {
        // Replaces any earlier decision for the same command. JObject.FromObject turns an
        // anonymous object such as new { cur = ... } into the JSON the fake server sends back.
        Server.Record.pending[cmd] = JObject.FromObject(fields);
    }

    /// <summary>A screen built from its blank prefab (its serialized parts are placeholders), kept across scene loads.</summary>
    public static T Screen<T>() where T : UnityEngine.Component
    {
        World.LogIn();
        // Loads the prefab from Resources under "test/" plus the type's name, then instantiates a
        // copy.
        T screen = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<T>("test/" + typeof(T).Name));
        UnityEngine.Object.DontDestroyOnLoad(screen.gameObject);
        return screen;
    }

    public static Character Hero(string id, int unitID, int exp = 0, int rank = 1)
    {
        World.LogIn();
        // Builds a Character from the GSCharacter with that ID and registers it with UnitManager,
        // so quest code sees it as one of the player's units.
        Character c = Character.FromCharacter(GSCharacter.ByID(id), exp, rank, unitID);
        UnitManager.addUnits(new[] { c }, "test");
        return c;
    }
}

public class PlayerStateTests
{
    [Theory]
    [InlineData(LocalUser.UserResoureType.coins, 100, true)]
    [InlineData(LocalUser.UserResoureType.coins, 101, false)]
    [InlineData(LocalUser.UserResoureType.gold, 20, true)]
    [InlineData(LocalUser.UserResoureType.gold, 21, false)]
    public void ResourcesAreRefusedWhenShort(LocalUser.UserResoureType type, int cost, bool enough)
    {
        World.LogIn();
        // Sets currency 1 to 20 and currency 2 to 100. The test data then allows exactly coins 100
        // and gold 20, and refuses one more of either.
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 1, 20 }, { 2, 100 } }, "test");
        Assert.Equal(enough, BlitzHelper.currentUser.UserHasResources(type, cost));
        // A refusal opens the matching out-of menu; it is closed so later tests find the village clear.
        foreach (VillageManager.MenuType menu in new[] { VillageManager.MenuType.Menu_OutOfPVEStamina, VillageManager.MenuType.Menu_OutOfCoins, VillageManager.MenuType.Menu_OutOfCrowns, VillageManager.MenuType.Menu_OutOfKitsuneChips })
            if (VillageManager.Instance != null)
                VillageManager.Instance.CloseMenu(menu);
    }

    [Fact]
    public void CoinsBoughtWithCrownsTakeTheServersTotalsAndTellListeners()
    {
        World.LogIn();
        // Starting point: crowns (1) 50 and coins (2) 10.
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 1, 50 }, { 2, 10 } }, "test");
        long crowns = 0, coins = 0;
        Action<long, long, string> listen = (cr, co, s) => { crowns = cr; coins = co; };
        CurrencyManager.OnCurrencyUpdate += listen;
        try
        {
            // The server answers with totals, not changes.
            Reply.Decide("village.purchaseCustomCoins", new { cur = new Dictionary<int, long> { { 1, 30 }, { 2, 1010 } } });
            Assert.True(Reply.To(cb => ServerManager.Instance.SendMSG_buyCoins(1000, cb)).success);
        }
        finally { CurrencyManager.OnCurrencyUpdate -= listen; }
        Assert.Equal(30, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        Assert.Equal(1010, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins));
        // Listeners get the changes: crowns 30 - 50 = -20 and coins 1010 - 10 = 1000.
        Assert.Equal(-20, crowns);
        Assert.Equal(1000, coins);
    }

    [Fact]
    public void UnitsAddedAndSoldFollowTheServersAnswers()
    {
        World.LogIn();
        List<Character> added = new List<Character>();
        Action<Character[], string> listen = (units, s) => added.AddRange(units);
        UnitManager.OnNewUnitsAdded += listen;
        try
        {
            // The same unit 9101 is answered twice. Assert.Single below shows that listeners hear
            // of it only once.
            Reply.Decide("village.summon", new { unitsAdded = new Dictionary<int, Unit> { { 9101, new Unit(9101, 4, 1, 0, 1, "", null) } } });
            Reply.To(cb => ServerManager.Instance.SendMSG_villageSummon("key_bronze", 1, cb));
            Reply.Decide("village.summon", new { unitsAdded = new Dictionary<int, Unit> { { 9101, new Unit(9101, 4, 1, 0, 1, "", null) } } });
            Reply.To(cb => ServerManager.Instance.SendMSG_villageSummon("key_bronze", 1, cb));
        }
        finally { UnitManager.OnNewUnitsAdded -= listen; }
        Assert.Equal("hero_rogue", BlitzHelper.currentUser.units[9101].id);
        Assert.Single(added);

        Reply.Decide("village.sellUnit", new { unitsRemoved = new[] { 9101 } });
        // The sell is sent without a callback, so the test waits for 9101 to leave the user's
        // units instead.
        ServerManager.Instance.SendMSG_sellUnit(9101);
        Assert.True(World.Until(() => !BlitzHelper.currentUser.units.ContainsKey(9101)));
    }

    [Fact]
    public void PetsAddedAndSoldFollowTheServersAnswers()
    {
        World.LogIn();
        JObject cat = new JObject { { "petID", 9201 }, { "itemID", 601 }, { "level", 3 } };
        // The cat is put in the server's record so that the later sell can remove it there.
        Server.Record.pets[9201] = cat;
        // The craft answer names two pets, but only 9201 is expected among the user's pets
        // afterwards.
        Reply.Decide("village.craft", new { petAdded = new[] { cat, new JObject { { "petID", 9202 }, { "itemID", 401 } } } });
        Reply.To(cb => ServerManager.Instance.SendMSG_villageCraft(1, "test", -10, cb));
        Pet pet = BlitzHelper.currentUser.pets[9201];
        Assert.Equal("pet_cat", pet.id);
        Assert.Equal(150, pet.sellPrice);
        Assert.False(BlitzHelper.currentUser.pets.ContainsKey(9202));

        // Selling must remove the pet from both the client and the server record.
        Reply.To(cb => ServerManager.Instance.SendMSG_villageSellPet(new List<int> { 9201 }, cb));
        Assert.False(BlitzHelper.currentUser.pets.ContainsKey(9201));
        Assert.False(Server.Record.pets.ContainsKey(9201));
    }

    [Fact]
    public void PotionsMoveTheGoalsTheHeroMeets()
    {
        Character knight = Reply.Hero("hero_knight", 9301);
        LocalUser user = BlitzHelper.currentUser;
        ActiveQuest[] before = user.activeQuests;
        // Quest 11 counts any hero's potions and quest 12 only a druid's. The knight drinks 2 and
        // then 3, which fills quest 11 and leaves quest 12 at 0.
        ActiveQuest any = new ActiveQuest { ID = 9311, questID = 11 }, druidOnly = new ActiveQuest { ID = 9312, questID = 12 };
        user.activeQuests = new[] { any, druidOnly };
        try
        {
            QuestManager.Instance.PotionsConsumed(knight, 2);
            QuestManager.Instance.PotionsConsumed(knight, 3);
        }
        finally
        {
            // The original quests are restored and the hero removed before the asserts. The
            // asserts still hold because they read the two quest objects directly.
            user.activeQuests = before;
            UnitManager.removeUnit(9301, "test");
        }
        Assert.Equal(1f, any.progress);
        Assert.True(any.IsComplete());
        Assert.Equal(0f, druidOnly.progress);
    }

    [Fact]
    public void ACollectedGoalLeavesTheListAndMovesCollectGoals()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        ActiveQuest[] before = user.activeQuests;
        // done is already at full progress and can be collected. Collecting it moves quest 13 to
        // 0.5 and leaves only 9322 in the list.
        ActiveQuest done = new ActiveQuest { ID = 9321, questID = 11, progress = 1 }, collect = new ActiveQuest { ID = 9322, questID = 13 };
        user.activeQuests = new[] { done, collect };
        try
        {
            Assert.True(Reply.To(cb => QuestManager.Instance.CollectQuest(done, cb)).success);
            Assert.Equal("9322", string.Join(",", user.activeQuests.Select(q => q.ID)));
            Assert.Equal(0.5f, collect.progress);
        }
        finally { user.activeQuests = before; }
    }
}
