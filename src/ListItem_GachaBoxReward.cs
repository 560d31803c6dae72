/*
 * Shows one slot of a gacha box: its reward, how many pulls of it remain, and a rare or generic
 * banner. Initialize takes the list entry and pull counts, then shows either an item icon, a hero
 * card or a hero-piece image, chosen by the reward's category. Pulled, Reset and SetCountPulled
 * update the count and redraw the greyed "expended" state and the banner. Hero cards and hero
 * pieces also wire the hero button to open the static hero info menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_GachaBoxReward : MonoBehaviour
{
    [SerializeField]
    private UITintable m_MainPanel;

    [SerializeField]
    private GameObject m_ItemPanel;

    [SerializeField]
    private GameObject m_HeroPanel;

    [SerializeField]
    private GameObject m_ExpendedPanel;

	[SerializeField]
	private GameObject m_HeroPieceImage;

    [SerializeField]
    private SpriteSwapper m_HeroImage;

    [SerializeField]
    private SpriteSwapper m_ItemImage;

    [SerializeField]
    private Text m_QuantityText;

    [SerializeField]
    private SimpleCharacterPortrait m_HeroCard;

    [SerializeField]
    private GameObject m_RareBanner;

    [SerializeField]
    private GameObject m_GenericBanner;

    [SerializeField]
    private Text m_BannerText;

    [SerializeField]
    private TooltipButton m_Tooltip;

    [SerializeField]
    private UIButtonBloop m_TooltipBloop;

	[SerializeField]
	private Button m_HeroButton;

    /// <summary>
    /// Null until Initialize and again after Clear; SetCountPulled only shows banners while it is
    /// set.
    /// </summary>
    private GSGachaList m_GachaListItem;

    private int m_CountPulled;
    private int m_MaxPulls;

    private Character m_Character;

    public void Initialize(GSGachaList gachaListItem, int collectedCount, int collectedMax)
    {
        gameObject.SetActive(true);

        m_GachaListItem = gachaListItem;

        m_MaxPulls = collectedMax;
        SetCountPulled(collectedCount);

		// Listeners are removed first so a reused slot does not stack click handlers from earlier
		// setups.
		m_HeroButton.onClick.RemoveAllListeners();

		var qcList = DB.CraftingDB.FlattenItemQC(gachaListItem.ItemID);

		var gsItem = DB.ItemDB.GetItem(gachaListItem.ItemID);
		int quantity = 1;
		// A container with exactly one content is shown as that content and its minimum quantity;
		// otherwise the entry's own item is shown with quantity 1.
		if (qcList.Count == 1)
		{
			gsItem = qcList[0].item;
			quantity = qcList[0].minQuantity;
		}

        switch ((ItemCategory)gsItem.category)
        {
            case ItemCategory.Unit:
            {
                // For unit items the first attribute's val1 is used as the character class ID;
                // with no attributes or no match, an error is logged and the slot is left as it
                // was.
                var itemAttributeList = DB.ItemDB.GetItemAttributes(gsItem.ID);
                GSCharacter staticCharacter = itemAttributeList.Count > 0 ? GSCharacter.ByClassID(itemAttributeList[0].val1) : null;
                
                if (staticCharacter == null)
                {
                    Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit type item \"" + gsItem.name + "\" with id \"" + gsItem.ID + "\".");
                }
                else
                {
                    InitializedHeroCard(staticCharacter);
                }
            }
            break;
            case ItemCategory.UnitPiece:
            {
                // Unit pieces find their character through the item's token ID.
                GSCharacter staticCharacter = GSCharacter.ByTokenID(gsItem.ID);

				if (staticCharacter == null)
                {                    
                    Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit piece type item \"" + gsItem.name + "\" with id \"" + gsItem.ID + "\".");
				}
				else
                {
                    InitializedHeroPiece(staticCharacter, quantity);
                }
            }
            break;
            case ItemCategory.GiveCurrency:
            {
                // Currency rewards use the currency's sprite and amount rather than the flattened
                // quantity.
                InitializeItem(gsItem, DB.ItemDB.CurrencySpritePath(gsItem.ID), DB.ItemDB.CurrencyAmount(gsItem.ID));
            }
            break;
            case ItemCategory.Xp:
            {
				// XP rewards show the flattened quantity when it is above 1, else the item's loot
				// token amount.
				InitializeItem(gsItem, gsItem.img, quantity > 1 ? quantity : DB.ItemDB.LootTokenAmount(gsItem.ID));
			}
			break;
            case ItemCategory.GuildGift:
            {
                InitializeItem(gsItem, gsItem.img, quantity);

                GSGuildGifts guildGift = GSGuildGifts.ByNameId(gsItem.name_id);
                // Guild gifts additionally get a chance tooltip listing the gift's possible reward
                // item.
                m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", guildGift.reward_item_id);
            }
            break;
            default:
            {
				InitializeItem(gsItem, gsItem.img, quantity);
			}
			break;
        }
    }

    public void Clear()
    {
        m_GachaListItem = null;
        m_MaxPulls = 0;
        m_CountPulled = 0;

        m_HeroButton.onClick.RemoveAllListeners();
    }

    public GSGachaList GetGachaListItem()
    {
        return m_GachaListItem;
    }

    /// <summary>
    /// Max pulls minus pulls made, e.g. 5 - 2 = 3; after Clear both are 0.
    /// </summary>
    public int GetPullsRemaining()
    {
        return m_MaxPulls - m_CountPulled;
    }

    public void Pulled()
    {
        SetCountPulled(m_CountPulled + 1);
    }

    public void Reset()
    {
        SetCountPulled(0);
    }

    public void SetCountPulled(int countPulled)
    {
        m_CountPulled = countPulled;

        // A slot counts as expended once pulls reach the maximum, e.g. 3 of 3; with a maximum of 0
        // it is always expended.
        bool expended = m_CountPulled >= m_MaxPulls;
        if (expended)
        {
            m_ExpendedPanel.SetActive(true);
            m_MainPanel.SetTint(Color.grey);
        }
        else
        {
            m_ExpendedPanel.SetActive(false);
            m_MainPanel.SetTint(Color.white);
        }

        // Slots with more than one pull show how many are left, using the rare or generic banner;
        // single-pull slots show the rare banner only if rare, and otherwise no banner.
        if (m_GachaListItem != null && m_MaxPulls > 1)
        {
            m_RareBanner.SetActive(m_GachaListItem.rare);
            m_GenericBanner.SetActive(!m_GachaListItem.rare);
            m_BannerText.gameObject.SetActive(true);
			LocUtil.AssignText(m_BannerText, string.Format(I2.Loc.ScriptLocalization.TXT_UI_Gacha_Left.ToUpper(), GameUtil.FormatNumber(m_MaxPulls - m_CountPulled)));
        }
        else if (m_GachaListItem != null && m_GachaListItem.rare)
        {
            m_RareBanner.SetActive(true);
            m_GenericBanner.SetActive(false);
            m_BannerText.gameObject.SetActive(true);
			LocUtil.AssignText(m_BannerText, I2.Loc.ScriptLocalization.TXT_UI_Gacha_Rare.ToUpper());
        }
        else
        {
            m_RareBanner.SetActive(false);
            m_GenericBanner.SetActive(false);
            m_BannerText.gameObject.SetActive(false);
        }
    }

    private void InitializeItem(GSItem item, string image, int quantity)
    {
        m_ItemPanel.SetActive(true);
        m_HeroPanel.SetActive(false);
	    m_HeroPieceImage.SetActive(false);

        m_ItemImage.gameObject.SetActive(true);
        m_ItemImage.SetSprite(image);

        LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(quantity));

        m_Tooltip.m_Interactable = true;
        // The tooltip always uses the item's own image, even when the slot shows a different
        // sprite such as a currency icon.
        m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);

        m_TooltipBloop.m_TransformToBloop = m_ItemImage.transform;
    }

	private void InitializedHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        m_ItemPanel.SetActive(true);
        m_HeroPanel.SetActive(false);
	    m_HeroPieceImage.SetActive(true);

        m_ItemImage.gameObject.SetActive(false);
	    m_Tooltip.m_Interactable = false;

        m_HeroImage.SetSprite(staticCharacter.image);

        LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(quantity));

	    m_TooltipBloop.m_TransformToBloop = m_HeroPanel.transform;

		m_HeroButton.onClick.AddListener(OnTokenHeroClicked);
	    // A level-0 character is built from the static data for the hero info menu.
	    m_Character = Character.FromCharacter(staticCharacter, 0, 0);
	}

    private void InitializedHeroCard(GSCharacter staticCharacter)
    {
        m_ItemPanel.SetActive(false);
        m_HeroPanel.SetActive(true);

        m_HeroCard.InitializeStaticCharacter(staticCharacter, string.Empty);

        m_Tooltip.m_Interactable = false;

        m_TooltipBloop.m_TransformToBloop = m_HeroPanel.transform;
	    
		m_HeroButton.onClick.AddListener(OnHeroButtonClicked);
		m_Character = Character.FromCharacter(staticCharacter, 0, 0);
	}


	/// <summary>
	/// Hero cards open hero info with false and hero pieces with true as the second SetupFromStatic
	/// argument.
	/// </summary>
	private void OnHeroButtonClicked()
	{
		if (m_Character != null)
		{
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
			{
				menu.SetupFromStatic(m_Character, false);
			});
		}
	}

	private void OnTokenHeroClicked()
	{
		if (m_Character != null)
		{
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
			{
				menu.SetupFromStatic(m_Character, true);
			});
		}
	}
}
