/*
 * Shows a timed purchase offer for one store item and lets the player buy it. Setup fills the
 * name, icon, reward list and localized price, stores the iOS or Android product data and starts
 * the countdown. Setting m_SetupDone lets Update begin ticking the timer, and Update also closes
 * the menu during the intro tutorial. Buy disables the button, passes the product ID to
 * ShopPurchaseManager for the platform data held, and the purchase callback re-enables the button
 * only when the purchase fails.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class menu_IAPOffer : GameMenu,IGameMenu
{
    [SerializeField]
    private Text m_TxtItemName;
    [SerializeField]
    private Text m_TxtTimeLeft;
    [SerializeField]
    private Text m_TxtCost;
    [SerializeField]
	private Button m_ButtBuy;
	
    [SerializeField]
    private ScrollBox m_ScrollboxRewards;
    [SerializeField]
    private SpriteSwapper m_ItemIcon;
    /// <summary>
    /// Seconds left on the offer. Update lowers it every frame, and a value of zero or less means
    /// no countdown is shown.
    /// </summary>
    float m_TimeLeft;
    /// <summary>
    /// Keeps Update from touching the timer label before Setup has filled the menu.
    /// </summary>
    bool m_SetupDone;
    GSIAPDataIOS m_IAPObj;
    GSIAPDataAndroid m_IAPAndroid;
    GSStoreItems m_SelectedStoreObj;
    /// <summary>
    /// timeLeft is in seconds. A null platform argument leaves that field as it was, so earlier
    /// product data on this menu is kept.
    /// </summary>
    public void Setup(GSStoreItems storeObj,int timeLeft,GSIAPDataIOS IAPObj = null,GSIAPDataAndroid IAPAndroid = null)
    {
        if(IAPObj != null)
        {
            m_IAPObj = IAPObj;
        }
        if(IAPAndroid != null)
        {
            m_IAPAndroid = IAPAndroid;
        }
        m_TxtItemName.text = storeObj.localizedDisplayName;
        m_SelectedStoreObj = storeObj;
        m_ItemIcon.SetSprite(storeObj.image);
        // The rewards list shows what the offer's crafting gives.
        List<DB.CraftingDB.QuantityChanceItem> result = DB.CraftingDB.FlattenCraftQC(storeObj.craftingID);
        SpawnListItems(result);
        m_TimeLeft = timeLeft;
        // With no time given the label is blanked, and Update's m_TimeLeft > 0 guard keeps it
        // blank.
        if(m_TimeLeft<=0)
        {
            m_TxtTimeLeft.text = string.Empty;
        }
        m_TxtCost.text = GameObject.FindObjectOfType<global::ECGIAP.IAPPurchaser>().GetProductMetadata(IAPAndroid.productID).localizedPriceString;
        m_SetupDone = true;
    }
    public void Button_Buy()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        BuyIAP();
    }
    /// <summary>
    /// Multipurpose entries are not shown directly. They are expanded and collected, then handled
    /// by a recursive call after the current list, so their rows come after the direct rewards. The
    /// recursion goes on while expansions return more multipurpose items.
    /// </summary>
    void SpawnListItems(List<DB.CraftingDB.QuantityChanceItem> possibleRewards)
    {
        List<DB.CraftingDB.QuantityChanceItem> mmItemDefs = new List<DB.CraftingDB.QuantityChanceItem>();
        foreach(DB.CraftingDB.QuantityChanceItem item in possibleRewards)
        {
            if (item.item.category == ItemDefinition.eCategory.MULTIPURPOSE)
            {
                mmItemDefs.AddRange(DB.CraftingDB.FlattenMultipurposeQC(item.item.name_id));
                continue;
            }
            // Currency rewards take their amount from ItemDB instead of the crafting quantity.
            // Rows with no positive amount, and map data, are left out.
            int amount = item.item.category == ItemDefinition.eCategory.CURRENCY ? DB.ItemDB.CurrencyAmount(item.item.ID) : item.maxQuantity;
            if (amount <= 0 || item.item.category == ItemDefinition.eCategory.MAP_DATA)
            {
                continue;
            }
            // craftable stays -1 for a fixed quantity. For a range such as min 1 and max 3, it
            // passes 3 to the row.
            int craftable = -1;
            if (item.maxQuantity > item.minQuantity)
            {
                craftable = item.maxQuantity;
            }
            RectTransform itemGO;
            // Rewards tied to a currency type use the generic row with that currency's sprite
            // instead of the item row.
            if (item.currencyType != LocalUser.CurrencyEnum.none)
            {
                itemGO = listItem_SpecialOfferItem.InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(item.currencyType), amount, item.item).GetComponent<RectTransform>();
            }
            else
            {
                itemGO = listItem_SpecialOfferItem.InstantiateAsItem(DB.ItemDB.GetItem(item.item.ID), amount, craftable).GetComponent<RectTransform>();
            }
            m_ScrollboxRewards.AddItem(itemGO);
        }
        if (mmItemDefs.Count > 0)
        {
            SpawnListItems(mmItemDefs);
        }
    }
    void BuyIAP()
    {
        // Disabled before the request so the offer can't be bought twice while a purchase is
        // pending. A successful purchase leaves it disabled.
        m_ButtBuy.interactable = false;
		// When both are set, the iOS data wins.
		if(m_IAPObj!=null)
		{
			Singleton<ShopPurchaseManager>.Instance.BuyGSIAPDataIOS(m_IAPObj.productID,m_SelectedStoreObj,IAPCompleteLocal);
		}
		else if(m_IAPAndroid!=null)
		{
			Singleton<ShopPurchaseManager>.Instance.BuyIAPAndroid(m_IAPAndroid.productID,m_SelectedStoreObj,IAPCompleteLocal);
		}
	}
	void IAPCompleteLocal(bool success)
	{
		if(!success)
		{
			m_ButtBuy.interactable = true;
		}
	}
	void Update()
    {
        if(IntroTutorialManager.isTutorial)
        {
            CloseMenu();
        }
        if(m_SetupDone==true && m_TimeLeft>0)
        {
            // The label casts to int, so 90.7 seconds shows as 90. Once the value drops to zero or
            // below, the label switches to the last-chance text and the guard stops further
            // updates.
            m_TimeLeft -= Time.deltaTime;
            m_TxtTimeLeft.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Shop_TimeLeft + " " + TimeStringConverter.SecToString((int)m_TimeLeft,TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            if(m_TimeLeft<=0)
            {
                m_TxtTimeLeft.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Shop_LastChance;
            }
        }
    }
    
    public void ChangeTopConfig()
    {
        if(VillageManager.Instance != null)
        {
        }
    }
}
