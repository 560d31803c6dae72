/*
 * Fills one row of a gauntlet reward list, either from a concrete GSItem or from a bare category
 * and rarity pair. The GSItem overload branches on item category into one of three display
 * set-ups: hero card, hero piece, or plain item image. Both overloads then write the quantity
 * label, pick a chance banner and activate the row. The hero set-ups store the character in
 * m_StaticCharacter, which the click handlers later read to open the hero info menu.
 */
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listItem_GauntletRewardInfo : MonoBehaviour
{
    [SerializeField] private UITintable   m_MainPanel      = null;
    [SerializeField] private GameObject   m_ItemPanel      = null;
    [SerializeField] private GameObject   m_HeroPanel      = null;
    [SerializeField] private GameObject   m_HeroPieceImage = null;
    [SerializeField] private SpriteSwapper  m_HeroImage        = null;
    [SerializeField] private SpriteSwapper  m_ItemImage        = null;
    [SerializeField] private Text         m_QuantityText   = null;
    [SerializeField] private SimpleCharacterPortrait m_HeroCard = null;
    [SerializeField] private GameObject   m_AlwaysBanner   = null;
    [SerializeField] private GameObject   m_HighBanner     = null;
    [SerializeField] private GameObject   m_LowBanner      = null;
    [SerializeField] private Text         m_BannerText     = null;
    [SerializeField] private TooltipButton    m_Tooltip        = null;
    [SerializeField] private UIButtonBloop m_TooltipBloop = null;

    /// <summary>
    /// Indexed by the rarity argument of the category overload, so for unit pieces rarity must lie
    /// in 0 to 4; the paired tooltip array uses the same index.
    /// </summary>
    private static readonly string[] TOKEN_IMAGES_BY_RARITY = new string[]
    {
          "Ico_Token_Common"
        , "Ico_Token_Rare"
        , "Ico_Token_VeryRare"
        , "Ico_Token_Epic"
        , "Ico_Token_Legendary"
    };
    private static readonly string[] TOKEN_TOOLTIPS_BY_RARITY = new string[]
    {
          "CommonTokens"
        , "RareTokens"
        , "VeryRareTokens"
        , "EpicTokens"
        , "LegendaryTokens"
    };

    /// <summary>
    /// Gem rarities run 0 to 2; the awakeGem branch indexes this array and GEM_TOOLTIPS_BY_RARITY
    /// with the same rarity value.
    /// </summary>
    private static readonly string[] GEM_IMAGES_BY_RARITY = new string[]
    {
          "Ico_Gems_Lesser"
        , "Ico_Gems_Giant"
        , "Ico_Gems_Titan"
    };
    private static readonly string[] GEM_TOOLTIPS_BY_RARITY = new string[]
    {
          "LesserGems"
        , "GiantGems"
        , "TitanGems"
    };

    /// <summary>
    /// Set only by the two hero set-up methods; the click handlers do nothing while it is null.
    /// </summary>
    private GSCharacter m_StaticCharacter = null;

    /// <summary>
    /// The quantities passed in are only defaults, because the GiveCurrency and Xp branches
    /// overwrite them before SetQuantity runs. When a hero lookup fails, only an error is logged,
    /// and quantity, chance and activation still run, so the row appears with whatever visuals it
    /// had before.
    /// </summary>
    public void Initialize(GSItem item, int minQuantity, int maxQuantity, int chanceRating, bool ignoreCurrencyAttributes = false)
    {
        switch ((ItemCategory)item.category)
        {
            case ItemCategory.Unit:
                var attributes = ItemDB.GetItemAttributes(item.ID);
                // The class ID comes from the first attribute's val1; an item with no attributes
                // yields null and takes the error path.
                var staticCharacter = attributes.Count > 0 ? GSCharacter.ByClassID(attributes[0].val1) : null;
                if (staticCharacter == null)
                {
                    Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit type item \"" + item.name + "\" with id \"" + item.ID + "\".");
                    break;
                }
                InitializedHeroCard(staticCharacter);
                break;

            case ItemCategory.UnitPiece:
                var staticTokenCharacter = GSCharacter.ByTokenID(item.ID);
                if (staticTokenCharacter == null)
                {
                    Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit piece type item \"" + item.name + "\" with id \"" + item.ID + "\".");
                    break;
                }
                InitializedHeroPiece(staticTokenCharacter);
                break;

            case ItemCategory.GiveCurrency:
                // Unless the caller opts out, both bounds become the same database amount, so
                // SetQuantity prints a single value such as "x50" rather than a range.
                minQuantity = ignoreCurrencyAttributes ? minQuantity : ItemDB.CurrencyAmount(item.ID);
                maxQuantity = ignoreCurrencyAttributes ? maxQuantity : ItemDB.CurrencyAmount(item.ID);
                InitializeItem(item, ItemDB.CurrencySpritePath(item.ID));
                break;
            case ItemCategory.Xp:
                // Xp ignores ignoreCurrencyAttributes and always replaces both bounds with the
                // loot token amount.
                minQuantity = ItemDB.LootTokenAmount(item.ID);
                maxQuantity = ItemDB.LootTokenAmount(item.ID);
                InitializeItem(item, item.img);
                break;
            case ItemCategory.GuildGift:
                InitializeItem(item, item.img);
                // Runs after InitializeItem has already set the image tooltip, so this chance
                // tooltip call is the last one made on m_Tooltip for guild gifts.
                m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", GSGuildGifts.ByNameId(item.name_id).reward_item_id);
                break;
            default:
                InitializeItem(item, item.img);
                break;
        }

        SetQuantity(minQuantity, maxQuantity);
        SetChance(chanceRating);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows a generic token or gem icon chosen by rarity instead of a specific item. Any other
    /// category logs and returns before quantity, chance and activation, so the row's active state
    /// is left as it was.
    /// </summary>
    public void Initialize(ItemCategory category, int rarity, int minQuantity, int maxQuantity, int chanceRating)
    {
        m_ItemPanel.SetActive(true);
        m_HeroPanel.SetActive(false);
        m_HeroPieceImage.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);

        if (category == ItemCategory.UnitPiece)
        {
            m_ItemImage.SetSprite(TOKEN_IMAGES_BY_RARITY[rarity]);
            m_Tooltip.SetTooltip(TOKEN_TOOLTIPS_BY_RARITY[rarity]);
        }
        else if (category == ItemCategory.awakeGem)
        {
            m_ItemImage.SetSprite(GEM_IMAGES_BY_RARITY[rarity]);
            m_Tooltip.SetTooltip(GEM_TOOLTIPS_BY_RARITY[rarity]);
        }
        else
        {
            Debug.LogError("listItem_GauntletRewardInfo.InitializeItem: Category " + category + " is not supported.");
            return;
        }

        m_TooltipBloop.m_TransformToBloop = m_ItemImage.transform;

        SetQuantity(minQuantity, maxQuantity);
        SetChance(chanceRating);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Equal bounds give one value, so 5 and 5 become "x5". A range below 10000 stays on one line,
    /// so 5 and 20 become "x5 - x20". Once the maximum reaches 10000, a line break goes before the
    /// second value, so 500 and 12000 put "x12000" on a new line.
    /// </summary>
    private void SetQuantity(int minQuantity, int maxQuantity)
    {
        if (minQuantity == maxQuantity)
        {
            LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(minQuantity));
        }
        else
        {
            if (maxQuantity < 10000)
            {
                LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(minQuantity) + " - x" + GameUtil.FormatNumber(maxQuantity));
            }
            else
            {
                LocUtil.AssignText(m_QuantityText, "x" + GameUtil.FormatNumber(minQuantity) + " - \nx" + GameUtil.FormatNumber(maxQuantity));
            }
        }

        m_QuantityText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rating 0 shows the low banner and 1 the high banner; any other value, including negatives,
    /// shows the always banner, and exactly one banner is on afterwards. Without m_BannerText
    /// assigned, nothing changes and the banners keep their prefab state.
    /// </summary>
    private void SetChance(int chanceRating)
    {
        if (m_BannerText != null)
        {
            m_BannerText.gameObject.SetActive(true);

            if (chanceRating == 0)
            {
                m_AlwaysBanner.SetActive(false);
                m_HighBanner.SetActive(false);
                m_LowBanner.SetActive(true);
                LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_Low.ToUpper());
            }
            else if (chanceRating == 1)
            {
                m_AlwaysBanner.SetActive(false);
                m_HighBanner.SetActive(true);
                m_LowBanner.SetActive(false);
                LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_High.ToUpper());
            }
            else
            {
                m_AlwaysBanner.SetActive(true);
                m_HighBanner.SetActive(false);
                m_LowBanner.SetActive(false);
                LocUtil.AssignText(m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_Always.ToUpper());
            }
        }
    }

    /// <summary>
    /// The sprite shown can differ from item.img, since currency items pass a currency sprite path,
    /// while the tooltip always uses item.img.
    /// </summary>
    private void InitializeItem(GSItem item, string image)
    {
        m_ItemPanel.SetActive(true);
        m_HeroPanel.SetActive(false);
        m_HeroPieceImage.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);

        m_ItemImage.SetSprite(image);

        m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);

        m_TooltipBloop.m_TransformToBloop = m_ItemImage.transform;
    }

    private void InitializedHeroPiece(GSCharacter staticCharacter)
    {
        m_StaticCharacter = staticCharacter;

        m_ItemPanel.SetActive(true);
        m_HeroPanel.SetActive(false);
        m_HeroPieceImage.SetActive(true);
        m_ItemImage.gameObject.SetActive(false);

        m_HeroImage.SetSprite(staticCharacter.image);

        // With a Button on this object, a tap opens hero info and the tooltip component is
        // disabled. Without one, the tooltip carries the hero token details instead.
        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnHeroTokenClicked);
            m_Tooltip.enabled = false;
        }
        else
        {
            m_Tooltip.SetCustomTooltipWithHeroToken(staticCharacter.localizedDisplayName + " " + staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id);
        }

        // The bloop targets the piece image because the item image is hidden on this path.
        m_TooltipBloop.m_TransformToBloop = m_HeroPieceImage.transform;
    }

    /// <summary>
    /// Works like the hero piece set-up, but hides the item panel and shows the hero panel with a
    /// full character card.
    /// </summary>
    private void InitializedHeroCard(GSCharacter staticCharacter)
    {
        m_StaticCharacter = staticCharacter;

        m_ItemPanel.SetActive(false);
        m_HeroPanel.SetActive(true);

        m_HeroCard.InitializeStaticCharacter(m_StaticCharacter, string.Empty);

        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnHeroButtonClicked);
            m_Tooltip.enabled = false;
        }
        else
        {
            m_Tooltip.SetCustomTooltipWithHeroCard(m_StaticCharacter.localizedDisplayName + " " + m_StaticCharacter.localizedName, m_StaticCharacter.localizedStory, m_StaticCharacter.id);
        }

        m_TooltipBloop.m_TransformToBloop = m_HeroPanel.transform;
    }

    /// <summary>
    /// Builds a Character from the stored static data and opens the hero info menu with it. The
    /// false flag given to SetupFromStatic is the only difference from the token handler.
    /// </summary>
    private void OnHeroButtonClicked()
    {
        if (m_StaticCharacter != null)
        {
            Character instantiatedCharacter = Character.FromCharacter(m_StaticCharacter, 0, 0);
            if (instantiatedCharacter != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
                    delegate (Menu_HeroInfo menu)
                    {
                        menu.SetupFromStatic(instantiatedCharacter, false);
                    });
            }
        }
    }

    private void OnHeroTokenClicked()
    {
        if (m_StaticCharacter != null)
        {
            Character instantiatedCharacter = Character.FromCharacter(m_StaticCharacter, 0, 0);
            if (instantiatedCharacter != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
                    delegate (Menu_HeroInfo menu)
                    {
                        menu.SetupFromStatic(instantiatedCharacter, true);
                    });
            }
        }
    }
}
