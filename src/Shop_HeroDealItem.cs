/*
 * Shows one hero for sale in the shop: its name, rarity, coin cost, unlock level and token
 * progress toward the next rank. A buy press is passed to the callback given in Setup. Setup
 * resets the per-item state and fills the texts. It locks and greys out the item when the user's
 * level is below the unlock level. For an unlocked item with the intro enabled, it hides the
 * portrait and the listed texts so Update can fade and animate them in. The cost color follows
 * currency updates through CurrencyChanged, which is subscribed only while the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;

public class Shop_HeroDealItem : MonoBehaviour
{
	/// <summary>
	/// Signature of the buy callback; it receives this item so the caller can tell which deal was
	/// pressed.
	/// </summary>
	public delegate void itemSelected (Shop_HeroDealItem heroDealItem);
	public Text txtName;
	public Text txtRarity;
	public Text txtCost;
	public Text txtLevelUnlock;
	public Text txtRankProgress;

	public SimpleCharacterPortrait m_CharacterPortrait;

	public SpriteSwapper SwapImgCurrency;
	public ProgressBarBehaviour progressBar;

	[SerializeField] GameObject lockedGo;
	private bool isLocked = false;

	bool userCanAfford = false;
	/// <summary>
	/// When true, SetupValues and CurrencyChanged replace the price with the localized max label
	/// and hide the currency icon.
	/// </summary>
	bool isMaxed = false;

	bool waitingForServerResponse;

	Character m_Character;
	RarityRate storeRarityData;
	itemSelected myCallBack;
	float rankProgressVal;

	// Intro Animation
	[SerializeField] SkeletonGraphic skeleAnimNewHero;
	[SerializeField] AnimationCurve animCurveScale;
	[SerializeField] AnimationCurve animCurveRotationY;

	/// <summary>
	/// Seconds into the intro. Setup starts it at minus the delay, so a delay of 0.2 makes the
	/// portrait wait 0.2 s before animating.
	/// </summary>
	private float introAnimTimer;
	private bool introAnimDone = false;
	private bool avatarAnimDone = false;

	private bool playIntroAnim = false;

	[SerializeField] Image[] introAnimFadeInImages;
	[SerializeField] Text[] introAnimFadeInText;
	[SerializeField] UIDesaturater desaturator;

	/// <summary>
	/// Makes the rest pose in Update apply once per Setup instead of every frame.
	/// </summary>
	private bool endedAnim = false;
	private void Update()
	{
		// Locked items, finished intros and items without an intro skip the animation. The first
		// such frame snaps the portrait to the scale curve's value at time 0, with no rotation.
		if(isLocked || introAnimDone || !playIntroAnim)
		{
			if (!endedAnim)
			{
				endedAnim = true;
				m_CharacterPortrait.GetRectTransform().localScale = new Vector3 (animCurveScale.Evaluate (0), animCurveScale.Evaluate (0), 1);
				m_CharacterPortrait.GetRectTransform().localEulerAngles = new Vector3 (0, 0, 0);
			}
			return;
		}

		introAnimTimer += Time.deltaTime;

		// Past 0.41 s the intro ends: the new-hero Spine animation plays once, the timer resets to
		// 0 and the listed texts fade to full alpha over half a second. The next frame then takes
		// the early-return branch.
		if (introAnimTimer > 0.41f) 
		{
			skeleAnimNewHero.gameObject.SetActive (true);
			skeleAnimNewHero.AnimationState.SetAnimation (0, "In", false);
			introAnimTimer = 0;
			introAnimDone = true;
			for (int i = 0; i < introAnimFadeInText.Length; i++) 
			{
				introAnimFadeInText [i].DOColor (new Color(introAnimFadeInText [i].color.r, introAnimFadeInText [i].color.g, introAnimFadeInText [i].color.b, 1), .5f);
			}
		}

		// Negative timer values, from the start delay, leave the portrait untouched. From just
		// above 0 to 0.41 s, scale and Y rotation follow the two curves, where rotation is the
		// curve value times 180 degrees; a value of 0.5 gives 90.
		if (introAnimTimer > 0)
		{

				// Starts the portrait and rarity fade-in once, on the first frame with a positive
				// timer; the 0.4 s tween ends just before the intro ends at 0.41 s.
				if (!avatarAnimDone)
				{
					m_CharacterPortrait.m_CharacterImage.myImg.DOColor (new Color(1f, 1f, 1f, 1f), .4f);
					m_CharacterPortrait.m_RarityImage.myImg.DOColor (new Color(1f, 1f, 1f, 1f), .4f);
					avatarAnimDone = true;
				}
				m_CharacterPortrait.GetRectTransform().localScale = new Vector3 (animCurveScale.Evaluate (introAnimTimer), animCurveScale.Evaluate (introAnimTimer), 1);
				m_CharacterPortrait.GetRectTransform().localEulerAngles = new Vector3 (1, 180 * animCurveRotationY.Evaluate (introAnimTimer), 1);
		}
	}

    /// <summary>
    /// Listens for currency changes only while enabled, so a disabled item doesn't refresh its
    /// cost.
    /// </summary>
    void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
    }

    void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
    }

    /// <summary>
    /// Every animation, lock and affordability flag is reset here so nothing from an earlier Setup
    /// carries over. intoDelay pushes the timer below zero so the intro starts that many seconds
    /// later.
    /// </summary>
    public void Setup (Character c, int unlockLvl, itemSelected aCall, bool playIntroAnim, float intoDelay = 0)
	{
		this.playIntroAnim = playIntroAnim;

		skeleAnimNewHero.gameObject.SetActive (false);
		introAnimTimer = 0 - intoDelay;
		introAnimDone = false;
		avatarAnimDone = false;
		endedAnim = false;

		progressBar.SetCurrentFill (0f);
		myCallBack = aCall;
		isMaxed = false;
		isLocked = false;
		userCanAfford = false;
		SwapImgCurrency.gameObject.SetActive (true);

		m_Character = c;
		lockedGo.SetActive (false);
		desaturator.SetGreyscaled(false);
		txtName.text = c.localizedDisplayName.ToUpper () + " " +  c.localizedName.ToUpper ();
		txtRarity.text = c.localizedDisplayRarity.ToUpper ();
		txtRarity.color = c.rarityColor;
		txtLevelUnlock.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt + " " + I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToLower () + " " + unlockLvl;
		m_CharacterPortrait.InitializeStaticCharacter (c);
		txtCost.color = Color.white;
		// Without rarity data, the cost text is left as it was and CurrencyChanged returns early,
		// but the rest of the item is still filled in.
		storeRarityData = StoreRarityRate.ByRarity (c.rarity);
		if (storeRarityData == null)
		{
			Debug.LogError ("Shop_HeroDealItem.Setup: Could not find store rarity data for rarity " + c.rarity + ".");
		}
		else
		{
			RefreshCost ();
		}
		SetupValues ();

		// Locking happens after the values are set, so a locked item still shows its cost and
		// progress, greyed out under the lock overlay.
		if (BlitzHelper.currentUser.GetLevel() < unlockLvl)
		{
			lockedGo.SetActive (true);
			desaturator.SetGreyscaled(true);
			isLocked = true;
		}

		//if we start off intro animation, we need to fade in components, set all alphas to 0
		if (playIntroAnim && !isLocked)
		{
			// Alphas are zeroed so Update's tweens to alpha 1 fade them in; locked items skip this
			// because Update never animates them.
			m_CharacterPortrait.m_CharacterImage.myImg.color = new Color (m_CharacterPortrait.m_CharacterImage.myImg.color.r, m_CharacterPortrait.m_CharacterImage.myImg.color.g, m_CharacterPortrait.m_CharacterImage.myImg.color.b, 0);
			m_CharacterPortrait.m_RarityImage.myImg.color = new Color (m_CharacterPortrait.m_RarityImage.myImg.color.r, m_CharacterPortrait.m_RarityImage.myImg.color.g, m_CharacterPortrait.m_RarityImage.myImg.color.b, 0);
			for (int i = 0; i < introAnimFadeInText.Length; i++) 
			{
				introAnimFadeInText [i].color = new Color(introAnimFadeInText [i].color.r, introAnimFadeInText [i].color.g, introAnimFadeInText [i].color.b, 0);
			}
		}
	}

	public Character GetCharacter ()
	{
		return m_Character;
	}

	/// <summary>
	/// Passes this item to the callback from Setup; it throws if Setup hasn't stored one.
	/// </summary>
	public void ButtonBuy ()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		myCallBack.Invoke(this);
	}

	void SetupValues ()
	{
		// Progress is the owned count of the character's token item over the rank-up token cost,
		// clamped to 0..1. For example, 15 of 20 shows "15/20" and fills 0.75, while 30 of 20
		// shows "30/20" with a full bar.
		GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts (m_Character);
		if (rankUpCost != null && BlitzHelper.currentUser.items.ContainsKey (m_Character.tokenItemID)) 
		{
			txtRankProgress.text = (BlitzHelper.currentUser.items [m_Character.tokenItemID] + "/" + rankUpCost.tokenQuantity);			
			rankProgressVal = Mathf.Clamp((float)BlitzHelper.currentUser.items [m_Character.tokenItemID] / (float)rankUpCost.tokenQuantity, 0f, 1f);
			progressBar.SetCurrentFill(rankProgressVal);
		} 
		else 
		{
			// With no rank-up data or no tokens owned, the bar is empty and the text reads 0 over
			// the cost, or "0/?" when cost data is missing.
			progressBar.SetCurrentFill (0f);
			txtRankProgress.text = (0 + "/" + ((rankUpCost != null ) ? rankUpCost.tokenQuantity.ToString () : "?"));			
		}
		// Calls the currency handler directly so affordability and the currency icon are set
		// without waiting for a currency event.
		CurrencyChanged (0, 0, string.Empty);
		if (isMaxed) {
			SetMaxedVisual ();
		}
	}

    /// <summary>
    /// Always writes the cost from the rarity data for the character's class, so the rarity data
    /// must not be null. The default afford value of true shows the cost in white.
    /// </summary>
    public void RefreshCost(bool afford = true)
    {
        int cost = storeRarityData.Cost(m_Character.classID);
        txtCost.text = "" + cost;
        txtCost.color = afford ? Color.white : ColorConstants.outOfResources;
    }

    /// <summary>
    /// The change amounts and source are ignored; affordability is rechecked against the full coin
    /// cost on each event.
    /// </summary>
    void CurrencyChanged(long crownChange, long coinChange, string source)
    {
		if (storeRarityData == null)
		{
			return;
		}
		SwapImgCurrency.SetSprite ("UI_Eco_Coin");
        if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, storeRarityData.Cost(m_Character.classID), false))
        {
            userCanAfford = true;
        }
        else
        {
            userCanAfford = false;
        }
        RefreshCost(userCanAfford);
		if (isMaxed) {
			SetMaxedVisual ();
		}
    }

	/// <summary>
	/// Sets the view for when we have met the max cap to get a hero of this rarity.
	/// </summary>
	void SetMaxedVisual() {
		// Overwrites the cost text set by RefreshCost, so it must run after it, which both callers
		// do.
		txtCost.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Shop_Max.ToUpper ();
		txtCost.color = Color.white;
		SwapImgCurrency.gameObject.SetActive (false);
	}
}
