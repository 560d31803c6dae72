/*
 * Shows the confirmation popup for one store item, opened by menu_Shop with the item and the shop
 * as parent. Setup works out the crafting cost, fills the name, description, image and price (the
 * store's localized price for IAP items, the StoreDB cost otherwise) and shows the key info button
 * only for tab 2 (keys) items. ButtonOk sends IAP items to ShopPurchaseManager.BuyIAP and other
 * items back to the shop's BuyItemConfirmed; the shop then calls ItemBought, which plays a sound,
 * runs the reward sequence and closes the popup once the item is no longer listed. While enabled
 * it listens to CurrencyManager so the price colour follows affordability.
 */
using DB;
using UnityEngine;
using UnityEngine.UI;
using ECGIAP;
using ServerObjects;
using System.Collections;
using System.Linq;
using DG.Tweening;

public class menu_ShopBuyConfirm : SubMenu, IGameMenu
{
	public GSStoreItems selectedStoreObj;

	[SerializeField]
	private SpriteSwapper currencyIcon;
	[SerializeField]
	private SpriteSwapper itemAvatar;
	[SerializeField]
	private Text m_TxtName;
	[SerializeField]
	private Text m_TxtDesc;
	[SerializeField]
	private Text m_TxtCost;
	[SerializeField]
	private Button m_ButtKeyInfo;
	[SerializeField]
	private Button m_ButtonBuy;
	[SerializeField]
	private Button m_ButtonClose1;
	[SerializeField]
	private Button m_ButtonClose2;

	private menu_Shop shopParent;

	[SerializeField]
	private Spine.Unity.SkeletonGraphic rewardAnim;

	public bool tutorialButtonPressed = false;

	/// <summary>
	/// Set in Setup and read by CheckAffordableState and ButtonOk.
	/// </summary>
	private CraftingDB.CraftCosts m_Cost;


	private bool m_affordable = false;

