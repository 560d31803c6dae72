/*
 * Tests summoning a hero with item 301 from the village's summoner, the out-of-keys panel that
 * buys that item, and the shop's card table, a tiered gacha that spends it. Server answers are set
 * before each action under the call's name, either by Reply.Decide or directly in
 * Server.Record.pending, and a test can wait for an entry to leave pending as the sign that its
 * call was answered. Results are read from LocalUser, CurrencyManager and the open menus. Each
 * finally block closes the menus and removes item 301 and any unit or gacha progress the test
 * added. The last test asks static data which keys summon a given hero.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class SummonTests
{
    /// <summary>The village's summon key alert and summoner: a key summons the server's hero, which the portal shows with its result.</summary>
    [Fact]
    public void ABronzeKeyFromTheSummonerSummonsTheServersHero()
    {
        World.Village();
        Assert.True(World.Until(() => !IntroTutorialManager.isTutorial));
        VillageManager village = VillageManager.Instance;
        // Two of item 301 are given, so the alert lights and one is still held after the summon
        // spends one.
        BlitzHelper.currentUser.items[301] = 2;
        try
        {
            // The alert's first child must be active while item 301 is held; opening the summoner
            // hides it, as the check after the press shows.
            Assert.True(World.Until(() => village.m_SummonAlertKey != null && village.m_SummonAlertKey.transform.GetChild(0).gameObject.activeSelf));
            village.ButtonSummoner();
            menu_HeroSummoner menu = village.GetMenu<menu_HeroSummoner>();
            Assert.False(village.m_SummonAlertKey.transform.GetChild(0).gameObject.activeSelf);
            // The summon reply adds unit 9501 of class 2 and takes one item 301.
            Reply.Decide("village.summon", new
            {
                unitsAdded = new Dictionary<int, Unit> { { 9501, new Unit(9501, 2, 1, 0, 1, "", null) } },
                removedItems = new[] { new { itemID = 301, quantity = 1 } }
            });
            // Single picks the one key row holding a quantity, and toggling that row starts the
            // summon.
            menu.GetComponentsInChildren<expandListItem_SummonKey>().Single(k => k.GetItemWithQuantity() != null).ToggleState();
            subMenu_SummonResult result = menu.GetComponentInChildren<subMenu_SummonResult>(true);
            Assert.True(World.Until(() => result.gameObject.activeSelf));
            // The unit added with class 2 reaches the user with the id hero_druid.
            Assert.Equal("hero_druid", BlitzHelper.currentUser.units[9501].id);
            // Two held minus the one spent leaves 1.
            Assert.Equal(1, BlitzHelper.currentUser.items[301]);
            // A close while the portal still plays only skips the sequence; the next one closes.
            Assert.True(World.Until(() =>
            {
                if (result != null && result.gameObject.activeSelf)
                    result.CloseMenu();
                // A destroyed result also counts as closed, because Unity's null check holds true
                // for destroyed objects.
                return result == null || !result.gameObject.activeSelf;
            }));
        }
        finally
        {
            village.CloseAllMenus();
            BlitzHelper.currentUser.items.Remove(301);
            // Removes the summoned unit, so later tests do not find unit 9501 in LocalUser.
            UnitManager.removeUnit(9501, "test");
        }
    }

    /// <summary>
    /// With no bronze key, its key on the summoner opens the out-of-keys panel, which opens again
    /// after its close; its buy button buys the key's own store row (crowns), and the summoner's
    /// keys follow.
    /// </summary>
    [Fact]
    public void AnEmptyKeyOpensTheOutOfKeysPanelEachTimeAndItsBuyButtonBuysTheKey()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        LocalUser user = BlitzHelper.currentUser;
        // With no item 301 held, the key row has nothing to spend.
        user.items.Remove(301);
        // Sets currency 1 to 10 and currency 2 to 0; the craft reply's cur later zeroes both, and
        // the crowns check reads 0 after the buy.
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 1, 10 }, { 2, 0 } }, "test");
        try
        {
            village.ButtonSummoner();
            menu_HeroSummoner menu = village.GetMenu<menu_HeroSummoner>();
            submenu_SummonOutOfKeys outOfKeys = menu.GetComponentInChildren<submenu_SummonOutOfKeys>(true);
            // The loop makes two passes: the first closes the panel, so the second press checks
            // that it opens again; the second pass leaves it open for the buy.
            for (int i = 0; i < 2; i++)
            {
                Assert.False(outOfKeys.gameObject.activeSelf);
                // The row is picked by its first item's ID rather than by a held quantity, because
                // none is held.
                menu.GetComponentsInChildren<expandListItem_SummonKey>().Single(k => k.GetFirstItem().ID == 301).ToggleState();
                Assert.True(outOfKeys.gameObject.activeSelf);
                if (i == 0)
                    outOfKeys.CloseMenu();
            }
            // The craft reply adds one item 301 and sets currencies 1 and 2 to 0.
            Reply.Decide("village.craft", new { itemsAdded = new[] { new { itemID = 301, quantity = 1 } }, cur = new Dictionary<int, long> { { 1, 0 }, { 2, 0 } } });
            outOfKeys.Button_BuyKey();
            // Waits until the item is held and the summoner's key rows show a held quantity again.
            Assert.True(World.Until(() => user.items.ContainsKey(301) && menu.GetComponentsInChildren<expandListItem_SummonKey>().Any(k => k.GetItemWithQuantity() != null)));
            Assert.Equal(0, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
            outOfKeys.CloseMenu();
        }
        finally
        {
            // Goes back out of the summoner.
            village.ButtonContextualBack();
            user.items.Remove(301);
        }
    }

    /// <summary>The shop's card table (a tiered gacha) opens from its row; a refused purchase frees the screen, and a card bought with a key spends it and its place reaches LocalUser.</summary>
    [Fact]
    public void ACardFromTheShopsCardTableIsBoughtAndItsPlaceReachesLocalUser()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        // The menus are closed first, so the shop opens on its own.
        village.CloseAllMenus();
        BlitzHelper.currentUser.items[301] = 1;
        try
        {
            // Opens the shop on its keys tab through the arguments passed to Setup.
            menu_Shop shop = village.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, m => m.Setup(menu_Shop.StoreCategory.keys, false, true));
            // Store item 5's buy opens the card table, whose cards are read next.
            shop.GetComponentsInChildren<listItem_Shop>().Single(r => r.m_StoreObj != null && r.m_StoreObj.ID == 5).Button_buy();
            listItem_Card card = village.GetMenu<Menu_TieredGacha>().GetComponentsInChildren<listItem_Card>().First();
            // The card's sibling index is its place: the reply sends it back in positions, and the
            // user's progress must then hold it.
            int place = card.transform.GetSiblingIndex();
            // A refused purchase frees the screen again.
            GameServer.Server.Record.pending["event.openTieredGacha"] = new JObject { { "success", false } };
            card.ClickPurchase();
            // Once the pending entry is gone, the refusal has been answered, and the input blocker
            // must turn off afterwards.
            Assert.True(World.Until(() => !GameServer.Server.Record.pending.ContainsKey("event.openTieredGacha")));
            Assert.True(World.Until(() => !LoadingManager.Instance.m_InputBlocker.activeSelf));
            // The accepted reply opens the card at its place, with none completed, and takes the
            // single held item 301.
            GameServer.Server.Record.pending["event.openTieredGacha"] = new JObject { { "positions", new JArray(place) }, { "num_completed", 0 },
                { "removedItems", new JArray(new JObject { { "itemID", 301 }, { "quantity", 1 } }) } };
            card.ClickPurchase();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
            village.CloseMenu(VillageManager.MenuType.Menu_RewardSequence);
            Assert.True(World.Until(() => BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey("card_table")));
            // The progress for card_table must hold exactly the one place that was drawn.
            Assert.Equal(new[] { place }, BlitzHelper.currentUser.m_TieredGachaProgress["card_table"].positions);
            // With its only item spent, item 301 leaves the dictionary instead of staying at zero.
            Assert.False(BlitzHelper.currentUser.items.ContainsKey(301));
        }
        finally
        {
            village.CloseAllMenus();
            BlitzHelper.currentUser.items.Remove(301);
            BlitzHelper.currentUser.m_TieredGachaProgress.Remove("card_table");
        }
    }

    /// <summary>With no key, a card of the shop's card table opens the resupply, whose buy crafts the missing key with crowns; the card is then bought with it.</summary>
    [Fact]
    public void AMissingKeyIsBoughtFromTheCardTablesResupplyAndDrawsTheCard()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        village.CloseAllMenus();
        // With no item 301 and no currency, the resupply opens with a cost that cannot yet be
        // paid.
        BlitzHelper.currentUser.items.Remove(301);
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 1, 0 }, { 2, 0 } }, "test");
        try
        {
            menu_Shop shop = village.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, m => m.Setup(menu_Shop.StoreCategory.keys, false, true));
            shop.GetComponentsInChildren<listItem_Shop>().Single(r => r.m_StoreObj != null && r.m_StoreObj.ID == 5).Button_buy();
            listItem_Card card = village.GetMenu<Menu_TieredGacha>().GetComponentsInChildren<listItem_Card>().First();
            card.ClickPurchase();
            // Checked without a wait, because the resupply is open as soon as ClickPurchase
            // returns.
            Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_Resupply));
            Menu_Resupply resupply = village.GetMenu<Menu_Resupply>();
            Assert.Equal("10", resupply.m_TxtCost.text);
            // The cost is red until the player has the crowns.
            Assert.Equal(ColorConstants.outOfResources, resupply.m_TxtCost.color);
            // Raising currency 1 to 10 turns the cost white while the resupply stays open.
            CurrencyManager.updateCurrency(new Dictionary<int, long> { { 1, 10 }, { 2, 0 } }, "test");
            Assert.Equal(Color.white, resupply.m_TxtCost.color);
            // Both replies are queued before the single buy: the craft gives the item and zeroes
            // the currency, then the draw spends the item at the card's place.
            Reply.Decide("village.craft", new { itemsAdded = new[] { new { itemID = 301, quantity = 1 } }, cur = new Dictionary<int, long> { { 1, 0 }, { 2, 0 } } });
            Reply.Decide("event.openTieredGacha", new { positions = new[] { card.transform.GetSiblingIndex() }, num_completed = 0, removedItems = new[] { new { itemID = 301, quantity = 1 } } });
            resupply.Button_BuyItem();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
            Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_Resupply));
            Assert.Equal(0, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
            // The draw's entry has left pending, so the craft went on to the draw within the same
            // buy.
            Assert.False(GameServer.Server.Record.pending.ContainsKey("event.openTieredGacha"));
        }
        finally
        {
            village.CloseAllMenus();
            BlitzHelper.currentUser.items.Remove(301);
            BlitzHelper.currentUser.m_TieredGachaProgress.Remove("card_table");
            // Removed in case a failed assertion left a reply unused.
            GameServer.Server.Record.pending.Remove("village.craft");
            GameServer.Server.Record.pending.Remove("event.openTieredGacha");
        }
    }

    /// <summary>
    /// hero_knight's keys join into "key_bronze"; hero_mage has none, and joining no ids gives an
    /// empty string.
    /// </summary>
    [Theory]
    [InlineData("hero_knight", "key_bronze")]
    [InlineData("hero_mage", "")]
    public void KeysThatSummonAHeroAreThoseOfItsGroups(string hero, string keys)
    {
        World.LogIn();
        Assert.Equal(keys, string.Join(",", GSSummonKey.KeysThatSummonHero(hero).Select(k => k.id)));
    }
}
