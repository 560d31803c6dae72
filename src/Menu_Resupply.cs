/*
 * Shows how many of an item the player owns and, when the item has a crafting recipe, offers to
 * craft the missing amount for a currency cost. Setup must run first: it caches the item, the
 * caller menu, the category and a completion callback, and works out the quantity, total cost and
 * currency key from the first crafting entry and requirement. Button_BuyItem sends the craft
 * request with that quantity, and its response refreshes the count, tells the caller menu, closes
 * this menu and runs the callback. The shop buttons hand off to menu_Shop instead. While enabled,
 * currency updates recolor the cost through UpdateQuantity.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class Menu_Resupply : GameMenu
{
    [SerializeField]
    private SpriteSwapper img;

    [SerializeField]
    private SpriteSwapper costImg;

    [SerializeField]
    private Text txtName;

    [SerializeField]
    private Text txtDesc;

    [SerializeField]
    private Text txtQ;

    [SerializeField]
    private UnityEngine.UI.Button buttBuy;

    [SerializeField]
    private UnityEngine.UI.Button buttGoShop;

    [SerializeField]
    private UnityEngine.UI.Button buttBuyItem;

    [SerializeField]
    public Text m_TxtCost;

    [SerializeField]
    private Text m_TxtButtonHeader;

    public SpriteSwapper m_ImgCurrency;
    private KeyValuePair<int, int> m_CurrentCost;
    private int m_SelectedItemCraftingID = 0;

    private GSItem m_SelectedItem;

    public GameMenu m_Menu;
    private int m_PurchaseQty = 1;
    private int m_TotalCost = 0;
    /// <summary>
    /// Stays -1 until Setup finds a crafting recipe for the item; the affordability checks and the
    /// purchase all read this key together with m_TotalCost.
    /// </summary>
    private int m_PurchaseKey = -1;

    private menu_Shop.StoreCategory m_Category;

    private System.Action m_CompleteCallback;

    public void Setup(GSItem targetItem, menu_Shop.StoreCategory category, int missingQty, bool isBuyabble = true, GameMenu menu = null, bool shop = true, System.Action completeCallback = null)
    {
        if (missingQty <= 0)
        {
            Debug.Log("missing quantaty is 0!!");
            CloseMenu();
        }

        m_Menu = menu;
        m_Category = category;
        m_SelectedItem = targetItem;
        img.SetSprite(targetItem.img, false);
        m_CompleteCallback = completeCallback;

        if (!BlitzHelper.currentUser.items.ContainsKey(targetItem.ID))
        {
            txtQ.text = "x0";
        }
        else
        {
            txtQ.text = "x" + BlitzHelper.currentUser.items[targetItem.ID];
        }

        txtDesc.text = LocUtil.Localize("TXT_OutOfItem_Desc", targetItem.localizedDisplayName, missingQty.ToString());



        // The buy row shows for any buyable item, but the shop row shows only when the shop option
        // is also wanted.
        buttBuy.transform.parent.gameObject.SetActive(isBuyabble);
        buttGoShop.transform.parent.gameObject.SetActive(isBuyabble && shop);

        if (isBuyabble)
        {
            List<GSCraftingItem> gsCraftingList = DB.CraftingDB.GetCraftingItems(targetItem.ID);
            List<GSCraftingRequirement> gsCraftingRequirements = DB.CraftingDB.GetCraftingRequirement(targetItem.ID);
            if (gsCraftingList != null && gsCraftingList.Count > 0)
            {
                m_SelectedItemCraftingID = targetItem.ID;
                // Integer division by the recipe's minimum, floored at 1: missing 7 with min 3
                // gives 2, and min 0 is treated as 1, giving 7. The cost below then scales by this
                // count, so reqVal 50 gives 100.
                m_PurchaseQty = missingQty / Mathf.Max(1, gsCraftingList[0].min);
                m_TotalCost = gsCraftingRequirements[0].reqVal * m_PurchaseQty;
                m_PurchaseKey = gsCraftingRequirements[0].reqKey;
                m_TxtCost.text = m_TotalCost.ToString();
                // White when the player can afford the total, otherwise the out-of-resources
                // color; UpdateQuantity repeats this check later with the same key and total.
                m_TxtCost.color = BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost) ? Color.white : ColorConstants.outOfResources;

                // Any other key leaves the icon as it was.
                if (m_PurchaseKey == (int)CurrencyManager.CurrencyType.crowns)
                {
                    m_ImgCurrency.SetSprite("UI_Eco_Crowns", false);
                }
                else if (m_PurchaseKey == (int)CurrencyManager.CurrencyType.coins)
                {
                    m_ImgCurrency.SetSprite("UI_Eco_Coin", false);
                }
            }
            else
            {
                // With no recipe there is nothing to craft, so the buy row is hidden even though
                // the item counts as buyable.
                buttBuy.transform.parent.gameObject.SetActive(false);
                Debug.Log("craft containing item id " + targetItem.ID + " was not found");
            }
        }
    }

    public void ButtonInfo()
    {
        // Only plays the toggle sound; the button does nothing else here.
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
    }

    public void Button_OpenShop()
    {
        // Closes the hero summoner menu before the shop opens.
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
        // The shop first opens on deals and is then switched to the category stored by Setup. The
        // caller menu is closed inside this callback, once the shop exists.
        VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) =>
                {
                    menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none);
                    menu.SetMenuState(m_Category, false, LocalUser.UserResoureType.none);
                    if (m_Menu)
                    {
                        m_Menu.CloseMenu();
                    }
                });

        CloseMenu();
    }

    public void Button_BuyItem()
    {
        // The request is sent only when the stored key and total pass the resource check.
        if (BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost, true))
        {
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
            // Stays disabled until the server response arrives, so repeated taps cannot send a
            // second craft request.
            buttBuyItem.interactable = false;
            // The last argument passes the quantity computed in Setup, so the server crafts that
            // many units of the recipe.
            ServerManager.Instance.SendMSG_villageCraft(m_SelectedItemCraftingID, "Out Of Resources", -10, (ServerObjects.ServerObj_Response resp) =>
            {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
                UpdateQuantity();
                // Lets the menu that opened this one refresh its own state after the purchase.
                if (m_Menu)
                {
                    m_Menu.UpdateAfterRessuply();
                }
                buttBuyItem.interactable = true;

                CloseMenu();
                CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "Resupply");

                if (m_CompleteCallback != null)
                {
                    m_CompleteCallback();
                }
            }, m_PurchaseQty);
        }
    }

    public void Button_BuyMissing()
    {
        // Unlike Button_OpenShop, this opens the deals page without switching category and leaves
        // the caller menu open.
        VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) =>
                {
                    menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none);
                });

        CloseMenu();
    }

    public void UpdateQuantity()
    {
        // Called after a purchase and on every currency update, so the cost color and the owned
        // count follow the player's current balance.
        m_TxtCost.color = BlitzHelper.currentUser.UserHasResources(m_PurchaseKey, m_TotalCost) ? Color.white : ColorConstants.outOfResources;

        if (!BlitzHelper.currentUser.items.ContainsKey(m_SelectedItem.ID))
        {
            txtQ.text = "x0";
        }
        else
        {
            txtQ.text = "x" + BlitzHelper.currentUser.items[m_SelectedItem.ID];
        }
    }

    public void CurrencyChanged(long crownChange, long coinChange, string source)
    {
        UpdateQuantity();
    }

    protected override void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps one handler attached only while
        // the menu is active, even across repeated openings.
        CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
        base.OnDisable();
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // Sets which top-bar readouts are visible while this menu is open.
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
}
