/*
 * Shows a preview popup for a single shop pack, and can also queue itself as a popup when the
 * player enters the village. Setup fills in the name, banner, price, timer and background, and
 * lays out the pack's rewards in one or two rows or in a scrolling list. When one of the rewards
 * is a hero, it loads that hero's 3D model into a shared camera, and the window shows the camera's
 * render texture. Buying goes through an in-app purchase or through a craft-cost purchase, and a
 * craft-cost purchase is handled by the open shop menu when there is one, or by the shop purchase
 * manager otherwise. Update runs the offer countdown and shows or hides the loading spinner from
 * m_CurrentLoadKey, which LoadHero and OnHeroInstantiated also use to throw away stale model
 * loads. OnEnterVillage picks the first eligible store item and uses a per-item cooldown kept in
 * PlayerPrefs to limit how often the popup appears.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using I2.Loc;
using DB;
using UI;

/// <summary>
/// DestroyOnClose returns false, so one instance is reused for every preview; Setup clears the
/// previous reward views and sets every display field again for the new item.
/// </summary>
public class menu_ShopPackPreview : GameMenu, IGameMenu
{
	[SerializeField] private Text m_TxtItemName;
	[SerializeField] private Text m_TxtTimeLeft;
	[SerializeField] private GameObject m_BoxTextTimeLeft;
	[SerializeField] private Text m_TxtCost;
	[SerializeField] private Text m_TxtBonusValue;
	[SerializeField] private GameObject m_BonusValueContainer;
	[SerializeField] private Button m_ButtBuy;
	[SerializeField] private HorizontalLayoutGroup layoutGroupTop;
	[SerializeField] private HorizontalLayoutGroup layoutGroupBottom;
	[SerializeField] private SpriteSwapper m_ItemIcon;
	[SerializeField] private SpriteSwapper currencyIcon;

	[SerializeField] private GameObject m_LoadingSpinner;

	[SerializeField] private UI.RotateUnit m_RotateUnit;

	/// <summary>
	/// Seconds left on the offer, counted down in Update only once m_SetupDone is true.
	/// </summary>
	float m_TimeLeft = 0.0f;
	bool m_SetupDone = false;
	GSIAPDataIOS m_IAPObj;
	GSIAPDataAndroid m_IAPAndroid;
	GSStoreItems m_SelectedStoreObj;
	float bAliveCount = 0f;

	public Text m_HeroNameText;
	public Text m_HeroRarityText;
	private GameObject m_HeroObject;
	/// <summary>
	/// Class of the currently loaded hero model, passed to Unload3DModel by LoadHero and OnDisable
	/// before it is replaced; it is 0 before any load.
	/// </summary>
	private int m_ClassID;
	private CraftingDB.CraftCosts m_Cost;

	const string timeLeftColor = "EF6C6CFF";

	public GameObject heroArea;
	public RawImage rawImage;
	public RectTransform rawImageRect;
	public GameObject mainWindow;
	public Image m_ImageInnerWindow;
	public Image m_RaritySprite;
	public List<Sprite> m_SpriteRarities;
	public GameObject m_ScrollingList;
	public ScrollRect m_ScrollingRect;
	public GameObject m_TopGradient;
	public GameObject m_BottomGradient;

	/// <summary>
	/// Class ID of the first hero reward found while spawning list items; 0 means no hero, so Setup
	/// shows the flat item icon instead of the 3D model.
	/// </summary>
	int m_FoundClassId = 0;
	GSCharacter m_DisplayCharacter;
	/// <summary>
	/// Original position of the top row, captured on the first Setup; a zero anchored position is
	/// read as not captured yet.
	/// </summary>
	Vector2 layoutGroupTopStartAnchorPos = Vector2.zero;
	Vector3 layoutGroupTopStartLocalPos = Vector2.zero;
	/// <summary>
	/// m_CurrentLoadKey names the hero load in progress, with -1 meaning none; m_NextLoadKey only
	/// ever increases, so a callback from an older request can't match a newer key.
	/// </summary>
	int m_CurrentLoadKey = -1;
	int m_NextLoadKey = 0;

	public override bool DestroyOnClose()
	{
		return false;
	}

	public void Setup(GSStoreItems storeObj)
	{
		mainWindow.SetActive(true);

		gameObject.SetActive(true);
		// The render texture is sized from rawImageRect, so creating it in WaitAFrame after the
		// end of the frame lets the freshly activated layout settle before its rect is read.
		StartCoroutine(WaitAFrame());

		// Button_Buy and BuyIAP turn the button off, so a new Setup turns it back on.
		m_ButtBuy.interactable = true;

		if ( layoutGroupTopStartAnchorPos == Vector2.zero )
		{
			var rt = layoutGroupTop.GetComponent<RectTransform>();
			layoutGroupTopStartAnchorPos = rt.anchoredPosition;
			layoutGroupTopStartLocalPos = rt.localPosition;
		}

		// Fills both IAP fields; BuyIAP uses whichever one is non-null, and the price lookup below
		// reads the Android product ID.
		storeObj.GetIAPData(out m_IAPObj, out m_IAPAndroid);

		m_TxtItemName.text = storeObj.localizedDisplayName.ToUpper();

		m_SelectedStoreObj = storeObj;

		if (!String.IsNullOrEmpty(storeObj.localizedBannerText))
		{
			m_BonusValueContainer.SetActive(true);
			m_TxtBonusValue.text = storeObj.localizedBannerText;
		}
		else
		{
			m_BonusValueContainer.SetActive(false);
		}

		// Reset before SpawnListItems, which writes the first hero reward's class here.
		m_FoundClassId = 0;

		// Clear current children
		foreach (Transform child in layoutGroupTop.transform)
		{
			// Unity's Destroy removes objects at the end of the frame, not at once.
			Destroy(child.gameObject);
		}
		foreach (Transform child in layoutGroupBottom.transform)
		{
			Destroy(child.gameObject);
		}
		foreach (Transform child in m_ScrollingList.transform)
		{
			Destroy(child.gameObject);
		}

		// FlattenCraftQC gives the pack's reward entries, and the log lists each one by name and
		// ID.
		List<DB.CraftingDB.QuantityChanceItem> rewards = CraftingDB.FlattenCraftQC(storeObj.craftingID);
		if (rewards != null && rewards.Count > 0)
		{
			string rewardString = "menu_ShopPackPreview.Setup: Pack contents:";
			foreach (var qci in rewards)
			{
				rewardString += "\n" + qci.item.name + "(" + qci.item.ID + ")";
			}
			Debug.Log(rewardString);
			// Counted up front so that SetParentForCurrentItem knows the final total while the
			// items are still being placed.
			int itemCount = CountListItems(rewards);

			// Numbering starts at 0, and SpawnListItems increments it before placing each view, so
			// the first view is item 1.
			int initCount = 0;
			// Grouping by item id keeps entries for the same item next to each other, but each
			// entry in a group still gets its own view.
			var groupedRewards = rewards.GroupBy(x => x.item.id);
			SpawnListItems(groupedRewards, initCount, itemCount);
		}

		// A hero reward found while spawning switches the window from the flat icon to the 3D hero
		// view.
		if (m_FoundClassId > 0)
		{
			Debug.Log ("FoundClassID > 0");
			m_ItemIcon.gameObject.SetActive (false);
			LoadHero (GSCharacter.ByClassID (m_FoundClassId));

			heroArea.SetActive (true);
		} 
		else 
		{
			UI.Util.SetShopItemImage (m_ItemIcon, storeObj, false, true);
			m_ItemIcon.gameObject.SetActive (true);

			heroArea.SetActive (false);
		}

		if (m_ImageInnerWindow != null)
		{
			// The background color falls back from previewBGColor to bgColor and then to the
			// default store blue, and an empty string means unset.
			if (storeObj.previewBGColor != Core.Str.EMPTY)
			{
				m_ImageInnerWindow.color = ColorConstants.FromHex(storeObj.previewBGColor);
			}
			else if (storeObj.bgColor != Core.Str.EMPTY)
			{
				m_ImageInnerWindow.color = ColorConstants.FromHex(storeObj.bgColor);
			}
			else
			{
				m_ImageInnerWindow.color = ColorConstants.storeLightBlue;
			}
		}

		// A time left of zero or less hides the timer box; otherwise Update writes the text every
		// frame.
		m_TimeLeft = storeObj.GetTimeLeft();
		if (m_TimeLeft <= 0.0f)
		{
			m_TxtTimeLeft.text = string.Empty;
			m_BoxTextTimeLeft.SetActive( false );
		}
		else
		{
			m_BoxTextTimeLeft.SetActive( true );
		}

		// A positive IAPID marks a real-money item, whose price string comes from the store
		// product metadata, with the currency icon hidden. Any other item has its craft costs
		// computed and kept in m_Cost for the affordability checks.
		if (m_SelectedStoreObj.IAPID > 0)
		{
			UnityEngine.Purchasing.ProductMetadata productMetadataObj = FindObjectOfType<ECGIAP.IAPPurchaser>().GetProductMetadata(m_IAPAndroid.productID);
			if (productMetadataObj != null)
			{
				m_TxtCost.text = productMetadataObj.localizedPriceString;
			}
			else
			{
				m_TxtCost.text = "(MISSING)";
				Debug.LogErrorFormat("Cannot find price for product {0}", m_IAPAndroid.productID);
			}

			currencyIcon.gameObject.SetActive(false);
		}
		else
		{
			m_Cost = StoreDB.CalculateCraftCosts(m_SelectedStoreObj.craftingID);
			StoreDB.DisplayCost(m_Cost, currencyIcon, m_TxtCost);
		}

		CheckAffordableState();

		// A normalized position of 1 is the top of the scroll view, and Scrolled then sets the
		// edge gradients for that position.
		m_ScrollingRect.verticalNormalizedPosition = 1f;
		Scrolled();

		// Only from this point does Update start counting down the timer.
		m_SetupDone = true;
	}

	/// <summary>
	/// Recursive. The itemCount passed in continues the numbering, so multipurpose items added on
	/// the second pass still go into the correct row. totalCount is counted in Setup, which
	/// expands multipurpose items the same way, so rows are sized by all spawned items.
	/// </summary>
	void SpawnListItems(IEnumerable<IGrouping<string, CraftingDB.QuantityChanceItem>> groupedRewards, int itemCount, int totalCount)
	{
		// Multipurpose rewards are collected here and spawned in one more recursive pass after
		// this level, so they are numbered after the direct rewards.
		var multipurposeRewards = new List<DB.CraftingDB.QuantityChanceItem>();
		foreach (var qci in groupedRewards)
		{
			foreach (var qcItem in qci)
			{
				if (qcItem.item.category == (int)ItemCategory.Multipurpose) // split out
				{
					multipurposeRewards.AddRange(CraftingDB.FlattenMultipurposeQC(qcItem.item.name_id));
					continue;
				}
				int qty = (qcItem.item.category == (int)ItemCategory.Currency) ? ItemDB.CurrencyAmount(qcItem.item.ID) : qcItem.maxQuantity;
				if (qty <= 0 || qcItem.item.category == (int)ItemCategory.UltraRare) // Skip quantity. It's a roll for highlight.
				{
					continue;
				}

				// Only the first hero found sets the class; any later heroes still get list views.
				if (m_FoundClassId == 0 && qcItem.item.category == (int)ItemCategory.Hero)
				{
					var itemAttributes = ItemDB.GetItemAttributes(qcItem.item.ID);
					if (itemAttributes != null) { m_FoundClassId = itemAttributes[0].val1; } // Should only be one, just hero
				}
				itemCount++;

				int showGrayCounter = -1;
				if (qcItem.maxQuantity > qcItem.minQuantity) // Quantity is a range: gray out remainder
				{
					// Example: min 1 and max 3 give a gray counter of 3, while a fixed quantity
					// leaves it at -1.
					showGrayCounter = qcItem.maxQuantity;
				}
				// Heroes are shown with a quantity of 0 and not with their max quantity.
				int defaultQuantity = qcItem.item.category == (int)ItemCategory.Hero ? 0 : qty;

				RectTransform itemView = null;
				// Found virtual currency
				if (qcItem.currencyType != LocalUser.CurrencyEnum.none)
				{
					itemView = listItem_SpecialOfferItem.InstantiateAsGeneric(
						ItemDB.CurrencySpritePath(qcItem.currencyType), defaultQuantity, qcItem.item, -1).GetComponent<RectTransform>();
				}
				else
				{
					// Standard item or unique item
					itemView = listItem_SpecialOfferItem.InstantiateAsItem(
						ItemDB.GetItem(qcItem.item.ID), defaultQuantity, showGrayCounter).GetComponent<RectTransform>();
				}

				// The container depends on the running number and the total; after parenting, the
				// transform is reset so the view sits at the layout origin at unit scale.
				SetParentForCurrentItem(ref itemView, itemCount, totalCount);
				itemView.transform.localScale = Vector3.one;
				itemView.transform.localEulerAngles = Vector3.zero;
				itemView.transform.localPosition = Vector3.zero;
			}

			// Runs once per group: with four items or fewer, the top row is moved to y -2;
			// otherwise it goes back to the position captured in Setup.
			var trans = layoutGroupTop.GetComponent<RectTransform>();
			if (totalCount <= 4)
			{
				trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, -2f);
				trans.localPosition = new Vector3(trans.localPosition.x, -2f, trans.localPosition.z);
			}
			else
			{
				trans.anchoredPosition = layoutGroupTopStartAnchorPos;
				trans.localPosition = layoutGroupTopStartLocalPos;
			}
		}

		if ( multipurposeRewards.Count > 0 )
		{
			var groupedMultipurposeRewards = multipurposeRewards.GroupBy(x => x.item.id);
			// itemCount is passed by value, so numbering in the nested pass carries on from this
			// level's last number.
			SpawnListItems(groupedMultipurposeRewards, itemCount, totalCount);
		}
	}

	/// <summary>
	/// Chooses the container from the total: more than 8 items go to the scrolling list, 5 to 8 are
	/// split across two rows, and up to 4 share the top row. Example: a total of 7 gives mid =
	/// ceil(3.5) = 4, so items 1 to 4 go to the top row and 5 to 7 to the bottom. A null view is
	/// ignored.
	/// </summary>
	private void SetParentForCurrentItem(ref RectTransform obj, int currentItemCount, int totalItemCount)
	{
		if (obj != null)
		{
			if (totalItemCount > 8)
			{
				if (m_ScrollingList != null)	{ obj.SetParent(m_ScrollingList.transform); }
			}
			else if (totalItemCount > 4)
			{
				int mid = Mathf.CeilToInt(totalItemCount / 2f);
				if (currentItemCount > mid)	{ obj.SetParent(layoutGroupBottom.transform); }
				else		{ obj.SetParent(layoutGroupTop.transform); }
			}
			else
			{
				obj.SetParent(layoutGroupTop.transform);
			}
		}
	}

	/// <summary>
	/// Counts the views SpawnListItems makes, multipurpose items by their expanded contents.
	/// Currency rewards (category 10) count the currency amount and not maxQuantity. This count
	/// must match the filter in SpawnListItems, or the row split will not line up.
	/// </summary>
	private int CountListItems(IEnumerable<CraftingDB.QuantityChanceItem> rewards)
	{
		int count = 0;
		foreach (var qci in rewards)
		{
			if (qci.item.category == (int)ItemCategory.Multipurpose)
			{
				// This recursion matches the second pass in SpawnListItems, so the contents of
				// nested multipurpose items are counted as well.
				count += CountListItems(CraftingDB.FlattenMultipurposeQC(qci.item.name_id));
				continue;
			}
			int qty = (qci.item.category == (int)ItemCategory.Currency) ? ItemDB.CurrencyAmount(qci.item.ID) : qci.maxQuantity;
			if (qty <= 0 || qci.item.category == (int)ItemCategory.UltraRare)
			{
				continue;
			}
			count++;
		}
		return count;
	}

	/// <summary>
	/// Real-money items go to BuyIAP. Craft-cost items must pass StoreDB.CanAfford and are then
	/// bought through the open shop menu when there is one, or else through ShopPurchaseManager
	/// with this preview's failure and completion handlers. Nothing happens when the cost can't be
	/// afforded.
	/// </summary>
	public void Button_Buy()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_SelectedStoreObj.IAPID > 0)
		{
			BuyIAP();
		}
		else if (StoreDB.CanAfford(m_Cost, true))
		{
			if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Shop))
			{
				// The button stays off until IAPCompleteLocal reports a failure or the reward
				// sequence opened by ItemBought finishes.
				m_ButtBuy.interactable = false;
				VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop).BuyItemConfirmed(m_SelectedStoreObj);
			}
			else
			{
				m_ButtBuy.interactable = false;
				bAliveCount = 0.8f;

				Singleton<ShopPurchaseManager>.Instance.BuyItem(m_SelectedStoreObj, menu_Shop.StoreCategory.packs, null,
					(store, resp) => PurchaseFailed(store, resp),
					(store, resp) => PurchaseCompleted(store, resp));
			}
		}
	}

	/// <summary>
	/// iOS data wins when both are present; IAPCompleteLocal turns the button back on only on
	/// failure.
	/// </summary>
	private void BuyIAP()
	{
		Debug.Log ("BUYIAP()");
		m_ButtBuy.interactable = false;
		bAliveCount = 0.8f;

		// Android's productID and IOS's productID are separated
		if (m_IAPObj != null) // iOS
		{
			Singleton<ShopPurchaseManager>.Instance.BuyGSIAPDataIOS(m_IAPObj.productID, m_SelectedStoreObj, IAPCompleteLocal);
		}
		else if (m_IAPAndroid != null) // Android
		{
			Singleton<ShopPurchaseManager>.Instance.BuyIAPAndroid(m_IAPAndroid.productID, m_SelectedStoreObj, IAPCompleteLocal);
		}
	}

	/// <summary>
	/// Opens the failure menu and, in its setup callback, takes the same failure path as an IAP,
	/// which turns the button back on and refreshes the currency display.
	/// </summary>
	private void PurchaseFailed(GSStoreItems storeObj, ServerObjects.ServerObj_Response resp)
	{
		VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, delegate (menu_ShopBuyFailed menu) {
			IAPCompleteLocal(false);
			menu.Setup();
		});
	}

	private void PurchaseCompleted(GSStoreItems storeObj, ServerObjects.ServerObj_Response resp)
	{
		// A direct purchase through the purchase manager closes the preview outright.
		CloseMenu();
	}

	void CheckAffordableState()
	{
		Color priceColor = ColorConstants.outOfResources;
		// && binds tighter than ||, so the price is white for any real-money item or whenever
		// m_Cost is affordable, and it gets the out-of-resources color otherwise.
		if (m_SelectedStoreObj != null && m_SelectedStoreObj.IAPID > 0 || StoreDB.CanAfford(this.m_Cost, false))
		{
			priceColor = Color.white;
		}
		m_TxtCost.color = priceColor;
	}

	void IAPCompleteLocal(bool success)
	{
		if (!success)
		{
			m_ButtBuy.interactable = true;
		}

		// The currency display is refreshed from the current user whether or not the purchase
		// succeeded.
		CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "BuyItem");
	}

	public void ItemBought(GSStoreItems boughtItem, ServerObjects.ServerObj_Response servResponse, menu_Shop myParent)
	{
		// Later checks override earlier ones: added keys or items give the key sound, but any
		// crowns or coins in curAdded switch to the crowns sound.
		string rewardSoundPath = "ui_shop_newitems_generic";
		if (servResponse.keysAdded != null || servResponse.itemsAdded != null)
		{
			rewardSoundPath = "ui_shop_newitems_key";
		}
		if (servResponse.curAdded != null)
		{
			for (int i = 0; i < servResponse.curAdded.Length; ++i)
			{
				//FIRST == RED (NORMAL), SECOND == MAGENTA (PREMIUM), CHEST KEY - crown sound.
				if (servResponse.curAdded[i].currencyType == (int)CurrencyManager.CurrencyType.crowns ||
					servResponse.curAdded[i].currencyType == (int)CurrencyManager.CurrencyType.coins)
				{
					rewardSoundPath = "ui_shop_newitems_crowns";
				}
			}
		}

		Singleton<AudioManager>.Instance.PlaySoundAndForget(rewardSoundPath);

		// When the reward screen finishes, its callback checks affordability again, because the
		// balance has changed, and turns the buy button back on.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate (RewardSequenceScreen menu) {
			menu.Setup(servResponse, RewardSequenceScreen.Skintype.Treasure, () =>
			{
				CheckAffordableState();
				m_ButtBuy.interactable = true;
			}, null);
		});

		// If the parent shop's current list no longer has the bought item, the preview closes.
		// Event items are matched by their store event item ID, and other items by ID.
		bool bRemoveLastItem;
		if(boughtItem.isStoreEventItem == true)
		{
			bRemoveLastItem = !StoreDB.GetStoreItems((int)myParent.CurrentMenuState).Any(x => x.isStoreEventItem == true && x.storeEventItem.storeItemID == boughtItem.storeEventItem.storeItemID);
		}
		else
		{
			bRemoveLastItem = !StoreDB.GetStoreItems((int)myParent.CurrentMenuState).Any(x => x.ID == boughtItem.ID);
		}

		if (bRemoveLastItem == true)
		{
			CloseMenu();
		}
	}

	public override void OnMenuClose()
	{
	}

	void Update()
	{
		// The spinner follows m_CurrentLoadKey: it is shown while a load is pending and hidden at
		// -1, and the activeSelf checks keep the animation from restarting every frame.
		if (!m_LoadingSpinner.activeSelf && m_CurrentLoadKey >= 0)
		{
			ZoopAnimation.StartZoop(m_LoadingSpinner, true);
		}
		else if (m_LoadingSpinner.activeSelf && m_CurrentLoadKey < 0)
		{
			ZoopAnimation.StartZoop(m_LoadingSpinner, false);
		}

		// During the intro tutorial, the preview closes itself on any frame in which it is active.
		if (IntroTutorialManager.isTutorial)
		{
			CloseMenu();
		}

		// The (int) cast truncates, so 59.7 seconds shows as 59. Once the time reaches zero or
		// below, the text switches to the last-chance message and counting stops.
		if (m_SetupDone && m_TimeLeft > 0.0f)
		{
			m_TimeLeft -= Time.deltaTime;
			m_TxtTimeLeft.text = ScriptLocalization.TXT_SCRIPTS_Shop_EndsIn.ToUpper() + " <color=#" + timeLeftColor + "> " + TimeStringConverter.SecToString( (int)m_TimeLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters ) + "</color>";
			if (m_TimeLeft <= 0.0f)
			{
				LocUtil.AssignText(m_TxtTimeLeft, ScriptLocalization.TXT_SCRIPTS_Shop_LastChance);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	/// <summary>
	/// Fills the name and rarity texts, destroys any earlier hero object and unloads its model, and
	/// then starts an asynchronous model load tagged with a new key. The rarity sprite list is
	/// indexed from rarity 1, so rarity 1 uses the first sprite.
	/// </summary>
	public void LoadHero(GSCharacter character)
	{
		m_DisplayCharacter = character;

		m_HeroNameText.text = character.localizedName.ToUpper ();
		m_HeroRarityText.color = character.rarityColor;
		m_HeroRarityText.text = character.localizedRarityName.ToUpper ();
		m_RaritySprite.sprite = m_SpriteRarities [ character.rarity - 1 ];

		Debug.Log("[HERO WINDOW TEST] loading character: " + character.id);
		m_CurrentLoadKey = m_NextLoadKey++;
		if (m_HeroObject != null)
		{
			Destroy(m_HeroObject);
		}

		MenuModelLoader.Unload3DModel(m_ClassID);

		m_ClassID = character.classID;

		// The key is copied into a local so that the callback compares the key of this request,
		// not whatever m_CurrentLoadKey holds when the callback fires.
		int loadKey = m_CurrentLoadKey;
		Action<GameObject> onLoadCompleted = (heroObject) => 
		{
			OnHeroInstantiated(heroObject, loadKey);
		};

		MenuModelLoader.Load3DModel(
			m_ClassID,									// class
			VillageManager.Instance.shopPackHeroAnchor,	// parent
			new Vector3(0, 0, 0),						// position
			Quaternion.Euler(0, 0, 0),					// rotation
			1,											// scale
			VillageManager.Instance.shopPackCamera,		// camera
			this.gameObject,							// parentObject
			onLoadCompleted,							// onLoadCompleted
			true);										// skipUnitParent
	}

	/// <summary>
	/// Releases any previous render texture before replacing it with one that has a 24-bit depth
	/// buffer, points the raw image at the new texture, and turns on the camera and anchor that
	/// OnDisable turns off.
	/// </summary>
	private IEnumerator WaitAFrame()
	{
		yield return new WaitForEndOfFrame();
		if (VillageManager.Instance.shopPackCamera.targetTexture != null)
		{
			VillageManager.Instance.shopPackCamera.targetTexture.Release();
		}
		VillageManager.Instance.shopPackCamera.targetTexture = new RenderTexture((int)rawImageRect.rect.width, (int)rawImageRect.rect.height, 24);
		rawImage.texture = VillageManager.Instance.shopPackCamera.targetTexture;

		VillageManager.Instance.shopPackCamera.gameObject.SetActive(true);
		VillageManager.Instance.shopPackHeroAnchor.gameObject.SetActive(true);
	}

	private void OnHeroInstantiated(GameObject heroObject, int loadKey)
	{
		// If this callback came from an out of date load request, delete the object and throw it away.
		if (loadKey != m_CurrentLoadKey)
		{
			Debug.Log("[HERO WINDOW TEST] load canceled due to out of date load key.");
			Destroy(heroObject);
			return;
		}
		// Setting the key to -1 marks that nothing is loading, and Update then hides the spinner.
		// LoadHero takes a fresh key from m_NextLoadKey, so keys are never reused.
		m_CurrentLoadKey = -1;

		m_HeroObject = heroObject;
		m_HeroObject.name = "unit3dmodel";

		m_RotateUnit.SetLocator(VillageManager.Instance.shopPackHeroAnchor);

		// We want the object to fit vertically with the camera,
		//   so get its dimensions.
		float h, d;
		GetModelDimensions(out h, out d);
		float modelTop = h;
		float modelFront = 0.5f * d;

		// Scale the character to fulfill the desired distance from the camera.
		Camera cam = VillageManager.Instance.shopPackCamera;
		RotateCharacterCamera rotateCam = cam.GetComponent<RotateCharacterCamera>();
		Vector3 cameraOrigin = (rotateCam != null) ? rotateCam.GetOrigin() : cam.transform.position;
		Vector3 cameraForward = (rotateCam != null) ? rotateCam.GetForward() : cam.transform.forward;
		Vector3 modelVector = m_HeroObject.transform.position - cameraOrigin;

		// The distance along the camera's view axis to the model's pivot, minus half its depth,
		// gives the distance to its front.
		float desiredDistanceFromCam = Vector3.Dot(modelVector, cameraForward);
		desiredDistanceFromCam -= modelFront;
		float desiredVerticlaDimensions = 2.0f * Core.Util.Tan(0.5f * cam.fieldOfView) * desiredDistanceFromCam;
		// Example: a visible height of 6 units and a model top of 2 give a scale of 3, so the
		// model fills the view vertically.
		float scale = desiredVerticlaDimensions / modelTop;
		m_HeroObject.transform.localScale = scale * Vector3.one;

		// Use the character's shop scale when one is set.
		if (this.m_DisplayCharacter.shopScale > Core.Util.EPSILON)
		{
			// This replaces the fitted scale entirely rather than multiplying it.
			m_HeroObject.transform.localScale = this.m_DisplayCharacter.shopScale * Vector3.one;
		}
	}

	/// <summary>
	/// Scans every vertex of each skinned mesh's shared mesh for the greatest y and z, so the
	/// values are in mesh-local space and leave out the object's scale and position. With no
	/// skinned meshes, both outputs stay at float.MinValue.
	/// </summary>
	private void GetModelDimensions(out float top, out float front)
	{
		// Start really small
		top = float.MinValue;
		front = float.MinValue;

		// We only care about the mesh, so grab anything that has mesh.
		// This method is a little sloppy. If we are calling it a lot, we might want to cache it.
		var meshes = m_HeroObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach (var mesh in meshes)
		{
			var vertices = mesh.sharedMesh.vertices;
			for (int i = 0, max = vertices.Length; i < max; i += 1)
			{
				var v = vertices[i];
				if (v.y > top)
				{
					top = v.y;
				}
				if (v.z > front)
				{
					front = v.z;
				}
			}
		}
	}

	// Calculates the bounding box of the model by iterating through the transform hierarchy manually,
	//   which is less accurate than using the mesh vertices.
	private void GetModelDimensionsRecursive(Transform t, ref float top, ref float front)
	{
		// Check our current position against the previous min/maxes.
		var p = t.position;
		if (p.y > top)
		{
			top = p.y;
		}
		if (p.z < front)
		{
			front = p.z;
		}

		foreach (Transform child in t)
		{
			GetModelDimensionsRecursive(child, ref top, ref front);
		}
	}

	private void OnDisable()
	{
		// Let our village manager know that we are no longer using the camera and render texture.
		// Right now only one menu at a time can use the camera, but if we implement multiple, add a check.
		if (VillageManager.Instance != null)
		{
			if (VillageManager.Instance.shopPackCamera != null)
			{
				VillageManager.Instance.shopPackCamera.gameObject.SetActive(false);
			}
			if (VillageManager.Instance.shopPackHeroAnchor != null)
			{
				VillageManager.Instance.shopPackHeroAnchor.gameObject.SetActive(false);
			}
		}

		// Resetting the key makes any load still in flight stale, so a late callback destroys its
		// model instead of keeping it.
		m_CurrentLoadKey = -1;

		if (m_HeroObject != null)
		{
			Debug.Log("[HERO WINDOW TEST] destroyed hero on close.");
			Destroy(m_HeroObject);
		}

		MenuModelLoader.Unload3DModel(m_ClassID);
	}

	/// <summary>
	/// Shows or hides only the main window, which leaves this object and its Update running.
	/// </summary>
	public void SetEnable(bool enable){
		mainWindow.SetActive(enable);
	}

	public void ChangeTopConfig(){
		if(VillageManager.Instance != null){
		}
	}

	public void Scrolled()
	{
		if (m_ScrollingList.transform.childCount > 0)
		{
			// With children in the list, the top gradient shows once the view has scrolled below
			// 0.99, and the bottom gradient shows until the view reaches 0.01; with no children,
			// both are hidden.
			m_TopGradient.SetActive(m_ScrollingRect.verticalNormalizedPosition <= 0.99f);
			m_BottomGradient.SetActive(m_ScrollingRect.verticalNormalizedPosition >= 0.01f);
		}
		else
		{
			m_TopGradient.SetActive(false);
			m_BottomGradient.SetActive(false);
		}
	}

	/// <summary>
	/// Rolls a chance taken from the game properties, using one value after draft dungeons and
	/// separate ones after wins and losses. On success, it queues this preview for the first store
	/// item in order that allows village popups, is off cooldown, and whose required key, if it has
	/// one, the user holds.
	/// </summary>
	public override void OnEnterVillage()
	{
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}

		float chance = 0f;
		if (BattleInitData.gameMode == GameMode.DraftDungeon)
		{
			chance = GSProperties.ByIdAsFloat("shop preview chance");

		}
		else
		{
			chance = GSProperties.ByIdAsFloat(BattleInitData.lastBattleWon
				? "shop preview chance on win"
				: "shop preview chance on loss");
		}

		// Random.value lies in [0, 1], so a chance of 0.25 lets about one entry in four through.
		if (UnityEngine.Random.value > chance)
		{
			return;
		}

		List<GSStoreItems> storeItems = StoreDB.GetStoreItems();
		storeItems = storeItems.OrderBy(va => va.order).ToList();

		foreach (var si in storeItems)
		{
			if (!si.villagePopupAllowed) { continue; }

			// Each item's cooldown end is stored as a DB timestamp under a key built from the
			// class name and the item id, and it reads as 0 when absent, so an item that was never
			// shown is eligible.
			var key = Core.Str.Build(nameof(menu_ShopPackPreview), si.id);
			var cooldownTime = PlayerPrefs.GetInt(key, 0);
			if (DBTimeHelper.GetCurrentDBTimestamp() < cooldownTime)
			{
				continue;
			}

			if (si.villagePopupReqKey != 0 && !BlitzHelper.currentUser.HasKey(si.villagePopupReqKey))
			{
				continue;
			}

			// If cooldown has passed, and it's allowed to display on startup, do it.
			var cooldownHours = GSProperties.ByIdAsFloat("shop preview cooldown hrs");
			// Example: a cooldown of 1.5 hours gives 5400 seconds, which are added to the current
			// timestamp.
			int cdSeconds = Mathf.RoundToInt(cooldownHours * 60 * 60);
			var newCDDateInt = (int)DBTimeHelper.GetCurrentDBTimestamp() + cdSeconds;
			Debug.Log(Core.Str.Build(nameof(menu_ShopPackPreview), ".OnEnterVillage() ", "Current time: ", DBTimeHelper.GetCurrentDBDateTime().ToString("MM/dd/yyyy HH:mm"),
				" Cooldown duration: ", TimeStringConverter.SecToString(cdSeconds, TimeStringConverter.timeFormat.hourMinSec_Dashes),
				" On cooldown until: ", DBTimeHelper.ConvertToDateTime(newCDDateInt).ToString("MM/dd/yyyy HH:mm")));
			// The cooldown is written when the menu is queued, not when it is shown.
			PlayerPrefs.SetInt(key, newCDDateInt);

			VillageManager.MenuQueue.Add<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview, menu => {
				menu.Setup(si);
			});

			// At most one preview is queued on each entry to the village.
			break;
		}
	}
}
