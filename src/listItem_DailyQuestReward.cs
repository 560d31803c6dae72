/*
 * Shows one reward icon with a count and a tooltip. Two Setup overloads take ready-made strings.
 * The third takes a flattened crafting item, sets the icon, count and tooltip from it, and then
 * overrides them by item category through one of the SetupAs methods. Unit pieces show a hero
 * token image instead of the plain icon and set m_OpenInfoMenu, so that TooltipCallback opens the
 * hero info menu for the character cached by SetupAsUnit.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class listItem_DailyQuestReward : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("rewardIcon")]
    private SpriteSwapper m_RewardIcon;
    [SerializeField]
    [FormerlySerializedAs("rewardCountText")]
    private Text m_RewardCountText;

    [SerializeField]
    private TooltipButton m_Tooltip;

    [SerializeField]
    [FormerlySerializedAs("heroTokenMask")]
    private Image m_HeroTokenMask;
    [SerializeField]
    [FormerlySerializedAs("heroTokenBG")]
    private Image m_HeroTokenBG;
    [SerializeField]
    private SpriteSwapper m_HeroTokenImage;

    private DB.CraftingDB.QuantityChanceItem m_FlattenedItem;
    private System.Action<GSCharacter> m_OnTap;
    private bool m_OpenInfoMenu;
    private GSCharacter m_CachedCharacterReference;


    public void Setup(string rewardIcon, string rewardText, string tooltipID)
    {
        m_RewardIcon.SetSprite(rewardIcon);
        m_RewardCountText.text = rewardText;        
        m_Tooltip.SetTooltip(tooltipID);
    }

    public void Setup(string rewardIcon, string rewardText, string tooltipHeaderText, string tooltipInfoText, string tooltipImage)
    {
        m_RewardIcon.SetSprite(rewardIcon);
        m_RewardCountText.text = rewardText;        
        m_Tooltip.SetCustomTooltipWithImage(tooltipHeaderText, tooltipInfoText, tooltipImage);
        
    }

    public void Setup(DB.CraftingDB.QuantityChanceItem flattenedItem)
    {
        // Resets the per-item state so that values from an earlier unit piece don't carry over.
        // Only SetupAsUnit sets these back to true.
        m_Tooltip.m_JustCallback = false;
        m_OpenInfoMenu = false;

        m_CachedCharacterReference = null;

        m_FlattenedItem = flattenedItem;

        // Runs before the category switch so that the category methods can override the generic
        // icon, count and tooltip.
        SetupIconAndQuantity();
                
        switch ((ItemCategory)m_FlattenedItem.item.category)
        {
            case ItemCategory.GiveCurrency:
                SetupAsCurrency();
                break;
            case ItemCategory.UnitPiece:
                SetupAsUnit();
                break;
            case ItemCategory.staminaItem:
                SetupAsStamina();
                break;
            case ItemCategory.Xp:
                SetupAsXP();
                break;
            default:

                break;
        }
        
        
        // Non-unit items show the plain icon and hide the token parts. Unit pieces show the token
        // background here whether or not SetupAsUnit found a character.
        if(m_FlattenedItem.item.category != (int)ItemCategory.UnitPiece)
        {
            m_RewardIcon.gameObject.SetActive(true);
            m_HeroTokenBG.gameObject.SetActive(false);
            m_HeroTokenMask.enabled = false;
            m_HeroTokenBG.enabled = false;
        }
        else
        {
            m_RewardIcon.gameObject.SetActive(false);
            m_HeroTokenBG.gameObject.SetActive(true);
        }

    }

    private void SetupIconAndQuantity()
    {
        if(!string.IsNullOrEmpty(m_FlattenedItem.item.img))
        {
            m_RewardIcon.SetSprite(DB.ItemDB.LoadSpriteImageName(m_FlattenedItem.item.ID, false));
        }
        m_Tooltip.SetCustomTooltipWithImage(m_FlattenedItem.item.localizedDisplayName, m_FlattenedItem.item.localizedDisplayDescription, m_FlattenedItem.item.img);

        // Example: min 2 and max 2 shows "x2", while min 1 and max 3 shows "x1-3".
        if (m_FlattenedItem.minQuantity == m_FlattenedItem.maxQuantity)
        {
            m_RewardCountText.text = string.Format("x{0}", m_FlattenedItem.minQuantity);
        }
        else
        {
            m_RewardCountText.text = string.Format("x{0}-{1}", m_FlattenedItem.minQuantity, m_FlattenedItem.maxQuantity);
        }

    }

    /// <summary>
    /// Currencies replace the flattened icon and quantity with the currency sprite path and the
    /// amount from ItemDB.
    /// </summary>
    void SetupAsCurrency()
    {
        GSItem item = m_FlattenedItem.item;

        m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, DB.ItemDB.CurrencySpritePath(item.ID, false) );
        m_RewardIcon.SetSprite(DB.ItemDB.CurrencySpritePath(item.ID, false));
        m_RewardCountText.text = string.Format("x{0}", DB.ItemDB.CurrencyAmount(item.ID).ToString());
    }

    void SetupAsUnit()
    {
        // Looks up the character for this token ID. If none is found, the token image, mask and
        // info-menu flag stay in their reset state.
        m_CachedCharacterReference = GSCharacter.ByTokenID(m_FlattenedItem.item.ID);

        if(m_CachedCharacterReference != null)
        {
            m_HeroTokenImage.SetSprite(m_CachedCharacterReference.image);

            m_HeroTokenMask.enabled = true;
            m_HeroTokenBG.enabled = true;

            m_HeroTokenBG.gameObject.SetActive(true);


            string charTitle = m_CachedCharacterReference.localizedDisplayName + " " + m_CachedCharacterReference.localizedName;
            string charInfo = m_CachedCharacterReference.localizedStory;

            m_OpenInfoMenu = true;
            m_Tooltip.m_JustCallback = true;
        }
    }

    /// <summary>
    /// The count becomes the sum of val1 over the item's attributes, replacing the flattened
    /// quantity. Example: attributes with val1 10 and 5 show "x15".
    /// </summary>
    void SetupAsStamina()
    {
        var attribList = DB.ItemDB.GetItemAttributes(m_FlattenedItem.item.ID);
        int val1 = 0; 
        foreach (var item in attribList)
        {
            val1 += item.val1;
        }
        m_RewardCountText.text = string.Format("x{0}", val1);
    }

    /// <summary>
    /// Sums val1 the same way as SetupAsStamina, then sets a fixed icon sprite name.
    /// </summary>
    void SetupAsXP()
    {
        var attribList = DB.ItemDB.GetItemAttributes(m_FlattenedItem.item.ID);
        int val1 = 0; 
        foreach (var item in attribList)
        {
            val1 += item.val1;
        }

        m_RewardCountText.text = string.Format("x{0}", val1);

        m_RewardIcon.SetSprite("UI_Eco_KitsuneToken");
    }

    /// <summary>
    /// Acts only after a unit piece whose character was found; in every other case it does nothing.
    /// </summary>
    public void TooltipCallback()
    {
        if(m_OpenInfoMenu && m_CachedCharacterReference != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.SetupFromStatic(m_CachedCharacterReference, true);
            });
        }
    }
}
