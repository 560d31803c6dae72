/*
 * Shows the confirmation popup for buying one token of a hero offered as a daily shop deal. Setup
 * stores the deal item and the parent shop, then UpdateValues copies name, rank progress and
 * rarity from the deal item, works out today's remaining quantity and the coin cost, and sets the
 * buy button's state. With postPurchase true, UpdateValues also plays sound, the flying token, the
 * punch scale and the frame animation, and logs the purchase. ButtonBuyConfirm hands a confirmed
 * buy to the parent shop. While enabled, the popup listens for currency updates so the cost color
 * follows the balance.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class menu_ShopBuyConfirmHeroes : GameMenu, IGameMenu
{
	[SerializeField]
	Text txtRankProgress;
	[SerializeField]
	Text txtRarity;
	[SerializeField]
	Text txtDesc;
	[SerializeField]
	Text txtCost;
	[SerializeField]
	Text txtItemName;
	[SerializeField]
	Text txtAvailableQ;
	[SerializeField]
	Text txtMaxTokens;
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField]
	SpriteSwapper imgCurrencyType;
	[SerializeField]
	ProgressBarBehaviour rankProgressBar;
	[SerializeField]
	Button buttonBuy;
	[SerializeField]
	Image imgRarityBanner;
	
	[SerializeField]
	RectTransform flyTarget;

	[SerializeField]
	private Sprite[] imageRefRarity;
	[SerializeField]
	private Sprite[] m_RaritySprites;
	[SerializeField]
	private Sprite[] m_AffinityTokenSprites;
	[SerializeField]
	private Image m_RarityGem;
	[SerializeField]
	private Image m_TokenFrame;

	[SerializeField]
	private SkeletonGraphic buyHeroSkeletonAnim;

	/// <summary>
	/// Deal item given to Setup. Every later method reads the character, name and progress from it,
	/// so Setup must run before UpdateValues or any button.
	/// </summary>
	private Shop_HeroDealItem m_StoreObj;
	private menu_Shop shopParent;
	private RarityRate m_rarityData;
	private bool m_userCanAfford;

	public void Setup(Shop_HeroDealItem aStoreObj, menu_Shop myParent)
	{
		// Hides the purchase frame animation so one left over from an earlier buy is not visible
		// when the popup opens again.
		buyHeroSkeletonAnim.gameObject.SetActive(false);
		ZoopAnimation.StartZoop(gameObject, true);

	
		shopParent = myParent;
		rankProgressBar.SetCurrentFill(0f);
	
		m_StoreObj = aStoreObj;
		Character c = aStoreObj.GetCharacter();
		
		UpdateValues(false);
		m_CharacterPortrait.InitializeStaticCharacter(c);
		// Rarity is treated as 1-based: rarity 1 selects sprite index 0, and rarity 3 selects
		// index 2.
		m_RarityGem.sprite = m_RaritySprites[c.rarity - 1];
		m_TokenFrame.sprite = m_AffinityTokenSprites[GSCharacter.affinities.IndexOf(c.affinity)];
		gameObject.SetActive(true);
	}

	public int GetSelectedClassID()
	{
		if (m_StoreObj != null && m_StoreObj.GetCharacter() != null)
			return m_StoreObj.GetCharacter().classID;
		else
			return 0;
	}

	//the PUBLIC exposed call for direct updating; sometimes it will be handle by currency manager directly. 
	public void UpdateValues(bool postPurchase)
	{
		buttonBuy.interactable = true; //reset and perhaps make false with next calcs

		txtItemName.text = m_StoreObj.txtName.text;

		txtRankProgress.text = m_StoreObj.txtRankProgress.text;

		// Tokens still buyable today for this hero: the rarity's daily cap minus the count already
		// bought for this class ID. For example, a cap of 5 with 2 bought leaves 3.
		int DailyQ = GSStoreHeroRarityDayLimit.ByRarity(m_StoreObj.GetCharacter().rarity).maxQ - BlitzHelper.currentUser.dailyShopHero.GetBoughtQ(m_StoreObj.GetCharacter().classID);

		rankProgressBar.SetCurrentFill(m_StoreObj.progressBar.CurrentFillTarget);

		RarityRate rarityData = StoreRarityRate.ByRarity(m_StoreObj.GetCharacter().rarity);
		int cost = rarityData.Cost(m_StoreObj.GetCharacter().classID);

		// If the item was just purchased
		if (postPurchase)
		{
			// Sound
			AudioManager.Instance.PlaySoundAndForget("ui_shop_newitems_herotokens");
			
			// Animations
			SpriteFlyer.CreateFlyingHeroPiece(
				SpriteFlyer.FlyerAnimType.HeroPieceBuyAnim, 
				m_CharacterPortrait.transform, 
				flyTarget, 1, m_StoreObj.GetCharacter());

			m_CharacterPortrait.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 1), 0.2f, 10, 1);
			buyHeroSkeletonAnim.gameObject.SetActive(true);
			buyHeroSkeletonAnim.AnimationState.SetAnimation(0, "Hero_Frame", false);
			buyHeroSkeletonAnim.AnimationState.Update(0);

			// Log analytics
			string charID = m_StoreObj.GetCharacter().id + " token";
			AnalyticsManager.Instance.PurchaseMade(
				charID, charID,
				1, rarityData.Cost(m_StoreObj.GetCharacter().classID), "Coins",
				null, menu_Shop.StoreCategory.deals.ToString(), 0);
		}

		txtAvailableQ.gameObject.SetActive(true);
		txtAvailableQ.text = ScriptLocalization.TXT_SCRIPTS_Shop_HeroTokensAvailable + " <color=#01fe73> x" + DailyQ + " </color>";
		// At 0 or below, for example a cap of 5 with 5 bought, the count text is hidden, the
		// max-tokens text is shown and buying is blocked.
		if (DailyQ <= 0)
		{
			txtAvailableQ.gameObject.SetActive(false);
			txtMaxTokens.gameObject.SetActive(true);
			buttonBuy.interactable = false;
		}
		else
		{
			txtMaxTokens.gameObject.SetActive(false);
		}

		txtRarity.text = m_StoreObj.txtRarity.text;
		imgRarityBanner.sprite = imageRefRarity[m_StoreObj.GetCharacter().rarity - 1];
		
		m_rarityData = rarityData;
		//rareness/rarity
		txtCost.text = cost.ToString();

		// Checked with false here; ButtonBuyConfirm repeats the call with true when the user
		// cannot afford the cost.
		m_userCanAfford = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, cost, false) ? true : false;
		Color currencyCol = Color.white;
		imgCurrencyType.SetSprite("UI_Eco_Coin");
		
		if (!m_userCanAfford)
			currencyCol = ColorConstants.outOfResources;
		txtCost.color = currencyCol;

		// Greyed out only when the daily limit turned the button off; being short of coins leaves
		// it active.
		UIDesaturater.SetDesaturated(buttonBuy.gameObject, !buttonBuy.interactable);
	}

	public void ButtonBuyConfirm()
	{
		// When short of coins, this runs the resource check with true instead of buying. If
		// UpdateValues never ran, the rarity data is null and the buy path is taken.
		if (m_rarityData != null && !m_userCanAfford) //dont have currency to buy.
		{
			BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_rarityData.Cost(m_StoreObj.GetCharacter().classID), true);
		}
		else
		{
			AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            // Skips the request while the shop is still waiting on a server reply, so repeated
            // taps do not send duplicate purchases.
            if (!shopParent.IsWaitingForServer) {
                shopParent.BuyDailyHeroConfirmed(m_StoreObj);
            }
		}
	}

	public override void CloseMenu()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
		
		base.CloseMenu();
	}

	/// <summary>
	/// Ignores the change amounts and re-checks the balance against the cached cost. It does
	/// nothing before UpdateValues has cached that cost.
	/// </summary>
	void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		if (m_rarityData == null)
			return;
		m_userCanAfford = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_rarityData.Cost(m_StoreObj.GetCharacter().classID), false) ? true : false;
		if (!m_userCanAfford)
		{
			txtCost.color = ColorConstants.outOfResources;
		}
		else
		{
			txtCost.color = Color.white;
		}
	}

	protected override void OnEnable()
	{
		// Subscribed only while enabled and removed in OnDisable, so a hidden popup does not react
		// to currency updates.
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
		}
	}

	public void OpenHeroInfoWindow()
	{
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
			(menu) => { menu.SetupFromStatic(m_StoreObj.GetCharacter(), true); });
	}
}
