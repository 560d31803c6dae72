/*
 * Builds small item icons with a quantity label. An existing instance can be reconfigured through
 * Setup or SetupCurrency, or static factories can load the generic prefab from Resources and
 * instantiate a fresh copy for items, currencies, raw sprites and pets. Each path sets the sprite,
 * the quantity text, the bonus banner through SetBonusActive, the tooltip when a TooltipButton
 * child exists, and which background is visible. Animate starts a per-instance pop-in that Update
 * drives each frame through the shared timer, curve and flag until it ends and fires the hit
 * effect.
 */
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listItem_GenericItem : MonoBehaviour
{
	
    public static readonly float ANIMATION_WAIT_TIME = 0.075f;
    /// <summary>
    /// Scaling lasts 0.3 seconds, but fading in takes only the first 0.05, so the icon is fully
    /// opaque while it is still shrinking.
    /// </summary>
    private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
    private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

    [SerializeField] protected SpriteSwapper	m_Img			= null;
	[SerializeField] protected Text				m_TxtQuantity	= null;
	[SerializeField] protected Image			m_BackgroundImage= null;
    [SerializeField] protected UITintable m_Tint = null;
    [SerializeField] protected GameObject m_AnimationHitFX = null;
    [SerializeField] protected Image			m_AlternateBackground= null;
    [SerializeField] protected Text      m_BonusQuantityText = null;
    [SerializeField] protected GameObject m_BonusBanner = null;

    /// <summary>
    /// Written by Animate and read each frame by Update; m_AnimationCurve must be non-null whenever
    /// m_Animating is true.
    /// </summary>
    private bool m_Animating = false;
    private float m_Timer = 0f;
    private AnimationCurve m_AnimationCurve = null;

    /// <summary>
    /// The ItemDB sprite name is tried first, and item.img is used when that leaves the image
    /// without a sprite. Passing showBackground true does not re-enable a background disabled
    /// earlier. Choosing the alternate background also hides the main one, which requires
    /// m_BackgroundImage to be assigned whenever m_AlternateBackground is.
    /// </summary>
    public void Setup( GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false )
	{
        m_Img.SetSprite(ItemDB.LoadSpriteImageName(item.ID));

        if (m_Img.myImg.sprite == null)
        {
            m_Img.SetSprite(item.img);
        }
		
		if(!showBackground && m_BackgroundImage != null)
        {
            m_BackgroundImage.enabled = false;
		}
        if (m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }

		// Check the min / max values and set accordingly
		if(minAmount == maxAmount)
		{
            // Equal bounds read "x4", while unequal ones print as "2-6" with no "x" prefix.
            m_TxtQuantity.text = "x" + minAmount;
		}
		else
		{
			m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}

        // Hides any bonus banner left over from an earlier configuration of this instance.
        SetBonusActive(false);

        var tooltipButton = GetComponentInChildren<TooltipButton>();
        if(tooltipButton != null)
        {
            tooltipButton.SetCustomTooltipWithImage( item.localizedDisplayName, item.localizedDisplayDescription, item.img );
        }
	}

	/// <summary>
	/// Works like Setup but for a currency ID, and the tooltip key is "currency " plus the ID. An
	/// unhandled ID logs an error and keeps the image's current sprite, and the rest of the set-up
	/// still runs.
	/// </summary>
	public void SetupCurrency( int currID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false )
	{
        var tooltipButton = GetComponentInChildren<TooltipButton>();
        if (tooltipButton != null)
        {
            tooltipButton.SetTooltip("currency " + currID);
        }

        switch (currID)
		{
            case (int)Economy.CurrencyType.DAVE_COIN:
				m_Img.SetSprite("UI_Eco_DaveCoin");
				break;
			case (int)Economy.CurrencyType.GOLD:
				m_Img.SetSprite("UI_Eco_Coin");
				break;
			case (int)Economy.CurrencyType.CROWNS:
				m_Img.SetSprite("UI_Eco_Crowns");
				break;
			default:
				Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
				break;
		}
		
		if(!showBackground && m_BackgroundImage != null)
        {
            m_BackgroundImage.enabled = false;
		}
        if (m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }
		
		if(minAmount == maxAmount)
		{
			m_TxtQuantity.text = "x" + minAmount;
		}
		else
		{
			m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}

        SetBonusActive(false);
    }

    /// <summary>
    /// Returns null without instantiating anything when the item ID is unknown; the copy it returns
    /// has no parent. The amount includes the bonus, so amount 120 with bonusAmount 20 gives the
    /// label "x100" and the banner "+20", and a bonus of 0 or less hides the banner. Three integer
    /// arguments select the min/max overload instead, since an int cannot convert to bool.
    /// </summary>
    public static listItem_GenericItem InstantiateAsItem( int itemID, int amount, bool showBackground = true, bool useAlternateBG = false, int bonusAmount = 0 )
    {
        var gsItem = DB.ItemDB.GetItem( itemID );
        if (gsItem == null)
        {
            return null;
        }

        listItem_GenericItem listItem = Instantiate(UnityEngine.Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        listItem.m_Img.SetSprite(ItemDB.LoadSpriteImageName(itemID));

        if (listItem.m_Img.myImg.sprite == null)
        {
            listItem.m_Img.SetSprite(DB.ItemDB.GetItem(itemID).img);
        }

        if (!showBackground && listItem.m_BackgroundImage != null)
        {
            listItem.m_BackgroundImage.enabled = false;
        }
        if (listItem.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                listItem.m_AlternateBackground.enabled = true;
                listItem.m_BackgroundImage.enabled = false;
            }
            else
            {
                listItem.m_AlternateBackground.enabled = false;
            }
        }

        listItem.m_TxtQuantity.text = "x" + (amount - bonusAmount);

        listItem.SetBonusActive(bonusAmount > 0, "+" + bonusAmount);

        var tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
        if (tooltipButton != null)
        {
            tooltipButton.SetCustomTooltipWithImage(gsItem.localizedDisplayName, gsItem.localizedDisplayDescription, gsItem.img);
        }

        return listItem;
    }

    /// <summary>
    /// Always writes the range form, so equal bounds read "5-5", and the bonus banner is always
    /// hidden.
    /// </summary>
    public static listItem_GenericItem InstantiateAsItem( int itemID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false )
    {
        var gsItem = DB.ItemDB.GetItem( itemID );
        if( gsItem  == null )
        {
            return null;
        }

        listItem_GenericItem listItem = Instantiate(UnityEngine.Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        listItem.m_Img.SetSprite(ItemDB.LoadSpriteImageName(itemID));

        if (!showBackground && listItem.m_BackgroundImage != null)
        {
            listItem.m_BackgroundImage.enabled = false;
        }
        if (listItem.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                listItem.m_AlternateBackground.enabled = true;
                listItem.m_BackgroundImage.enabled = false;
            }
            else
            {
                listItem.m_AlternateBackground.enabled = false;
            }
        }

        listItem.m_TxtQuantity.text = minAmount + "-" + maxAmount;

        listItem.SetBonusActive(false);

        var tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
        if (tooltipButton != null)
        {
            tooltipButton.SetCustomTooltipWithImage( gsItem.localizedDisplayName, gsItem.localizedDisplayDescription, gsItem.img );
        }

        return listItem;
    }

    /// <summary>
    /// A quantity of zero or less, including the default -1, leaves the prefab's quantity text
    /// untouched. A positive one is written as a bare number, so 3 becomes "3".
    /// </summary>
    public static listItem_GenericItem InstantiateWithSprite(string spritePath, bool showBackground = true, bool useAlternateBG = false, int quantity = -1)
    {
        listItem_GenericItem listItem = Instantiate(UnityEngine.Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        listItem.m_Img.SetSprite(spritePath);

        if (!showBackground && listItem.m_BackgroundImage != null)
        {
            listItem.m_BackgroundImage.enabled = false;
        }
        if (listItem.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                listItem.m_AlternateBackground.enabled = true;
                listItem.m_BackgroundImage.enabled = false;
            }
            else
            {
                listItem.m_AlternateBackground.enabled = false;
            }
        }
        if (quantity > 0)
        {
            listItem.m_TxtQuantity.text = quantity.ToString();
        }

        listItem.SetBonusActive(false);

        return listItem;
    }

    /// <summary>
    /// The tooltip and icon follow the currency ID as in SetupCurrency. With showCurrencyAmount
    /// false, the label is cleared and the bonus hidden whatever the amount; otherwise the bonus is
    /// subtracted from the label as in InstantiateAsItem.
    /// </summary>
    public static listItem_GenericItem InstantiateAsCurrency( int currID, int amount, bool showBackground = true, bool showCurrencyAmount = true, bool useAlternateBG = false, int bonusAmount = 0 )
	{
        listItem_GenericItem listItem = Instantiate(UnityEngine.Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));

        var tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
        if (tooltipButton != null)
        {
            tooltipButton.SetTooltip("currency " + currID);
        }

        switch (currID)
        {
            case (int)Economy.CurrencyType.DAVE_COIN:
                listItem.m_Img.SetSprite("UI_Eco_DaveCoin");
                break;
            case (int)Economy.CurrencyType.GOLD:
                listItem.m_Img.SetSprite("UI_Eco_Coin");
                break;
            case (int)Economy.CurrencyType.CROWNS:
                listItem.m_Img.SetSprite("UI_Eco_Crowns");
                break;
            default:
                Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
                break;
        }

        if (showCurrencyAmount)
        {
            listItem.m_TxtQuantity.text = "x" + (amount - bonusAmount);
            listItem.SetBonusActive(bonusAmount > 0, "+" + bonusAmount);
        }
        else
        {
            listItem.m_TxtQuantity.text = string.Empty;
            listItem.SetBonusActive(false);
        }

        if (!showBackground && listItem.m_BackgroundImage != null)
        {
            listItem.m_BackgroundImage.enabled = false;
        }
        if (listItem.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                listItem.m_AlternateBackground.enabled = true;
                listItem.m_BackgroundImage.enabled = false;
            }
            else
            {
                listItem.m_AlternateBackground.enabled = false;
            }
        }

        return listItem;
    }

	/// <summary>
	/// The quantity label shows the pet's rarity, upper-cased and tinted with the rarity color. The
	/// tooltip is set only when the pet's item record exists. There is no showBackground option, so
	/// the main background stays on unless the alternate one is chosen.
	/// </summary>
	public static listItem_GenericItem InstantiateAsPet( Pet pet, bool useAlternateBG = false )
	{
        listItem_GenericItem listItem = Instantiate(UnityEngine.Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        listItem.m_Img.SetSprite(pet.image);
        listItem.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
        listItem.m_TxtQuantity.color = pet.rarityColor;

        listItem.SetBonusActive(false);

        GSItem currentItem = DB.ItemDB.GetItem( pet.itemID );
        if(currentItem != null)
        {
            var tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
            if (tooltipButton != null)
            {
                tooltipButton.SetCustomTooltipWithImage(pet.localizedName, currentItem.localizedDisplayDescription, pet.image);
            }
        }

        if (listItem.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                listItem.m_AlternateBackground.enabled = true;
                listItem.m_BackgroundImage.enabled = false;
            }
            else
            {
                listItem.m_AlternateBackground.enabled = false;
            }
        }

        return listItem;
	}

    /// <summary>
    /// Same construction as InstantiateAsPet, taking a GSPet.
    /// </summary>
    public static listItem_GenericItem InstantiateAsGSPet(GSPet pet, bool useAlternateBG = false)
    {
        listItem_GenericItem listItem = Instantiate(UnityEngine.Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        listItem.m_Img.SetSprite(pet.image);
        listItem.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
        listItem.m_TxtQuantity.color = pet.rarityColor;

        listItem.SetBonusActive(false);

        GSItem currentItem = DB.ItemDB.GetItem(pet.itemID);
        if (currentItem != null)
        {
            var tooltipButton = listItem.GetComponentInChildren<TooltipButton>();
            if (tooltipButton != null)
            {
                tooltipButton.SetCustomTooltipWithImage(pet.localizedName, currentItem.localizedDisplayDescription, pet.image);
            }
        }

        if (listItem.m_AlternateBackground != null)
        {
            if (useAlternateBG)
            {
                listItem.m_AlternateBackground.enabled = true;
                listItem.m_BackgroundImage.enabled = false;
            }
            else
            {
                listItem.m_AlternateBackground.enabled = false;
            }
        }

        return listItem;
    }

    /// <summary>
    /// Does nothing if the transform has no listItem_GenericItem. Calling it mid-animation resets
    /// the timer to zero, restarting the pop-in. The curve must be non-null, since Update evaluates
    /// it every frame.
    /// </summary>
    public static void Animate(Transform transform, AnimationCurve animationCurve)
    {
        var genericList = transform.GetComponent<listItem_GenericItem>();
        if (genericList == null)
        {
            return;
        }

        if (transform.GetComponent<UIButtonBloop>() != null)
        {
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
        }

        genericList.m_Animating = true;
        genericList.m_Timer = 0f;
        genericList.m_AnimationCurve = animationCurve;
    }

    /// <summary>
    /// Elapsed time is divided by the total duration, so at 0.15 s the curve is sampled at 0.5, and
    /// the result blends the scale from 3 down to 1. LerpUnclamped lets curve values beyond 0 to 1
    /// overshoot, so a value of 1.2 gives scale 0.6. Alpha is time over 0.05 s clamped to 1.
    /// </summary>
    private void Update()
    {
        if (!m_Animating)
        {
            return;
        }

        m_Timer += Time.deltaTime;

        float scaleInterp = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);

        transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3, Vector3.one, scaleInterp);

        m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));

        // Past 0.3 s the curve is sampled beyond 1 and may not return exactly 1, so scale and
        // alpha are snapped to their final values before the hit effect shows and updates stop.
        if (m_Timer > TOTAL_ANIMATION_DURATION)
        {
            transform.localScale = Vector3.one;
            m_Tint.SetAlpha(1f);
            if (m_AnimationHitFX != null)
            {
                m_AnimationHitFX.SetActive(true);
            }
            m_Animating = false;
        }
    }

    /// <summary>
    /// The banner follows active alone, but the bonus text shows only when active and bonusText is
    /// non-empty, so true with no text shows the banner with its text hidden.
    /// </summary>
    private void SetBonusActive(bool active, string bonusText = null)
    {
        if (m_BonusBanner != null)
        {
            m_BonusBanner.SetActive(active);
        }

        if (m_BonusQuantityText != null)
        {
            m_BonusQuantityText.gameObject.SetActive(active && !string.IsNullOrEmpty(bonusText));
            if (active && !string.IsNullOrEmpty(bonusText))
            {
                LocUtil.AssignText(m_BonusQuantityText, bonusText);
            }
        }
    }
}
