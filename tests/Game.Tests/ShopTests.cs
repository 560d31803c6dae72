using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    const int CROWNS = (int)LocalUser.CurrencyEnum.crowns, COINS = (int)LocalUser.CurrencyEnum.coins;

    /// <summary>The shop opened from the village on a tab, and the row that sells the store item.</summary>
    static listItem_Shop OpenShopRow(menu_Shop.StoreCategory tab, int storeItemID)
    {
        World.Village();
        VillageManager.Instance.CloseAllMenus();
        menu_Shop shop = VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, m => m.Setup(tab, false, true));
        return shop.GetComponentsInChildren<listItem_Shop>(true).Last(r => r.m_StoreObj != null && r.m_StoreObj.ID == storeItemID);
    }

    /// <summary>What puts back the player's currency, on both sides, as it is now.</summary>
    static System.Action Keep()
    {
        System.Collections.Generic.Dictionary<int, long> user = new System.Collections.Generic.Dictionary<int, long>(BlitzHelper.currentUser.currency), server = new System.Collections.Generic.Dictionary<int, long>(Server.Record.currency);
        return () => { BlitzHelper.currentUser.currency = user; Server.Record.currency = server; };
    }

    static void SetCurrency(long crowns, long coins)
    {
        BlitzHelper.currentUser.currency[CROWNS] = Server.Record.currency[CROWNS] = crowns;
        BlitzHelper.currentUser.currency[COINS] = Server.Record.currency[COINS] = coins;
    }

    static int Popups()
    {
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
        listItem_Shop row = OpenShopRow(menu_Shop.StoreCategory.currencies, 2);
        System.Action restore = Keep();
        SetCurrency(30, 0);
        Server.Record.pending["village.craft"] = new JObject { { "currency", new JObject { { CROWNS.ToString(), 10 }, { COINS.ToString(), 1000 } } },
            { "curAdded", new JArray(new JObject { { "currencyType", COINS }, { "amount", 1000 } }) } };
        row.Button_buy();
        menu_ShopBuyConfirm confirm = VillageManager.Instance.GetMenu<menu_Shop>().GetConfirmMenu();
        Assert.Same(row.m_StoreObj, confirm.selectedStoreObj);
        confirm.ButtonOk();
        Assert.True(World.Until(() => CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins) == 1000));
        Assert.Equal(10, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        Assert.False(VillageManager.Instance.GetMenu<menu_Shop>().IsWaitingForServer);
        restore();
    }

    [Fact]
    public void ShortOfCrownsTheBuyIsRefusedAndOutOfCrownsOpens()
    {
        listItem_Shop row = OpenShopRow(menu_Shop.StoreCategory.currencies, 2);
        System.Action restore = Keep();
        SetCurrency(5, 0);
        row.Button_buy();
        menu_Shop shop = VillageManager.Instance.GetMenu<menu_Shop>();
        shop.GetConfirmMenu().ButtonOk();
        Assert.False(shop.IsWaitingForServer);
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfCrowns));
        VillageManager.Instance.CloseAllMenus();
        restore();
    }

    [Fact]
    public void RealMoneyCrownChestIsRefusedAsUnpaid()
    {
        listItem_Shop row = OpenShopRow(menu_Shop.StoreCategory.currencies, 4);
        System.Action restore = Keep();
        SetCurrency(0, 0);
        int popups = Popups();
        row.Button_buy();
        Assert.True(World.Until(() => Popups() == popups + 1));
        Assert.Equal(0, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        ClosePopup();
        VillageManager.Instance.CloseAllMenus();
        restore();
    }

    [Fact]
    public void PaidPurchaseIsGrantedWhenTheServerAcceptsTheReceipt()
    {
        World.Village();
        System.Action restore = Keep();
        SetCurrency(0, 0);
        bool? result = null;
        Server.Record.pending["store.buyIAP"] = new JObject { { "currency", new JObject { { CROWNS.ToString(), 500 } } } };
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
        Assert.True(result.Value);
        Assert.Equal(500, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence));
        VillageManager.Instance.CloseAllMenus();
        restore();
    }

    /// <summary>The timed offer lists what its pack gives, and its buy, refused as unpaid, gives the button back.</summary>
    [Fact]
    public void IAPOfferListsItsRewardsAndItsRefusedBuyReenablesTheButton()
    {
        World.Village();
        GameObject g = new GameObject("menu_IAPOffer", typeof(RectTransform));
        g.SetActive(false);
        menu_IAPOffer offer = g.AddComponent<menu_IAPOffer>();
        Engine.FillPlaceholders(offer);
        g.SetActive(true);
        GSStoreItems chest = GSStoreItems.data["4"];
        offer.Setup(chest, 3600, null, DB.StoreDB.GetAndroidIAP(chest.IAPID));
        Assert.NotEmpty(offer.GetComponentsInChildren<listItem_SpecialOfferItem>(true));
        UnityEngine.UI.Button buy = offer.transform.Find("m_ButtBuy").GetComponent<UnityEngine.UI.Button>();
        int popups = Popups();
        offer.Button_Buy();
        Assert.True(World.Until(() => Popups() == popups + 1));
        Assert.True(buy.interactable);
        ClosePopup();
        Object.Destroy(g);
    }

    /// <summary>Short of coins, the out-of-coins offer buys the missing coins with crowns at the property's rate.</summary>
    [Fact]
    public void MissingCoinsAreBoughtWithCrownsFromTheOutOfCoinsOffer()
    {
        World.Village();
        System.Action restore = Keep();
        SetCurrency(50, 20);
        Assert.False(BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, 200, true));
        menu_OutOfCoins offer = VillageManager.Instance.GetMenu<menu_OutOfCoins>();
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfCoins));
        Assert.Equal("9", offer.m_CrownCostText.text);
        Server.Record.pending["village.purchaseCustomCoins"] = new JObject { { "currency", new JObject { { CROWNS.ToString(), 41 }, { COINS.ToString(), 200 } } } };
        offer.ButtonBuyCoins();
        Assert.True(World.Until(() => CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins) == 200));
        Assert.Equal(41, CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns));
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfCoins));
        restore();
    }
    /// <summary>A daily hero card of the deals tab opens the hero confirm; buying there sends the server the hero's class and its token reaches the user.</summary>
    [Fact]
    public void DailyHeroTokenIsBoughtFromTheHeroConfirm()
    {
        World.Village();
        VillageManager.Instance.CloseAllMenus();
        System.Action restore = Keep();
        LocalUser user = BlitzHelper.currentUser;
        DailyShopHero daily = user.dailyShopHero;
        System.Collections.Generic.Dictionary<int, Character> owned = user.units;
        Character knight = Character.FromCharacter(GSCharacter.ByID("hero_knight"), 0, 1, 9501);
        user.units = new System.Collections.Generic.Dictionary<int, Character> { { 9501, knight } };
        user.dailyShopHero = new DailyShopHero { classID1 = knight.classID, classID2 = knight.classID, classID3 = knight.classID, resetTS = Server.Now() + 3600 };
        SetCurrency(0, 100000);
        int tokens = user.items.ContainsKey(knight.tokenItemID) ? user.items[knight.tokenItemID] : 0;
        try
        {
            menu_Shop shop = VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, m => m.Setup(menu_Shop.StoreCategory.deals, false, true));
            // The cards play their intro for 1.3 s before they take a press.
            World.Until(() => false, 45);
            shop.GetComponentsInChildren<Shop_HeroDealItem>()[0].ButtonBuy();
            menu_ShopBuyConfirmHeroes confirm = shop.GetComponentInChildren<menu_ShopBuyConfirmHeroes>();
            Assert.Equal(knight.classID, confirm.GetSelectedClassID());
            Server.Record.pending["store.buyDailyHero"] = new JObject { { "itemsAdded", new JArray(new JObject { { "itemID", knight.tokenItemID }, { "quantity", 1 } }) } };
            confirm.ButtonBuyConfirm();
            Assert.True(World.Until(() => !shop.IsWaitingForServer && user.items.ContainsKey(knight.tokenItemID) && user.items[knight.tokenItemID] == tokens + 1));
        }
        finally
        {
            user.dailyShopHero = daily;
            user.units = owned;
            VillageManager.Instance.CloseAllMenus();
            restore();
        }
    }
}
