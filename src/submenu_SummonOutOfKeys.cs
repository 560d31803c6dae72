/*
 * Lets the user buy or look up a summon key they do not have enough of. Setup shows the item and
 * owned count, then looks for a store craft in store 2 that yields it and shows that craft's cost.
 * The buy button sends a craft request and refreshes the count and the summoner when the request
 * completes. Currency updates received while the menu is enabled recolor the cost and refresh the
 * count.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class submenu_SummonOutOfKeys : GameMenu, IGameMenu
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
    private GameObject buttBuy;

    [SerializeField]
    private GameObject buttGoShop;

    [SerializeField]
    private GameObject buttBuyKey;

    public Text m_TxtCost;
    public Text m_TxtButtonHeader;
    public SpriteSwapper m_ImgCurrency;
    /// <summary>
    /// Cost of the craft found in Setup; it is used for the affordability checks when buying and
    /// when recoloring.
    /// </summary>
    private CraftingDB.CraftCosts m_CurrentCost;
    private int m_SelectedItemCraftingID;

    private GSItem m_SelectedItem;

    public menu_HeroSummoner m_Summoner;

    /// <summary>
    /// True only when Setup found a store craft that produces the item.
    /// </summary>
    private bool m_Buyable;

    public void Setup(GSItem targetItem, bool isBuyabble = true)
    {
        m_SelectedItem = targetItem;
        img.SetSprite(targetItem.img, false);
        txtName.text = targetItem.localizedDisplayName;
        txtDesc.text = targetItem.localizedDisplayDescription;
        if (!BlitzHelper.currentUser.items.ContainsKey(targetItem.ID))
        {
            txtQ.text = "x0";
        }
        else
        {
            txtQ.text = "x" + BlitzHelper.currentUser.items[targetItem.ID];
        }
        buttBuy.SetActive(isBuyabble);
        buttGoShop.SetActive(isBuyabble);
        if (isBuyabble)
        {
            // Only store items with a descQuantity of at most 1 are checked. When several contain
            // the item, the last one in list order is used.
            List<GSStoreItems> allStoreItems = StoreDB.GetStoreItems(2);
            List<CraftingDB.QuantityChanceItem> storeItems = new List<CraftingDB.QuantityChanceItem>();
            GSStoreItems closestStoreWithItem = null;
            foreach (GSStoreItems curStoreItem in allStoreItems)
            {
                if (curStoreItem.descQuantity <= 1)
                {
                    storeItems.AddRange(CraftingDB.FlattenCraftQC(curStoreItem.craftingID));
                    foreach (CraftingDB.QuantityChanceItem curCraftingItemQuantityChance in storeItems)
                    {
                        if (curCraftingItemQuantityChance.item == targetItem)
                        {
                            closestStoreWithItem = curStoreItem;
                        }
                    }
                    // The list is reused for each store item, so it is cleared to keep earlier
                    // crafts from matching.
                    storeItems.Clear();
                }
            }
            if (closestStoreWithItem != null)
            {
                m_Buyable = true;
                m_SelectedItemCraftingID = closestStoreWithItem.craftingID;
                m_ImgCurrency.gameObject.SetActive(true);
                m_TxtCost.gameObject.SetActive(true);
                UIDesaturater.SetDesaturated(buttBuy, false);
                m_CurrentCost = StoreDB.CalculateCraftCosts(closestStoreWithItem.craftingID);
                StoreDB.DisplayCost(m_CurrentCost, m_ImgCurrency, m_TxtCost);
            }
            else
            {
                m_Buyable = false;
                UIDesaturater.SetDesaturated(buttBuy, true);
                m_ImgCurrency.gameObject.SetActive(false);
                LocUtil.LocalizeAndAssignText(m_TxtCost, I2.Loc.Localize.TermModification.ToUpper, "Data_GSTooltip_headerText_Summoner_UnbuyableKey");
                Debug.Log("Store craft containing item id " + targetItem.ID + " was not found");
            }
        }
    }

    public void ButtonInfo()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
        VillageManager.TryGetMenu<menu_HeroSummoner>().KeyInfoSelected(m_SelectedItem);
    }

    /// <summary>
    /// Hides the summoner menu, opens the shop on the deals category and then switches it to keys
    /// before closing this menu.
    /// </summary>
    public void Button_OpenShop()
    {
        if (VillageManager.TryGetMenu<menu_HeroSummoner>() != null)
        {
            VillageManager.TryGetMenu<menu_HeroSummoner>().gameObject.SetActive(false);
        }
        VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate (menu_Shop menu)
        {
            menu.Setup(menu_Shop.StoreCategory.deals);
            menu.SetMenuState(menu_Shop.StoreCategory.keys);
        });
        CloseMenu();
    }

    public void Button_BuyKey()
    {
        // An unbuyable key shows a tooltip. A buyable key the user cannot afford does nothing.
        if (m_Buyable)
        {
            if (StoreDB.CanAfford(m_CurrentCost))
            {
                Button button = buttBuyKey.GetComponent<Button>();
                // The button stays disabled until the server callback runs, so a second request
                // cannot be sent while one is pending.
                button.interactable = false;
                ServerManager.Instance.SendMSG_villageCraft(m_SelectedItemCraftingID, "Summoner", -10, delegate
                {
                    UpdateQuantity();
                    m_Summoner.KeysUpdated();
                    Button button2 = buttBuyKey.GetComponent<Button>();
                    button2.interactable = true;
                });
            }
        }
        else
        {
            Tooltip.Get().OpenTooltip("HeroSummoner_UnbuyableKey");
        }
    }

    public void Button_BuyMissing()
    {
        VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate (menu_Shop menu)
        {
            menu.Setup(menu_Shop.StoreCategory.deals);
        });
        CloseMenu();
    }

    public void UpdateQuantity()
    {
        // Cost text turns to the out-of-resources color when the cost can no longer be afforded.
        m_TxtCost.color = ((!StoreDB.CanAfford(m_CurrentCost, false)) ? ColorConstants.outOfResources : Color.white);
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
        // The subscription is paired with the removal in OnDisable, so only an enabled menu reacts
        // to currency changes.
        CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
        base.OnDisable();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true);
        }
    }
}
