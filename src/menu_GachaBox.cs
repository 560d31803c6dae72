/*
 * Shows one gacha box from the store: Setup finds the gacha box for a store item and asks the
 * server for the user's pulls, and the reply goes to Initialize, which fills the art, texts, cost,
 * tabs and reward rows before the menu really opens. OpenMenu only raises the input blocker, and
 * Initialize releases it after base.OpenMenu, so the screen becomes usable only once server data
 * is shown. ButtonPurchase either routes a player who cannot afford the cost to a resupply menu or
 * starts an IAP or item purchase. A successful item purchase plays a reward sequence, then marks
 * the pulled row and refreshes the remaining count. m_SettingUp and m_WaitingOnPurchase guard
 * against a second setup or purchase while one is pending.
 */
using DB;
using static DB.CraftingDB;
using ServerObjects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_GachaBox : GameMenu, IGameMenu {

    [SerializeField] private Image m_HeaderBanner;
    [SerializeField] private Image m_InsetBackground;
    [SerializeField] private SpriteSwapper m_Backsplash;
    [SerializeField] private SpriteSwapper m_ChestImage;

    [SerializeField] private Text m_HeaderText;
    [SerializeField] private Text m_InfoText;
    [SerializeField] private Text m_PurchaseText;
    [SerializeField] private Text m_PullsRemainingText;
    [SerializeField] private Text m_TimerText;
    [SerializeField] private GameObject m_TimerPanel;

    [SerializeField] private Text m_CostText;
    [SerializeField] private SpriteSwapper m_CostIcon;
    [SerializeField] private Button m_PurchaseButton;

    [SerializeField] private ScrollRect m_RewardsScrollRect;
    [SerializeField] private listItem_GachaBoxReward m_GachaRewardSample;

    [SerializeField] private GameObject m_MainPanel;
    [SerializeField] private GameObject m_ExpendedTooltip;
    [SerializeField] private listItem_GachaTab m_SampleTab;

    /// <summary>
    /// Pool of tabs cloned from m_SampleTab; it only grows, and surplus tabs are hidden rather than
    /// destroyed.
    /// </summary>
    private List<listItem_GachaTab> m_Tabs = new List<listItem_GachaTab>(5);

    private StoreEvent m_StoreEvent = null;
    private GSStoreItems m_StoreObject = null;
    private GSGachaBox m_GachaBox = null;
    /// <summary>
    /// Pool of reward rows cloned from m_GachaRewardSample, grown to the longest gacha list seen;
    /// rows beyond the current list are cleared and hidden.
    /// </summary>
    private List<listItem_GachaBoxReward> m_GachaBoxRewards = new List<listItem_GachaBoxReward>(100);
    /// <summary>
    /// Set in Initialize from the store object's crafting ID and read by ButtonPurchase and
    /// OnCurrencyUpdated.
    /// </summary>
    private CraftCosts m_Cost;
    private int m_PullsRemaining = 0;

    /// <summary>
    /// Set when a purchase starts and cleared by the completion paths; while set, CloseMenu does
    /// nothing and further purchase taps are ignored.
    /// </summary>
    private bool m_WaitingOnPurchase = false;
    /// <summary>
    /// Set between the server request in Setup and the end of Initialize, so a second Setup during
    /// that window is dropped.
    /// </summary>
    private bool m_SettingUp = false;

    public override void CloseMenu()
    {
        // The purchase callbacks log m_StoreObject and m_GachaBox, so these are only cleared when
        // no purchase is pending.
        if (!m_WaitingOnPurchase)
        {
            // Clearing m_StoreObject also lets a later Setup with the same store ID pass the early
            // return.
            m_StoreObject = null;
            m_GachaBox = null;
            m_StoreEvent = null;

            base.CloseMenu();
        }
    }

    public override void OpenMenu()
    {
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
    }

    public void Setup(GSStoreItems storeObject)
    {
        // A repeat Setup for the store item already shown returns here without contacting the
        // server.
        if (m_SettingUp || (m_StoreObject != null && storeObject.ID == m_StoreObject.ID))
        {
            return;
        }

        m_StoreObject = storeObject;
        m_GachaBox = GSGachaBox.ByStoreItemID(m_StoreObject.ID);
        // Reset so Initialize picks the event afresh from the current schedule.
        m_StoreEvent = null;

        if (m_GachaBox == null)
        {
            Debug.LogError("menu_GachaBox.Setup: Store object \"" + m_StoreObject.name + "\" with id \"" + m_StoreObject.ID + "\" is not a gacha box.");
            // Returns before m_SettingUp is set, so a non-gacha item never leaves the setup flag
            // raised.
            return;
        }

        m_SettingUp = true;
        // The response passed to Initialize carries the user's per-entry pull quantities in
        // gachaItems.
        ServerManager.Instance.SendMSG_getUserGachaItems(m_GachaBox.id, Initialize);
    }

    public void ButtonPurchase()
    {
        // Affordability is checked only for non-IAP items; IAP items always go straight to the
        // purchase.
        if (m_StoreObject.IAPID <= 0 && !StoreDB.CanAfford(m_Cost))
        {
            if (m_Cost.m_ItemCosts != null && m_Cost.m_ItemCosts.Count > 0)
            {
                // Only the first item cost is used to choose what to resupply.
                GSItem resupplyOrder = ItemDB.GetItem(m_Cost.m_ItemCosts[0].type);

                // Shortfall to buy: with a cost of 50 and 30 owned, dif is 20; if the user owns
                // none of that item it stays 50.
                int dif = m_Cost.m_ItemCosts[0].amount;
                if (BlitzHelper.currentUser.items.ContainsKey(m_Cost.m_ItemCosts[0].type))
                {
                    dif -= BlitzHelper.currentUser.items[m_Cost.m_ItemCosts[0].type];
                }

                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) =>
                {
                    menu.Setup(resupplyOrder , menu_Shop.StoreCategory.currencies, dif, true, this);
                });
            }

            // Returns whether or not a resupply menu opened, so no purchase starts while
            // unaffordable.
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // A tap during a pending purchase still plays the sound but starts nothing.
        if (!m_WaitingOnPurchase)
        {
            m_PurchaseButton.interactable = false;
            m_WaitingOnPurchase = true;
            Singleton<LoadingManager>.Instance.EnableInputBlocker();

            if (m_StoreObject.IAPID > 0)
            {
                Singleton<ShopPurchaseManager>.Instance.BuyIAP(m_StoreObject, PurchaseCompleted);
            }
            else
            {
                // PurchaseSucceeded and PurchaseFailed each clear m_WaitingOnPurchase and the
                // input blocker themselves once their follow-up menu has run its callback.
                Singleton<ShopPurchaseManager>.Instance.BuyItem(m_StoreObject, menu_Shop.StoreCategory.packs, PurchaseSucceeded, PurchaseFailed, PurchaseCompleted);
            }
        }
    }

    private void SetPullsRemaining(int pullsRemaining)
    {
        // When the box is empty and resettable, every row is reset and the new total is the sum of
        // each row's GetPullsRemaining after its Reset.
        if (pullsRemaining == 0 && m_GachaBox.Resettable > 0)
        {
            for (int rewardCounter = 0; rewardCounter < m_GachaBoxRewards.Count; ++rewardCounter)
            {
                m_GachaBoxRewards[rewardCounter].Reset();
                pullsRemaining += m_GachaBoxRewards[rewardCounter].GetPullsRemaining();
            }
        }

        m_PullsRemaining = pullsRemaining;
        LocUtil.AssignText(m_PullsRemainingText, GameUtil.FormatNumber(pullsRemaining));

        // Zero or fewer pulls greys the button and shows the expended tooltip; interactable is not
        // changed here.
        UIDesaturater.SetDesaturated(m_PurchaseButton.gameObject, pullsRemaining <= 0);
        m_ExpendedTooltip.SetActive(pullsRemaining <= 0);
    }

    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        // The change amounts and source are ignored; the stored cost is simply redisplayed.
        StoreDB.DisplayCost(m_Cost, m_CostIcon, m_CostText);
    }

    private void Initialize(ServerObj_Response response)
    {
        List<GSGachaBox> currentGachaBoxes = null;

        {
            // Scans today's store events both for this box's own event and for every tab-visible
            // gacha box to show as a tab.
            List<StoreEvent> storeEvents = GSStoreEvent.GetSchedulablesForCurrentDate();
            currentGachaBoxes = new List<GSGachaBox>(storeEvents.Count);

            for (int eventCounter = 0; eventCounter < storeEvents.Count; ++eventCounter)
            {
                // The first event for this store item becomes m_StoreEvent, and Update is called
                // at once so the timer is filled before the next frame.
                if (m_StoreEvent == null && storeEvents[eventCounter].storeItemID == m_StoreObject.ID)
                {
                    m_StoreEvent = storeEvents[eventCounter];
                    Update();
                }

                for (int itemCounter = 0; itemCounter < storeEvents[eventCounter].items.Count; ++itemCounter)
                {
                    if (GSGachaBox.IsGachaBox(storeEvents[eventCounter].items[itemCounter].storeItemID))
                    {
                        GSGachaBox gachaBox = GSGachaBox.ByStoreItemID(storeEvents[eventCounter].items[itemCounter].storeItemID);
                        if (gachaBox.tabVisible)
                        {
                            // m_StoreEvent is reassigned here too, so after the loop it holds the
                            // last event containing a tab-visible gacha box, if any.
                            m_StoreEvent = storeEvents[eventCounter];

                            // Insert in the correct position in the list so the tabs line up correctly.
                            int insertCounter = 0;
                            // Inserts before the first box with a larger sort order, so equal
                            // orders keep event order: existing [1,3] plus 2 gives [1,2,3], and a
                            // new 3 goes after the existing 3.
                            for (; insertCounter < currentGachaBoxes.Count; ++insertCounter)
                            {
                                if (gachaBox.tabSortOrder < currentGachaBoxes[insertCounter].tabSortOrder)
                                {
                                    break;
                                }
                            }
                            currentGachaBoxes.Insert(insertCounter, gachaBox);
                        }
                    }
                }
            }
        }

        m_Cost = StoreDB.CalculateCraftCosts(m_StoreObject.craftingID);
        StoreDB.DisplayCost(m_Cost, m_CostIcon, m_CostText);

        // The image objects are hidden when no sprite name is set, but SetSprite is still called.
        m_Backsplash.gameObject.SetActive(!Core.Str.IsEmpty(m_GachaBox.backgroundImage));
        m_Backsplash.SetSprite(m_GachaBox.backgroundImage, loadFromSpriteManager: false);

        m_ChestImage.gameObject.SetActive(!Core.Str.IsEmpty(m_GachaBox.Chest));
        m_ChestImage.SetSprite(m_GachaBox.Chest, loadFromSpriteManager: false);

        LocUtil.LocalizeAndAssignText(m_HeaderText, m_GachaBox.GachaHeaderText);
        LocUtil.LocalizeAndAssignText(m_InfoText, m_GachaBox.BelowChestText);
        LocUtil.LocalizeAndAssignText(m_PurchaseText, m_GachaBox.AboveButtonText);

        // Empty hex strings fall back to the fixed teal banner and light blue inset colors.
        UITintable.SetBaseColor(m_HeaderBanner, Core.Str.IsEmpty(m_GachaBox.bannerColorHex) ? ColorConstants.rankTeal : ColorConstants.FromHex(m_GachaBox.bannerColorHex));
        UITintable.SetBaseColor(m_InsetBackground, Core.Str.IsEmpty(m_GachaBox.backgroundColorHex) ? ColorConstants.storeLightBlue : ColorConstants.FromHex(m_GachaBox.backgroundColorHex));

        InitializeTabs(currentGachaBoxes);
        // Runs after the cost and texts are set; it computes the pull count and may reset an empty
        // resettable box.
        InitializeGachaRewards(response);

        // The real open happens only here, after all content is filled; then the setup flag and
        // the input blocker are released.
        base.OpenMenu();
        m_SettingUp = false;
        Singleton<LoadingManager>.Instance.DisableInputBlocker();
    }

    private void InitializeTabs(List<GSGachaBox> currentGachaBoxes)
    {
        // Without a sample tab no tabs are shown or built.
        if (m_SampleTab == null)
        {
            return;
        }

        m_SampleTab.gameObject.SetActive(false);

        // The pool grows only when there are at least two boxes; with exactly one or none, every
        // existing tab is hidden below.
        if (currentGachaBoxes.Count > 1)
        {
            for (int i = m_Tabs.Count; i < currentGachaBoxes.Count; ++i)
            {
                listItem_GachaTab newTab = Object.Instantiate(m_SampleTab);
                newTab.transform.SetParent(m_SampleTab.transform.parent, false);
                m_Tabs.Add(newTab);
            }
        }

        for (int i = 0; i < m_Tabs.Count; ++i)
        {
            if (currentGachaBoxes.Count == 1 || i >= currentGachaBoxes.Count)
            {
                m_Tabs[i].gameObject.SetActive(false);
            }
            else
            {
                // The second argument is true only for the tab of the box currently shown.
                m_Tabs[i].Initialize(currentGachaBoxes[i], Core.Str.Equals(currentGachaBoxes[i].id, m_GachaBox.id));
            }
        }
    }

    private void InitializeGachaRewards(ServerObj_Response response)
    {
        m_GachaRewardSample.gameObject.SetActive(false);

        List<GSGachaList> gachaList = GSGachaList.ByGachaBoxID(m_GachaBox.id);
        for (int i = m_GachaBoxRewards.Count; i < gachaList.Count; ++i)
        {
            listItem_GachaBoxReward newReward = Object.Instantiate(m_GachaRewardSample);
            newReward.transform.SetParent(m_GachaRewardSample.transform.parent, false);
            m_GachaBoxRewards.Add(newReward);
        }

        m_PullsRemaining = 0;

        for (int i = 0; i < m_GachaBoxRewards.Count; ++i)
        {
            if (i >= gachaList.Count)
            {
                m_GachaBoxRewards[i].Clear();
                m_GachaBoxRewards[i].gameObject.SetActive(false);
                continue;
            }

            // Pulls already made are looked up by gacha list entry ID, defaulting to 0 when the
            // response has no gachaItems or no entry for it.
            int pullsMade = response.gachaItems != null && response.gachaItems.ContainsKey(gachaList[i].id) ? response.gachaItems[gachaList[i].id].quantity : 0;
            m_GachaBoxRewards[i].Initialize(gachaList[i], pullsMade, gachaList[i].Quantity);
            m_PullsRemaining += m_GachaBoxRewards[i].GetPullsRemaining();
        }

        // Passing the summed total lets SetPullsRemaining reset a resettable box that has just
        // been emptied.
        SetPullsRemaining(m_PullsRemaining);

        // In a Unity ScrollRect, a normalized vertical position of 1 is the top; StopMovement also
        // cancels leftover scroll inertia.
        m_RewardsScrollRect.verticalNormalizedPosition = 1.0f;
        m_RewardsScrollRect.StopMovement();
    }

    private void UpdateGachaRewardBox(ServerObj_Response respObj)
    {
        for (int i = 0; i < m_GachaBoxRewards.Count; i++)
        {
            // Hidden rows belong to no current list entry and are skipped.
            if(!m_GachaBoxRewards[i].gameObject.activeSelf) { continue; }

            if (m_GachaBoxRewards[i].GetGachaListItem().id == respObj.gacha.gachaItemListID)
            {
                m_GachaBoxRewards[i].Pulled();
            }
        }
        // The server's gachaItemsLeft replaces the locally decremented count.
        SetPullsRemaining(respObj.gacha.gachaItemsLeft);
    }

    private void PurchaseCompleted(bool success)
    {
        // Completion callback taking only a success flag; it always unlocks purchasing and input,
        // whatever the result.
        m_WaitingOnPurchase = false;
        Singleton<LoadingManager>.Instance.DisableInputBlocker();
    }

    private void PurchaseCompleted(GSStoreItems selectedItem, ServerObj_Response respObj)
    {
    }

    private void PurchaseSucceeded(GSStoreItems selectedItem, ServerObj_Response respObj)
    {
        // With no response the reward sequence is skipped, but the currency refresh below still
        // runs.
        if (respObj == null)
        {
            Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null server response object for craft with id \"" + m_StoreObject.craftingID + "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
        }
        else
        {
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
            {
                // Unlocking and updating the rows wait until the reward sequence finishes.
                menu.Setup(respObj, RewardSequenceScreen.Skintype.GotachBox, () =>
                {
                    m_WaitingOnPurchase = false;
                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    // Uses the count from before this pull's decrement and server update.
                    m_PurchaseButton.interactable = m_PullsRemaining > 0;

                    if (respObj.gacha == null)
                    {
                        Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null gacha object on server response object for craft with id \"" + m_StoreObject.craftingID + "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
                        return;
                    }

                    --m_PullsRemaining;
                    UpdateGachaRewardBox(respObj);
                });
            });
        }

        // Pushes the user's current currency to listeners, which in turn redisplays the cost
        // through OnCurrencyUpdated.
        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "GachaBox");
    }

    private void PurchaseFailed(GSStoreItems selectedItem, ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, (menu_ShopBuyFailed menu) =>
        {
            // The lock is released only once the failure menu has been set up.
            menu.Setup();
            m_WaitingOnPurchase = false;
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            m_PurchaseButton.interactable = m_PullsRemaining > 0;
        });
    }

    private void OnEnable()
    {
        // Subscribed only while enabled; OnDisable removes the same handler, so currency changes
        // are not handled while hidden.
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }

    private void Update()
    {
        if (m_StoreEvent != null)
        {
            m_TimerPanel.SetActive(true);
            // Runs every frame; the remaining time is truncated to whole seconds before
            // formatting.
            LocUtil.AssignText(m_TimerText, TimeStringConverter.SecToString((int)m_StoreEvent.schedule.timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        }
        else
        {
            m_TimerPanel.SetActive(false);
        }
    }

    public override void UpdateAfterRessuply()
    {
        // Re-runs Setup with the store object currently shown.
        Setup(m_StoreObject);
    }

    public void ChangeTopConfig()
    {
        // Skipped when there is no VillageManager instance.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
}
