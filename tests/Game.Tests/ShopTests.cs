/*
 * Tests the shop and the purchase flows around it: buying a row with crowns, the refusal and
 * out-of-crowns menu when crowns run short, the price and refusal of a real-money pack, a receipt
 * the server accepts, the out-of-coins offer and the daily heroes the login brings. SetCurrency
 * writes the same amounts into LocalUser and the server record so the two agree. Keep takes a
 * snapshot of both before a test changes them, and the closure it returns puts them back. Server
 * answers are placed in Server.Record.pending under the call's name before the button that makes
 * that call is pressed. Results are then read through CurrencyManager, LocalUser and the open
 * menus.
 */
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// These are the currency enum values cast to int. They key both currency dictionaries, and
    /// their strings key the currency objects inside the replies.
    /// </summary>
    const int CROWNS = (int)LocalUser.CurrencyEnum.crowns, COINS = (int)LocalUser.CurrencyEnum.coins;

    /// <summary>The shop opened from the village on a tab, and the row that sells the store item.</summary>
    static listItem_Shop OpenShopRow(menu_Shop.StoreCategory tab, int storeItemID)
    {
        World.Village();
        VillageManager.Instance.ButtonShop();
        menu_Shop shop = VillageManager.Instance.GetMenu<menu_Shop>();
        shop.ButtonTabClicked((int)tab);
        // Rows without a store object are skipped. Single throws unless exactly one row sells
        // storeItemID, so the test stops here if the tab is missing the item or lists it twice.
        return shop.GetComponentsInChildren<listItem_Shop>().Single(r => r.m_StoreObj != null && r.m_StoreObj.ID == storeItemID);
    }

    /// <summary>What puts back the player's currency, on both sides, as it is now.</summary>
    static System.Action Keep()
    {
        // The dictionaries are copied at this moment, so later writes by SetCurrency to the live
        // dictionaries never reach the snapshot. The closure assigns the copies back as whole
        // dictionaries on both sides.
        System.Collections.Generic.Dictionary<int, long> user = new System.Collections.Generic.Dictionary<int, long>(BlitzHelper.currentUser.currency), server = new System.Collections.Generic.Dictionary<int, long>(Server.Record.currency);
        return () => { BlitzHelper.currentUser.currency = user; Server.Record.currency = server; };
    }

    static void SetCurrency(long crowns, long coins)
    {
        // Both sides get the same amount, so the client's checks and the server's record start in
        // agreement.
        BlitzHelper.currentUser.currency[CROWNS] = Server.Record.currency[CROWNS] = crowns;
        BlitzHelper.currentUser.currency[COINS] = Server.Record.currency[COINS] = coins;
    }

    static int Popups()
    {
        // The count is taken before an action, so a popup that the action opens shows up as one
        // more than this count.
        return PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Length;
    }

    /// <summary>Closes the newest popup (the purchase issue) with its okay button.</summary>
    static void ClosePopup()
    {
        PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Last().m_RightButton.onClick.Invoke();
    }

    [Fact]
    public void CoinBagBoughtWithCrownsFromTheShopReachesTheUser()
    {
        // Store item 2 on the currencies tab, which is bought with crowns.
        listItem_Shop row = OpenShopRow(menu_Shop.StoreCategory.currencies, 2);
        System.Action restore = Keep();
        SetCurrency(30, 0);
        // The craft reply sets the currency to 10 crowns and 1000 coins and reports 1000 coins
        // added; starting from 30 crowns, these are the values the assertions below read.
        Server.Record.pending["village.craft"] = new JObject { { "currency", new JObject { { CROWNS.ToString(), 10 }, { COINS.ToString(), 1000 } } },
            { "curAdded", new JArray(new JObject { { "currencyType", COINS }, { "amount", 1000 } }) } };
        row.Button_buy();
        menu_ShopBuyConfirm confirm = VillageManager.Instance.GetMenu<menu_Shop>().GetConfirmMenu();
        // Assert.Same requires the confirm menu to hold the very store object of the pressed row.
        Assert.Same(row.m_StoreObj, confirm.selectedStoreObj);
        confirm.ButtonOk();
        // Waits until the reply has landed; crowns are checked only after the coins reach 1000.
        Assert.True(World.Until(() => CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins) == 1000));
        Assert.Equal(10, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        // Once the reply has been handled, the shop must no longer wait for the server.
        Assert.False(VillageManager.Instance.GetMenu<menu_Shop>().IsWaitingForServer);
        HeroTests.Back();
        restore();
    }

    [Fact]
    public void ShortOfCrownsTheBuyIsRefusedAndOutOfCrownsOpens()
    {
        listItem_Shop row = OpenShopRow(menu_Shop.StoreCategory.currencies, 2);
        System.Action restore = Keep();
        // Five crowns are too few for the same coin bag, so no reply is placed; the refusal must
        // come before any server call, which the false IsWaitingForServer confirms.
        SetCurrency(5, 0);
        row.Button_buy();
        menu_Shop shop = VillageManager.Instance.GetMenu<menu_Shop>();
        shop.GetConfirmMenu().ButtonOk();
        Assert.False(shop.IsWaitingForServer);
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfCrowns));
        HeroTests.Back();
        restore();
    }

    /// <summary>A real-money pack's row opens its preview with the store's price; its buy is refused as unpaid.</summary>
    [Fact]
    public void RealMoneyPackShowsItsPriceAndIsRefusedAsUnpaid()
    {
        listItem_Shop row = OpenShopRow(menu_Shop.StoreCategory.packs, 3);
        // Taken before the buy, so the refusal below appears as exactly one more popup.
        int popups = Popups();
        row.Button_buy();
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_ShopPackPreview));
        menu_ShopPackPreview preview = VillageManager.Instance.GetMenu<menu_ShopPackPreview>();
        // The expected price is the IAPPurchaser's localized price for the row's Android product,
        // the same string that the preview's m_TxtCost must show.
        string price = Object.FindObjectOfType<ECGIAP.IAPPurchaser>().GetProductMetadata(DB.StoreDB.GetAndroidIAP(row.m_StoreObj.IAPID).productID).localizedPriceString;
        Assert.Equal(price, preview.GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "m_TxtCost").text);
        // With TestOnlyPurchasesSucceed left unset, the buy ends in one new popup, which
        // ClosePopup answers.
        preview.Button_Buy();
        Assert.True(World.Until(() => Popups() == popups + 1));
        ClosePopup();
        HeroTests.Back();
    }

    [Fact]
    public void PaidPurchaseIsGrantedWhenTheServerAcceptsTheReceipt()
    {
        World.Village();
        System.Action restore = Keep();
        SetCurrency(0, 0);
        // Stays null until the BuyIAP callback reports its outcome, which the wait below polls
        // for.
        bool? result = null;
        // The reply to the receipt gives 500 crowns, starting from zero.
        Server.Record.pending["store.buyIAP"] = new JObject { { "currency", new JObject { { CROWNS.ToString(), 500 } } } };
        // Lets the purchasing test mode succeed; it is reset in finally, so later tests see
        // purchases refused again.
        UnityPurchasing.TestOnlyPurchasesSucceed = true;
        try
        {
            Singleton<ShopPurchaseManager>.Instance.BuyIAP(GSStoreItems.data["4"], ok => result = ok);
            Assert.True(World.Until(() => result.HasValue));
        }
        finally
        {
            UnityPurchasing.TestOnlyPurchasesSucceed = false;
        }
        // Checked after the flag is reset: the outcome, the 500 crowns from the reply and the open
        // reward sequence show that the purchase was granted.
        Assert.True(result.Value);
        Assert.Equal(500, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence));
        HeroTests.Back();
        restore();
    }

    /// <summary>Short of coins, the out-of-coins offer buys the missing coins with crowns at the property's rate.</summary>
    [Fact]
    public void MissingCoinsAreBoughtWithCrownsFromTheOutOfCoinsOffer()
    {
        World.Village();
        System.Action restore = Keep();
        SetCurrency(50, 20);
        // With 20 of the 200 coins, UserHasResources returns false, and here it also opens the
        // out-of-coins offer that the next lines read.
        Assert.False(BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, 200, true));
        menu_OutOfCoins offer = VillageManager.Instance.GetMenu<menu_OutOfCoins>();
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfCoins));
        // For the 180 missing coins the offer asks 9 crowns; the reply then leaves 50 - 9 = 41
        // crowns and 200 coins.
        Assert.Equal("9", offer.m_CrownCostText.text);
        Server.Record.pending["village.purchaseCustomCoins"] = new JObject { { "currency", new JObject { { CROWNS.ToString(), 41 }, { COINS.ToString(), 200 } } } };
        offer.ButtonBuyCoins();
        Assert.True(World.Until(() => CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins) == 200));
        Assert.Equal(41, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        // The offer must be closed once the coins have arrived.
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfCoins));
        restore();
    }

    /// <summary>
    /// The login's daily heroes in the shop's deals tab: a card opens the hero confirm, which opens
    /// again after its close; buying there sends the hero's class and its token reaches the user.
    /// </summary>
    [Fact]
    public void DailyHeroFromTheLoginIsBoughtFromTheHeroConfirm()
    {
        World.Village();
        int[] classIDs = { 1, 2, 3 };
        // Server units 9501 to 9503, of classes 1 to 3, match the three daily hero classes set
        // next, whose reset is one hour after now.
        foreach (int classID in classIDs)
            Server.Record.units[9500 + classID] = JObject.FromObject(new Unit(9500 + classID, classID, 1, 0, 1, "", null));
        Server.Record.dailyShopHero = JObject.FromObject(new DailyShopHero { classID1 = 1, classID2 = 2, classID3 = 3, resetTS = Server.Now() + 3600 });
        System.Action restore = Keep();
        // The coins are set only on the server record, which the relaunch below brings to the
        // client together with the daily heroes.
        Server.Record.currency[COINS] = 100000;
        int token = GSCharacter.ByClassID(1).tokenItemID;
        try
        {
            // The relaunch logs in again, so the login carries the units and daily heroes set
            // above.
            World.Relaunch();
            VillageManager.Instance.ButtonShop();
            menu_Shop shop = VillageManager.Instance.GetMenu<menu_Shop>();
            // The cards play their intro for 1.3 s before they take a press.
            World.Until(() => false, 45);
            Shop_HeroDealItem card = shop.GetComponentsInChildren<Shop_HeroDealItem>()[0];
            // Searched with inactive children included, because the confirm stays hidden until a
            // card is pressed.
            menu_ShopBuyConfirmHeroes confirm = shop.GetComponentInChildren<menu_ShopBuyConfirmHeroes>(true);
            card.ButtonBuy();
            Assert.True(confirm.gameObject.activeSelf);
            // Closing it and pressing the card again checks that the confirm reopens after a
            // close.
            confirm.CloseMenu();
            Assert.False(confirm.gameObject.activeSelf);
            card.ButtonBuy();
            Assert.True(confirm.gameObject.activeSelf);
            // The first card stands for classID1, which is 1.
            Assert.Equal(1, confirm.GetSelectedClassID());
            Server.Record.pending["store.buyDailyHero"] = new JObject { { "itemsAdded", new JArray(new JObject { { "itemID", token }, { "quantity", 1 } }) } };
            confirm.ButtonBuyConfirm();
            // Waits until the shop is done with the server and the token from itemsAdded has
            // reached the user with a quantity of 1.
            Assert.True(World.Until(() => !shop.IsWaitingForServer && BlitzHelper.currentUser.items.ContainsKey(token) && BlitzHelper.currentUser.items[token] == 1));
        }
        finally
        {
            HeroTests.Back();
            foreach (int classID in classIDs)
                Server.Record.units.Remove(9500 + classID);
            Server.Record.dailyShopHero = null;
            restore();
            // Relaunching again makes the client drop the units and daily heroes removed above.
            World.Relaunch();
        }
    }
}
