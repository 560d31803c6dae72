/*
 * Renders one tournament week reward: it colors the rank banner, localizes the rank text using
 * rankMin, toggles the FX, and then shows the reward item. Pack and multipurpose items are
 * flattened into quantity-chance entries, and only the first entry is displayed. Each SetupAs*
 * method shows exactly one of the portrait, pet image or item image and records m_Item. Heroes and
 * hero pieces make the button clickable and switch off tooltip interaction, while pets and plain
 * items rely on the tooltip and disable the button. OnButtonClicked then opens hero info only for
 * Unit and UnitPiece rewards.
 */
using System.Collections.Generic;
using System.Linq;
using DB;

using UnityEngine;
using UnityEngine.UI;

public class listItem_PvpSeasonReward : MonoBehaviour
{
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField] private SpriteSwapper m_PetImage;
    [SerializeField] private SpriteSwapper m_ItemImage;
    [SerializeField] private Text m_QuantityText;
    [SerializeField] private Image m_RankBannerImage;
    [SerializeField] private Text m_RankBannerText;
    [SerializeField] private GameObject m_FX;
    [SerializeField] private Button m_Button;
    [SerializeField] private TooltipButton m_Tooltip;

    private GSBigTournamentWeekReward m_RewardData;
    private GSItem m_Item;
    private GSCharacter m_Character;

    public void Setup(GSBigTournamentWeekReward reward)
    {
        m_RewardData = reward;
        // A listener is added on every Setup call, so Setup should run once per instance.
        m_Button.onClick.AddListener(OnButtonClicked);

        m_RankBannerImage.color = m_RewardData.GetBannerColor();
        m_RankBannerText.text = LocUtil.Localize(m_RewardData.rankText, m_RewardData.rankMin);
        m_FX.SetActive(m_RewardData.UseFX);

        GSItem rewardItem = DB.ItemDB.GetItem(m_RewardData.itemID);
        switch ((ItemCategory)rewardItem.category)
        {
            case ItemCategory.Pack:
                {
                    // A pack is expanded into its contents with their quantity ranges. If there is
                    // more than one entry, only the first is shown and a warning is logged. If
                    // there are none, no visual is set up and m_Item stays unset.
                    List<CraftingDB.QuantityChanceItem> items = CraftingDB.FlattenItemQC(rewardItem.ID);
                    if (items.Count > 1)
                    {
                        Debug.LogWarningFormat("Received {0} items in item pack {1}, only 1 is supported", items.Count, rewardItem.ID);
                    }
                    if (items.Count > 0)
                    {
                        SetupWithQuantityChanceItem(items[0]);
                    }
                }
                break;
            case ItemCategory.MultipurposeItem:
                {
                    // Same handling as packs, but the contents come from the multipurpose
                    // flattening.
                    List<CraftingDB.QuantityChanceItem> items = CraftingDB.FlattenMultipurposeQC(rewardItem.id);
                    if (items.Count > 1)
                    {
                        Debug.LogWarningFormat("Received {0} items in item pack {1}, only 1 is supported", items.Count, rewardItem.id);
                    }
                    if (items.Count > 0)
                    {
                        SetupWithQuantityChanceItem(items[0]);
                    }
                }                
                break;
            case ItemCategory.SpiritPet:
                SetupAsPet(rewardItem);
                break;
            case ItemCategory.Unit:
                SetupAsHero(rewardItem);
                break;
            default:
                // Items that are neither packs nor multipurpose show a fixed "x1".
                SetupAsItem(rewardItem, 1, 1);
                break;
        }
    }

    /// <summary>
    /// Routes on the inner item's category. Heroes and pets ignore the range and show "x1". Hero
    /// pieces and other items show "x10" for a range of 10 to 10, or "5-15" for 5 to 15.
    /// </summary>
    private void SetupWithQuantityChanceItem(CraftingDB.QuantityChanceItem quantityChanceItem)
    {
        switch ((ItemCategory)quantityChanceItem.item.category)
        {
            case ItemCategory.Unit:
                SetupAsHero(quantityChanceItem.item);
                break;
            case ItemCategory.SpiritPet:
                SetupAsPet(quantityChanceItem.item);
                break;
            case ItemCategory.UnitPiece:
                SetupAsHeroPiece(quantityChanceItem.item, quantityChanceItem.minQuantity, quantityChanceItem.maxQuantity);
                break;
            default:
                SetupAsItem(quantityChanceItem.item, quantityChanceItem.minQuantity, quantityChanceItem.maxQuantity);
                break;
        }
    }

    private void SetupAsHero(GSItem item)
    {
        m_Item = item;

        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(false);
        m_CharacterPortrait.gameObject.SetActive(true);
        // val1 of the item's first attribute is used as the class ID. The resulting character is
        // kept in m_Character for the click handler.
        m_Character = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(m_Item.ID).FirstOrDefault().val1);
        m_CharacterPortrait.InitializeStaticCharacter(m_Character);
        m_QuantityText.text = "x1";
        m_Tooltip.m_Interactable = false;
        m_Button.interactable = true;
    }

    private void SetupAsHeroPiece(GSItem item, int minQuantity, int maxQuantity)
    {
        m_Item = item;

        m_CharacterPortrait.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);
        m_ItemImage.SetSprite(m_Item.img);
        // The piece shows the item's own image rather than a portrait, but the character is still
        // resolved so the hero menu can open on click.
        m_Character = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(m_Item.ID).FirstOrDefault().val1);
        if(minQuantity == maxQuantity)
        {
            m_QuantityText.text = string.Format("x{0}", minQuantity);
        }
        else
        {
            m_QuantityText.text = string.Format("{0}-{1}", minQuantity, maxQuantity);
        }
        m_Tooltip.m_Interactable = false;
        m_Button.interactable = true;
    }

    private void SetupAsPet(GSItem item)
    {
        m_Item = item;

        m_CharacterPortrait.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(true);
        GSPet pet = GSPet.ByItemID(m_Item.ID);
        m_PetImage.SetSprite(pet.image);
        m_QuantityText.text = "x1";
        // The tooltip title comes from the pet, while the description comes from the reward item.
        m_Tooltip.SetCustomTooltipWithImage(pet.localizedName, m_Item.localizedDisplayDescription, pet.image);
        m_Button.interactable = false;
    }

    private void SetupAsItem(GSItem item, int minQuantity, int maxQuantity)
    {
        m_Item = item;

        m_CharacterPortrait.gameObject.SetActive(false);
        m_PetImage.gameObject.SetActive(false);
        m_ItemImage.gameObject.SetActive(true);
        m_ItemImage.SetSprite(m_Item.img);
        if (minQuantity == maxQuantity)
        {
            m_QuantityText.text = string.Format("x{0}", minQuantity);
        }
        else
        {
            m_QuantityText.text = string.Format("{0}-{1}", minQuantity, maxQuantity);
        }
        m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
        m_Button.interactable = false;
    }

    /// <summary>
    /// The button is interactable only for heroes and hero pieces, so these two branches cover the
    /// clickable cases. Hero pieces pass true as the extra argument to SetupFromStatic.
    /// </summary>
    private void OnButtonClicked()
    {
        if (m_Item.category == (int)ItemCategory.Unit)
        {            
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.SetupFromStatic(m_Character);
            });
        }
        else if(m_Item.category == (int)ItemCategory.UnitPiece)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.SetupFromStatic(m_Character, true);
            });
        }
    }
}
