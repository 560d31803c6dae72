/*
 * Runs the village shop screen. Setup plays the open sound, stores the tutorial flag, builds the
 * chosen category through SetMenuState and fills the three daily hero deal slots. SetMenuState
 * either fills the scrolling list with one row per store item of a category, or for deals passes
 * the packs that have a front image to the pack scroller. Row clicks go through BuyItem to the
 * confirm popup or pack preview, which calls back into BuyItemConfirmed; that hands the purchase
 * to ShopPurchaseManager with the success, failure and completion callbacks below.
 * waitingForServerResponse blocks new buys while a request is pending, and
 * dailyHeroAnimMenuLockTime, counted down in Update, blocks tab switches and buys during the hero
 * deal animation.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using ECGIAP;
using UnityEngine.Purchasing;

public class menu_Shop : GameMenu, IGameMenu
{
	[SerializeField]
	private Text txtHeroRestTime;
	[SerializeField]
	private ScrollBox purchasesList;
	[SerializeField]
	private GameObject panelDeals;
	[SerializeField]
	private GameObject panelItems;
	[SerializeField]
	private GameObject[] dots;
	[SerializeField]
	private Shop_HeroDealItem[] heroDealItems;
	[SerializeField]
	private menu_ShopBuyConfirm menuConfirmBuy;
	[SerializeField]
	private menu_ShopOOR menuOOR;
	[SerializeField]
	private submenu_ShopPotentialSummons potentialSummonsMenu;
	[SerializeField]
	private menu_ShopBuyConfirmHeroes menuConfrmHeroes;
	[SerializeField]
	private subMenu_ShopPacksScroller menuPackScroller;
	[SerializeField]
	private UnityEngine.UI.Button[] categoryToggles;
	[SerializeField]
	private UnityEngine.UI.Image[] selectionImages;
	public RectTransform flySpriteAnchorCoin;
	public RectTransform flySpriteAnchorCrown;
	public RectTransform flySpriteAnchorStamina;
	/// <summary>
	/// Category last built by SetMenuState. It starts at 0 (none), so the first Setup always
	/// builds, and a repeat request for the same category returns early unless forceRefresh is set.
	/// </summary>
	private int prevSelectedTab;

	private int pickCount;

	/// <summary>
	/// Starts at deals' value (1) and is compared with the clicked tab in ButtonTabClicked to
	/// ignore clicks on the tab already shown.
	/// </summary>
	private int currentTab = 1;

	/// <summary>
	/// Seconds left of the hero deal lock; any value at or below zero means unlocked.
	/// </summary>
	private float dailyHeroAnimMenuLockTime = -1f;

	private StoreCategory m_MenuState = StoreCategory.deals;

	/// <summary>
	/// Tiered IDs already given a row in the current list, cleared on every rebuild.
	/// </summary>
	private List<string> m_Ids = new List<string>();

	/// <summary>
	/// Counted down in Update to drive the "new heroes in" text.
	/// </summary>
	private float heroResetSecondsRemaining;

	private bool waitingForServerResponse;

	private static bool dailyHeroResetAnimPlayed = false;

	public bool tutorialKeyBought = false;
	public bool isTutorial = false;
	private const int tutStoreKeyID = 90205; // the only store item that can be bought during the tutorial

	/// <summary>
	/// The numeric values matter: none=0, deals=1, keys=2, currencies=3, packs=4 are passed
	/// straight to StoreDB.GetStoreItems as tab IDs, and toggle index i stands for category i+1.
	/// </summary>
	public enum StoreCategory
	{
		none,
		deals,
		keys,
		currencies,
		packs
	}

	public menu_ShopBuyConfirm GetConfirmMenu()
	{
		// Returns null while the popup is hidden, so callers can test for a visible confirm popup.
		return menuConfirmBuy.isActiveAndEnabled ? menuConfirmBuy : null;
	}

	public StoreCategory CurrentMenuState
	{
		get { return m_MenuState; }
	}

	public bool IsWaitingForServer
	{
		get { return waitingForServerResponse; }
	}

	void OnEnable()
	{
		if (VillageManager.TryGetMenu<menu_HeroGrid>() != null) {
			VillageManager.TryGetMenu<menu_HeroGrid>().CloseMenu();
		}
	}
	protected override void OnDisable()
	{
		// Pushes the user's current currency through CurrencyManager with the "shopItem" source
		// before the base teardown.
		CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "shopItem");
		base.OnDisable();
	}

	// Close the pack preview right as the "close" animation is starting.
	public override void CloseMenu() {
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_ShopPackPreview);
		base.CloseMenu();
    }

	public void Refresh()
	{
	}


	/// <summary>
	/// forceRefresh rebuilds even when the category is already shown; forceType picks the list's
	/// scroll position.
	/// </summary>
	public void Setup(StoreCategory forceCategory = StoreCategory.deals, bool isTutorial = false, bool forceRefresh = false, LocalUser.UserResoureType forceType = LocalUser.UserResoureType.none)
	{
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_open");
		this.isTutorial = isTutorial;
		SetMenuState(forceCategory, forceRefresh, forceType);
		if (heroDealItems != null)
		{
			SetupHeroDeals();
		}

		if (BlitzHelper.currentUser.dailyShopHero != null)
		{
			// Converts the daily hero reset timestamp into seconds left; Update counts them down
			// each frame.
			heroResetSecondsRemaining = DBTimeHelper.SecondsUntilTimestamp((int)BlitzHelper.currentUser.dailyShopHero.resetTS);
		}
		// Clears the shop-wide "new" alert; the per-category alert is cleared at the end of
		// SetMenuState.
		AlertManager.Get().ClearNotification(AlertManager.Alert.DEFAULT_ASSOCIATED_ID, AlertManager.AlertType.New, AlertManager.AlertCategory.ShopEventItems);
		Singleton<LoadingManager>.Instance.HideSmallLoad();
	}

	public void SetMenuState(StoreCategory storeCat, bool forceRefresh = false, LocalUser.UserResoureType forceType = LocalUser.UserResoureType.none)
	{
		if ((int)storeCat == prevSelectedTab && !forceRefresh)
			return;

		currentTab = (int)storeCat;
		m_MenuState = storeCat;

		panelDeals.SetActive(false);
		panelItems.SetActive(false);

		purchasesList.Clear();
		m_Ids.Clear();

		// Highlights only the toggle whose index+1 equals the category, so toggle 0 is deals, and
		// tags each toggle with that category ID for its notification badge.
		for (int i = 0; i < categoryToggles.Length; i++) {
			if ((int)storeCat == i + 1) {
				selectionImages[i].gameObject.SetActive(true);
            } else {
				selectionImages[i].gameObject.SetActive(false);
            }
			NotificationHandler.SetAssociatedID(categoryToggles[i].gameObject, AlertManager.AlertCategory.ShopEventItems, i + 1);

        }

		if (storeCat != StoreCategory.deals)
		{
			panelItems.SetActive(true);
			string prefab = "UI/listItems/listItem_Shop";
			if (storeCat == StoreCategory.packs)
			{
				prefab = "UI/listItems/listItem_ShopPack";
			}
			List<GSStoreItems> items = StoreDB.GetStoreItems((int)storeCat);
			items = items.OrderBy(va => va.order).ToList();
			if (items != null)
			{
				foreach (GSStoreItems item in items)
				{
					// An IAP row needs both an Android IAP entry and store product metadata,
					// because the confirm popup reads the localized price from that metadata; rows
					// missing either are skipped with a warning.
					if (item.IAPID > 0)
					{
						// if item is an IAP, but is not in android db, or does not have store metadata then skip it.
						if (StoreDB.GetAndroidIAP(item.IAPID) == null)
						{
							Debug.LogWarning("store item SKIPPING(no storeDB entry):: " + item.name + " iapID: " + item.IAPID);
							continue;
						}

						ProductMetadata productMetadata = FindObjectOfType<IAPPurchaser>().GetProductMetadata(StoreDB.GetAndroidIAP(item.IAPID).productID);
						if (productMetadata == null)
						{
 
							Debug.LogWarning("store item SKIPPING(no metadata):: " + item.name + " iapID: " + item.IAPID);
							continue;
						}
					} 

					// Only the first item in sort order of each tiered group gets a row: if items
					// A and B both return tier "T1", A is shown and B skipped. Untiered items
					// return an empty ID, skip this check and are always added.
					string tieredID = GSTieredGachaItems.IsTiered(item.ID);
					if (string.IsNullOrEmpty(tieredID) == false)
					{
						if (m_Ids.Contains(tieredID) == true)
						{
							continue;
						}
					}

					GameObject pfb = Resources.Load(prefab) as GameObject;
					GameObject clone = Instantiate<GameObject>(pfb);
					clone.name = Core.Str.Build(pfb.name, " ", item.name);
					RectTransform itemRect = clone.GetComponent<RectTransform>();
					m_Ids.Add(tieredID);
					// The last argument locks the row during the tutorial unless it is the
					// tutorial key; clicks come back through BuyItem(listItem_Shop).
					itemRect.GetComponent<listItem_Shop>().Setup(item, false, new listItem_Shop.itemSelected(BuyItem),
						((item.ID != tutStoreKeyID) && isTutorial));

					purchasesList.AddItem(itemRect);
				}
			}
		}
		else if (storeCat == StoreCategory.deals)
		{
			panelDeals.SetActive(true);
			List<GSStoreItems> packs = StoreDB.GetStoreItems((int)StoreCategory.packs);
			GSStoreItems[] temp = new GSStoreItems[3];
			List<string> packNames = new List<string>();

			List<string> packNamesEmpty = new List<string>();
			// packNames keeps every pack name for logging before filtering; packs without a
			// frontImage are removed, and i-- makes the element that shifted into slot i get
			// checked too.
			for (int i = 0; i < packs.Count; i++)
			{
				packNames.Add(packs[i].name);
				if (string.IsNullOrEmpty(packs[i].frontImage))
				{
					packs.RemoveAt(i);
					i--;
				}
			}

			// Capped at three: with 5 usable packs pickCount is 3, with 2 it is 2.
			pickCount = packs.Count >= 3 ? 3 : packs.Count;

			for (int i = 0; i < packs.Count; i++)
			{
				packNamesEmpty.Add(packs[i].name);
			}

			// The scroller is only set up when at least one pack with a front image remains.
			if (packs.Count > 0)
			{
				string joined = string.Join(",", packNames.ToArray());
				Debug.Log("Raw StoreDB.GetStoreItems((int)StoreCategory.packs) " + joined);
				joined = string.Join(",", packNamesEmpty.ToArray());
				Debug.Log("Store packs after removal of no frontImage" + joined);
				menuPackScroller.Setup(packs.ToArray());
			}
		}

		// scroll to the end so they see the currency that we want to show them
		if (forceType == LocalUser.UserResoureType.coins)
		{
			// Coins scroll to 0.8, gold to 0.2, kitsune to the far end (1), and any other type
			// resets to the start.
			purchasesList.ScrollToNormalized(new Vector2(0.8f, 0f));
		}
		else if (forceType == LocalUser.UserResoureType.gold)
		{
			purchasesList.ScrollToNormalized(new Vector2(0.2f, 0f));
		}
		else if (forceType == LocalUser.UserResoureType.kitsune)
		{
			purchasesList.ScrollToNormalized(new Vector2(1f, 0f));
		}
		else
		{
			purchasesList.ScrollToNormalized(new Vector2(0f, 0));
		}

		// Recorded last so an early return leaves the previous tab as the current one.
		prevSelectedTab = (int)storeCat;
		AlertManager.Get().ClearNotification((int)storeCat, AlertManager.AlertType.New, AlertManager.AlertCategory.ShopEventItems);
	}

	/// <summary>
	/// Opens the confirm popup straight away for soft-currency items; IAP items and, in the
	/// tutorial, anything but the tutorial key are ignored.
	/// </summary>
	public void BuyItem(GSStoreItems storeObj)
	{
		if (isTutorial && storeObj.ID != tutStoreKeyID)
			return;
		if (storeObj.IAPID > 0)
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		menuConfirmBuy.Setup(storeObj, this);
	}

	/// <summary>
	/// Row click handler. Items whose crafting table flattens to more than one possible outcome
	/// open the pack preview instead, unless they use a text description popup; this path is not
	/// blocked by the hero animation lock.
	/// </summary>
	public void BuyItem(listItem_Shop selectedItem)
	{
		if((isTutorial && selectedItem.m_StoreObj.ID != tutStoreKeyID) || waitingForServerResponse)	
			return;
		List<CraftingDB.QuantityChanceItem> id2 = CraftingDB.FlattenCraftQC(selectedItem.m_StoreObj.craftingID);
		if (id2 != null && id2.Count > 1 && !selectedItem.m_StoreObj.useTextDescriptionPopup)
		{
			VillageManager.Instance.OpenMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, delegate (menu_ShopPackPreview preview)
			{
				preview.Setup(selectedItem.m_StoreObj);
			});
			return;
		}
	
		if (dailyHeroAnimMenuLockTime > 0)
			return;

		menuConfirmBuy.Setup(selectedItem.m_StoreObj, this);
	}

	public void HeroDealItemSelected(Shop_HeroDealItem selectedItem)
	{
		if (dailyHeroAnimMenuLockTime > 0)
			return;

		menuConfrmHeroes.Setup(selectedItem, this);
	}

	/// <summary>
	/// Sends the hero's classID and holds waitingForServerResponse until the reply arrives, then
	/// rebuilds the deals if items were added, stores the new daily hero state, refreshes the
	/// bought slot's price and updates the hero confirm popup if it still shows the same class.
	/// </summary>
	public void BuyDailyHeroConfirmed(Shop_HeroDealItem item)
	{
		waitingForServerResponse = true;
		int id = item.GetCharacter().classID;
		ServerManager.Instance.SendMSG_storeBuyDailyHero(id, 1, delegate (ServerObjects.ServerObj_Response resp)
		{
			if (resp.itemsAdded != null)
			{
				SetupHeroDeals();
			}

			if (resp.dailyShopHero != null)
			{
				BlitzHelper.currentUser.dailyShopHero = resp.dailyShopHero;		// update the dailyHero object...
			}

			item.RefreshCost(true);  // refresh the price of the hero just bought.

			if (menuConfrmHeroes.GetSelectedClassID() == id) {
				menuConfrmHeroes.UpdateValues(true);
			}

			waitingForServerResponse = false;
		});
	}

	/// <summary>
	/// When the response added currency, every row re-evaluates through CurrencyUpdated, for
	/// example greying out keys the player can no longer afford.
	/// </summary>
	private void PurchaseCompleted(GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
	{
		//Currency changed....update key availability.......
		if (respObj != null && respObj.curAdded != null)
		{
			for (int i = 0; i < purchasesList.GetCount(); i++)
			{
				listItem_Shop obj = purchasesList.GetItem(i).GetComponent<listItem_Shop>();
				obj.CurrencyUpdated();
			}
		}

	}

	/// <summary>
	/// Sets tutorialKeyBought on any success, rebuilds the current category, then passes the result
	/// to whichever buy UI is open: the confirm popup first, otherwise the pack preview. Store
	/// activity is reported only outside the intro tutorial.
	/// </summary>
	private void PurchaseSucceeded(GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
	{
		waitingForServerResponse = false;
		tutorialKeyBought = true;
		SetMenuState(CurrentMenuState, true);		// force a refresh to some keys become not affordable

		// Invoke this off the previously opened BuyConfirm popup...
		if (menuConfirmBuy.gameObject.activeSelf) {
			menuConfirmBuy.ItemBought(selectedItem, respObj, this);
		}
		else if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_ShopPackPreview)) {
			menu_ShopPackPreview buyConf = VillageManager.TryGetMenu<menu_ShopPackPreview>();
			if (buyConf) {
				buyConf.ItemBought(selectedItem, respObj, this);
			}
		}

		if (!IntroTutorialManager.isTutorial) {
			AppsFlyerManager.CheckForStoreActivityOnDay(0, selectedItem, respObj);
		}
	}

	private void PurchaseFailed(GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
	{
		// The wait flag is cleared only inside the open callback, so purchases stay blocked until
		// the failure menu has opened.
		VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, delegate (menu_ShopBuyFailed menu)
		{
			waitingForServerResponse = false;
			menu.Setup();
		});
	}

	public void BuyItemConfirmed(GSStoreItems selectedItem)
	{
		// During the intro tutorial only one purchase goes through; later confirms are ignored
		// once a buy has succeeded.
		if (IntroTutorialManager.isTutorial && tutorialKeyBought == true)
			return;

		waitingForServerResponse = true;
		Singleton<ShopPurchaseManager>.Instance.BuyItem(selectedItem, CurrentMenuState, PurchaseSucceeded,
				PurchaseFailed, PurchaseCompleted);
	}


	/// <summary>
	/// Builds a key from the three daily class IDs with no separator (12, 7 and 30 give "12730").
	/// When it differs from the stored key, the played flag is reset so the reveal sound and
	/// animation run once per new line-up, after which the flag is saved as played for this and
	/// later sessions.
	/// </summary>
	private void SetupHeroDeals()
    {
		if (BlitzHelper.currentUser.dailyShopHero != null) { 
			string curCombined = BlitzHelper.currentUser.dailyShopHero.classID1 + "" + BlitzHelper.currentUser.dailyShopHero.classID2 + "" + BlitzHelper.currentUser.dailyShopHero.classID3;
			string prevCombined = PlayerPrefs.GetString("dailyHeroCombinedIDs", "");

			if (curCombined != prevCombined) {
				PlayerPrefs.SetInt("dailyHeroResetAnimPlayed", 0);
				PlayerPrefs.SetString("dailyHeroCombinedIDs", curCombined);
			}
		}

		dailyHeroResetAnimPlayed = PlayerPrefs.GetInt("dailyHeroResetAnimPlayed", 0) == 1 ? true : false;

		if (BlitzHelper.currentUser.dailyShopHero != null) { 
			if (!dailyHeroResetAnimPlayed) {
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_area_unlock");
			}
			// The 1.3 s lock and disabled toggles apply whenever a daily hero exists, even when
			// the reveal has already played; Update lifts them.
			dailyHeroAnimMenuLockTime = 1.3f;
			for (int i = 0; i < categoryToggles.Length; i++) {
				categoryToggles[i].interactable = false;
            }
			heroDealItems[0].Setup(BlitzHelper.currentUser.GetUnitByClassID(BlitzHelper.currentUser.dailyShopHero.classID1), 0,new Shop_HeroDealItem.itemSelected(HeroDealItemSelected), !dailyHeroResetAnimPlayed, 0.2f);
			heroDealItems[1].Setup(BlitzHelper.currentUser.GetUnitByClassID(BlitzHelper.currentUser.dailyShopHero.classID2), 5, new Shop_HeroDealItem.itemSelected(HeroDealItemSelected), !dailyHeroResetAnimPlayed, 0.4f);
			heroDealItems[2].Setup(BlitzHelper.currentUser.GetUnitByClassID(BlitzHelper.currentUser.dailyShopHero.classID3), 8, new Shop_HeroDealItem.itemSelected(HeroDealItemSelected), !dailyHeroResetAnimPlayed, 0.6f);
		}
		PlayerPrefs.SetInt("dailyHeroResetAnimPlayed", 1);
		dailyHeroResetAnimPlayed = true;
	}

	private void Update()
	{
		if (dailyHeroAnimMenuLockTime > 0) {
			dailyHeroAnimMenuLockTime -= Time.deltaTime;
			// Toggles are not re-enabled in the tutorial, so they stay disabled there once the
			// lock runs out.
			if (dailyHeroAnimMenuLockTime <= 0 && isTutorial == false) {
				for (int i = 0; i < categoryToggles.Length; i++) {
					categoryToggles[i].interactable = true;
				}
            }
		}
		// Once the countdown reaches zero the text stops updating and keeps its last value.
		if (heroResetSecondsRemaining > 0f)
		{
			heroResetSecondsRemaining -= Time.deltaTime;
			LocUtil.LocalizeAndAssignText(txtHeroRestTime, "TXT_SCRIPTS_Shop_NewHeroesIn", new object[]{TimeStringConverter.SecToString((int)heroResetSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters)});
		}

	}



	/// <summary>
	/// Hides every popup the shop can have open so the summons view opens alone.
	/// </summary>
	private void CloseSubmenus()
	{
		menuConfirmBuy.gameObject.SetActive(false);
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_ShopBuyFailed);
		VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_ShopPackPreview);
		potentialSummonsMenu.gameObject.SetActive(false);
		menuConfrmHeroes.CloseMenu();
	}

	#region Button Callbacks
	public void ButtonTabClicked(int category)
	{
		// The button's int is cast straight to StoreCategory, so tab buttons must pass 1 to 4.
		if (dailyHeroAnimMenuLockTime > 0f || currentTab == category)
			return;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
		SetMenuState((StoreCategory)category);

	}

	public void ButtonKeyInfo()
	{
		if (isTutorial)
			return;
		if (dailyHeroAnimMenuLockTime > 0)
			return;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		CloseSubmenus();
		// Shows the possible summons for the store object last set in the confirm popup.
		potentialSummonsMenu.Setup(menuConfirmBuy.selectedStoreObj);
	}

	#endregion

	public void ChangeTopConfig() {
		if (VillageManager.Instance != null) {
			// Lets the readout override add its extra element to the top bar while in the store.
			bool readOverrideShowMenu = VillageManager.Instance.ReadoutOverride != null && VillageManager.Instance.ReadoutOverride.appear_in_store;
			VillageManager.Instance.SetTopVisible(true, showUsername: false, showCurrency: true, showOptions: false, showQuestButton: false, showPVEStam: true, showChat: false, showQuickLoot: true, false, readOverrideShowMenu);
			VillageManager.Instance.SetBottomVisible(false);
		}
	}
}