	void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		CheckAffordableState();
	}

	protected override void OnEnable()
	{
		// The subscription is held only while the popup is enabled and removed in OnDisable.
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
		base.OnEnable();
	}
	protected override void OnDisable()
	{
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
		base.OnDisable();
	}

	public void Setup(GSStoreItems aStoreObj, menu_Shop myParent)
    {
		rewardAnim.gameObject.SetActive(false);
		ZoopAnimation.StartZoop(gameObject, true);
		shopParent = myParent;
		selectedStoreObj = aStoreObj;
		m_Cost = StoreDB.CalculateCraftCosts(aStoreObj.craftingID);

		m_TxtName.text = selectedStoreObj.localizedDisplayName;
		m_TxtDesc.text = selectedStoreObj.localizedDescription;
		UI.Util.SetShopItemImage(itemAvatar, selectedStoreObj, false, true);
		if (aStoreObj.IAPID > 0)
		{
			m_TxtCost.text = FindObjectOfType<IAPPurchaser>().GetProductMetadata(StoreDB.GetAndroidIAP(aStoreObj.IAPID).productID).localizedPriceString;
			currencyIcon.gameObject.SetActive(false);
		}
		else
		{
			StoreDB.DisplayCost(m_Cost, currencyIcon, m_TxtCost);
		}
		
		gameObject.SetActive(true);

		if(aStoreObj.tabID == 2)
        {
			m_ButtKeyInfo.gameObject.SetActive(true);
        }
        else
        {
			m_ButtKeyInfo.gameObject.SetActive(false);
        }

		CheckAffordableState();
	}

	public Button GetBuyButton()
	{
		return this.m_ButtonBuy;
	}
	/// <summary>
	/// IAP items always count as affordable. An unaffordable price only turns the price text the
	/// out-of-resources colour; the buy button is re-enabled here, and ButtonOk does the blocking
	/// check. Both reward sequence paths end by calling this, which gives the button back.
	/// </summary>
	private void CheckAffordableState()
    {
		m_affordable = selectedStoreObj.IAPID > 0 || StoreDB.CanAfford(m_Cost, false);

		if (m_ButtonBuy != null)
		{
			m_ButtonBuy.interactable = true;
		}

		if (m_TxtCost != null)
		{
			m_TxtCost.color = m_affordable ? Color.white : ColorConstants.outOfResources;
		}
	}

	public void ItemBought(GSStoreItems boughtItem, ServerObj_Response servResponse, menu_Shop myParent)
	{
		rewardAnim.gameObject.SetActive(false);
		// Coin or gold currency in the response wins over keys or items, which win over the
		// generic sound.
		string soundName = "ui_shop_newitems_generic";
		if (servResponse.keysAdded != null || servResponse.itemsAdded != null)
        {
			soundName = "ui_shop_newitems_key";
		}
		if(servResponse.curAdded != null)
        {
			for(int i = 0; i < servResponse.curAdded.Length; i++)
            {
				if(servResponse.curAdded[i].currencyType == (int) LocalUser.UserResoureType.coins ||
					servResponse.curAdded[i].currencyType == (int) LocalUser.UserResoureType.gold)
                {
					soundName = "ui_shop_newitems_crowns";
				}
            }
        }
		Singleton<AudioManager>.Instance.PlaySoundAndForget(soundName);
		if (currencyIcon.gameObject.activeInHierarchy)
		{
			// Toggling the icon off and on makes Unity run its disable and enable handlers again.
			currencyIcon.gameObject.SetActive(false);
			currencyIcon.gameObject.SetActive(true);
		}
		StartCoroutine(DoRewardSequence(servResponse));

		// Event items are matched by their storeEventItem.storeItemID, other items by ID; the
		// popup closes when the bought item is no longer listed in the shop's current category,
		// such as a one-time offer.
		if (boughtItem.isStoreEventItem ? 
			!StoreDB.GetStoreItems((int) myParent.CurrentMenuState).Any(x => x.isStoreEventItem ? x.storeEventItem.storeItemID == boughtItem.storeEventItem.storeItemID : false)
			:
			!StoreDB.GetStoreItems((int)myParent.CurrentMenuState).Any(x => x.ID == boughtItem.ID)
			)
		{
			CloseMenu();
		}
	}

	/// <summary>
	/// Outside the currencies tab the reward screen shows the result and re-checks affordability
	/// when it finishes. On the currencies tab the avatar fades out after 0.1 s, the currency flyer
	/// opens 0.15 s later, and after another 0.8 s the avatar fades back and affordability is
	/// re-checked.
	/// </summary>
	IEnumerator DoRewardSequence (ServerObj_Response servResponse)
    {
		m_ButtonBuy.interactable = false;
		menu_Shop buyConf = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
		if (buyConf != null && buyConf.CurrentMenuState != menu_Shop.StoreCategory.currencies)
		{
			//display reward screen here
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, 
				(RewardSequenceScreen menu) => {menu.Setup(servResponse, RewardSequenceScreen.Skintype.Treasure, () => { CheckAffordableState(); });});
		}
		else
		{
			yield return new WaitForSeconds(0.1f);
			rewardAnim.gameObject.SetActive(true);
			rewardAnim.AnimationState.SetAnimation(0, "In", false);
			itemAvatar.myImg.DOColor(new Color(1f, 1f, 1f, 0f), .15f);

			yield return new WaitForSeconds(0.15f);
			VillageManager.Instance.OpenMenu<Menu_CurrencyFlyer>(VillageManager.MenuType.Menu_CurrencyFlyer, (Menu_CurrencyFlyer menu) => { menu.Setup(servResponse); });


			yield return new WaitForSeconds(.8f);
			itemAvatar.myImg.DOColor(new Color(1f, 1f, 1f, 1f), .15f);
			CheckAffordableState();
		}
		yield return null;
    }

	public void ButtonOk()
	{
		// Soft-currency items stop here when CanAfford fails; IAP items skip this check.
		if (selectedStoreObj.IAPID <= 0 && !StoreDB.CanAfford(m_Cost, true))
		{
			return;
		}
		tutorialButtonPressed = true;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// Does nothing while the shop still waits for an earlier purchase reply.
		if (shopParent.IsWaitingForServer == false)
		{
			if (selectedStoreObj.IAPID > 0)
			{
				BuyIAP();
			}
			else
			{
				shopParent.BuyItemConfirmed(selectedStoreObj);
			}
		}
	}

    private void BuyIAP()
    {
		m_ButtonBuy.interactable = false;
		// The button stays disabled until the IAP result comes back and is re-enabled whether or
		// not it succeeded.
		Singleton<ShopPurchaseManager>.Instance.BuyIAP(selectedStoreObj, (bool success)=> 
		{
			m_ButtonBuy.interactable = true;
		});
    }

	public override void CloseMenu()
    {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
		base.CloseMenu();
	}

	public void SetupTutorialState()
	{
		// Disables both close buttons so the tutorial purchase cannot be dismissed.
		if (m_ButtonClose1 != null)
		{
			m_ButtonClose1.interactable = false;
			m_ButtonClose2.interactable = false;
		}
	}
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null) {
		}
	}
}
