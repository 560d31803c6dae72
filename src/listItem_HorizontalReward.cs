/*
 * Builds horizontal reward cells from one prefab loaded from Resources. CreateRewardItems expands
 * crafting and multipurpose items into at most three cells, while any other item becomes a single
 * cell, and it places every cell in the container. InstantiateAsItem picks a factory by item
 * category. Each factory instantiates the prefab and calls a Setup method, which activates the
 * matching visual group (generic image, hero piece or hero portrait), writes the quantity text,
 * and sets up the tooltip or click handler. Hero and hero-piece cells keep a Character so that a
 * click can open the hero info menu.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class listItem_HorizontalReward : MonoBehaviour
{

    #region Inspector members

    public GameObject heroPieceParent;
    public SpriteSwapper heroPieceImage;
    public SpriteSwapper rewardImage;
    public GameObject heroParent;
    public SimpleCharacterPortrait heroPortrait;
    public Text quantityText;
    public GameObject itemBG;
    public TooltipButton m_Tooltip;

    #endregion

    /// <summary>
    /// Set by InstantiateAsGeneric before SetupAsGeneric runs, because SetupAsGeneric reads it to
    /// choose the tooltip.
    /// </summary>
    protected GSItem m_Item;

    /// <summary>
    /// Built during hero or hero-piece setup and handed to Menu_HeroInfo when the cell's button is
    /// clicked.
    /// </summary>
    private Character m_CachedHero;
    private Button m_HeroButton;

    #region Public Static Interface

    public static void CreateRewardItems(GSItem item, int quantity, Transform container)
    {
        // Caps the crafting and multipurpose expansions. The inner break leaves only the foreach,
        // and the break after the loop ends the case.
        int maxItemRewards = 3;
        int itemRewardsCount = 0;

        switch (item.category)
        {
            case (int)ItemCategory.CraftingItem:
                foreach (var itemQC in DB.CraftingDB.FlattenItemQC(item.ID))
                {
                    if (itemRewardsCount >= maxItemRewards)
                    {
                        break;
                    }

                    // Crafting entries show only their minimum quantity, never a range.
                    var quantityMin = itemQC.minQuantity;
                    var listItemGeneric = InstantiateAsItem(itemQC.item, quantityMin);
                    // Parenting with worldPositionStays false, then resetting scale and anchored
                    // position, makes the cell sit in the container rather than keep its prefab
                    // transform.
                    listItemGeneric.transform.SetParent(container, false);
                    listItemGeneric.GetComponent<RectTransform>().localScale = Vector3.one;
                    listItemGeneric.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    itemRewardsCount++;
                }
                break;
            case (int)ItemCategory.MultiPurposeItem:
                List<DB.CraftingDB.QuantityChanceItem> flattenedQCs = DB.CraftingDB.FlattenMultipurposeQC(item.name_id);

                foreach (var qc in flattenedQCs)
                {
                    if (itemRewardsCount >= maxItemRewards)
                    {
                        break;
                    }

                    var quantityMin = qc.minQuantity;
                    var quantityMax = qc.maxQuantity;

                    listItem_HorizontalReward listItemGeneric;

                    // Currency entries use the currency sprite but still pass qc.item. The tooltip
                    // therefore comes from that item unless the item is multipurpose or null.
                    if (qc.currencyType != LocalUser.CurrencyEnum.none)
                    {
                        string spriteName = DB.ItemDB.CurrencySpritePath(qc.currencyType);
                        listItemGeneric = listItem_HorizontalReward.InstantiateAsGeneric(spriteName, quantityMin, qc.item, quantityMax);
                    }
                    else
                    {
                        listItemGeneric = InstantiateAsItem(qc.item, quantityMin, quantityMax);
                    }

                    listItemGeneric.transform.SetParent(container, false);
                    listItemGeneric.GetComponent<RectTransform>().localScale = Vector3.one;
                    listItemGeneric.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    itemRewardsCount++;
                }
                break;
            default:
                // Any other category becomes one cell that shows the caller's quantity.
                var listItem = InstantiateAsItem(item, quantity);
                listItem.transform.SetParent(container, false);
                listItem.GetComponent<RectTransform>().localScale = Vector3.one;
                listItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                break;
        }
    }

    public static listItem_HorizontalReward InstantiateAsItem(GSItem item, int quantity = 1, int max = -1)
    {
        switch (item.category)
        {
            case (int)ItemCategory.Hero:
                // The class ID is read from val1 of the item's first attribute record.
                // FirstOrDefault yields null when the item has no attribute records.
                GSItemAttributes itemAttribute = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
                GSCharacter sCharacter = GSCharacter.ByClassID(itemAttribute.val1);
                return InstantiateAsHero(sCharacter, quantity);
            case (int)ItemCategory.HeroPiece:
                return InstantiateAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity, max);
            case (int)ItemCategory.Currency:
                // Currency cells show the amount stored for the currency item; the quantity
                // argument is not used here.
                return InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(item.ID), DB.ItemDB.CurrencyAmount(item.ID), item, max);
            case (int)ItemCategory.Consumable:
            case (int)ItemCategory.SummoningKey:
            case (int)ItemCategory.Future:
                return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);
            case (int)ItemCategory.Pet:
                GSPet pet = GSPet.ByItemID(item.ID);
                // Pet cells always pass quantity 1, and SetupAsGSPet leaves the quantity text
                // empty anyway.
                return InstantiateAsPet(item, pet, 1);
            case (int)ItemCategory.AvatarPortrait:
                return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);
            case (int)ItemCategory.AvatarFrame:
                return InstantiateAsGeneric(item.img != null ? item.img : string.Empty, quantity, item, max);
            default:
                // An unhandled category logs its enum name and returns a blank cell, so the caller
                // still gets an object to parent.
                Debug.LogError(MethodBase.GetCurrentMethod().DeclaringType.Name + ": Couldn't handle item category: " + (ItemCategory)item.category);
                return Instantiate();
        }
    }

    public static listItem_HorizontalReward InstantiateAsGeneric(string spriteName, int quantity, GSItem item, int max = -1)
    {
        listItem_HorizontalReward listItemGeneric = Instantiate();
        listItemGeneric.m_Item = item;
        listItemGeneric.SetupAsGeneric(spriteName, quantity, max);
        return listItemGeneric;
    }

    public static listItem_HorizontalReward InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity, int max = -1)
    {
        listItem_HorizontalReward listItemGeneric = Instantiate();
        listItemGeneric.SetupAsHeroPiece(staticCharacter, quantity, max);
        return listItemGeneric;
    }

    public static listItem_HorizontalReward InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null)
    {
        listItem_HorizontalReward listItemGeneric = Instantiate();
        listItemGeneric.SetupAsHero(staticCharacter, quantity);
        return listItemGeneric;
    }

    public static listItem_HorizontalReward InstantiateAsPet(GSItem item, GSPet pet, int quantity)
    {
        listItem_HorizontalReward listItemGeneric = Instantiate();
        listItemGeneric.SetupAsGSPet(item, pet, quantity);
        return listItemGeneric;
    }

    private static listItem_HorizontalReward Instantiate()
    {
        // Loads the prefab from Resources on every call and returns a new copy; nothing is cached
        // here.
        return GameObject.Instantiate(Resources.Load<listItem_HorizontalReward>(ResourcePaths.LISTITEM_HORIZONTALREWARD_RESOURCES_PATH));
    }

    #endregion

    #region Protected Interface

    public void SetupAsGeneric(string spriteName, int quantity, int max = -1)
    {
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(spriteName);

        // Shows a range only when max exceeds quantity. Quantity 5 with max 10 gives "x5 - x10";
        // max -1 or max 5 gives "x5".
        quantityText.text = "x" + quantity + ((max > 0 && max > quantity) ? " - x" + max : string.Empty);

        // The item tooltip is used when both the tooltip and the item exist and the item is not
        // multipurpose. Otherwise the sprite name decides, with "Crowns" checked before "Coin";
        // any other name leaves the tooltip as it was.
        if (m_Tooltip != null && m_Item != null && m_Item.category != (int)ItemCategory.MultiPurposeItem)
        {
            m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img);
        }
        else if (spriteName.Contains("Crowns"))
        {
            m_Tooltip.SetTooltip("Crowns");
        }
        else if (spriteName.Contains("Coin"))
        {
            m_Tooltip.SetTooltip("Coins");
        }
    }

    public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity, int max = -1)
    {
        heroPieceParent.SetActive(true);
        heroPieceImage.SetSprite(staticCharacter.image);

        quantityText.text = "x" + quantity + ((max > 0 && max > quantity) ? " - x" + max : string.Empty);

        m_CachedHero = Character.FromCharacter(staticCharacter, 0, 0, -1);
        m_HeroButton = GetComponent<Button>();

        // If the cell has a Button, clicking it opens hero info and the hover tooltip is disabled.
        // Without a Button, the tooltip shows the hero's name and story instead.
        if (m_HeroButton != null)
        {
            m_HeroButton.onClick.AddListener(OnHeroTokenClicked);

            if (m_Tooltip != null)
            {
                m_Tooltip.enabled = false;
            }
        }
        else if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithHeroCard(staticCharacter.localizedDisplayName + " " + staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id);
        }
    }

    public void SetupAsHero(GSCharacter staticCharacter, int quantity)
    {
        heroParent.SetActive(true);
        heroPortrait.InitializeStaticCharacter(staticCharacter, string.Empty);

        // Heroes never show a range; the quantity is printed as a single count.
        quantityText.text = "x" + quantity;

        m_CachedHero = Character.FromCharacter(staticCharacter, 0, 0, -1);
        m_HeroButton = GetComponent<Button>();

        if (m_HeroButton != null)
        {
            m_HeroButton.onClick.AddListener(OnHeroButtonClicked);

            if (m_Tooltip != null)
            {
                m_Tooltip.enabled = false;
            }
        }
        else if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithHeroToken(staticCharacter.localizedDisplayName + " " + staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id);
        }
    }

    public void SetupAsGSPet(GSItem item, GSPet pet, int quantity)
    {
        rewardImage.gameObject.SetActive(true);
        rewardImage.SetSprite(pet.image);

        quantityText.text = string.Empty;
        quantityText.color = pet.rarityColor;

        if (m_Tooltip != null)
        {
            m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", item.localizedDisplayDescription, pet.image);
        }
    }
    #endregion

    #region Callback Methods

    private void OnHeroButtonClicked()
    {
        // Opens the hero info menu and sets it up with the cached Character in the open callback.
        // The token handler below differs only by passing true.
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
        {
            menu.Setup(m_CachedHero, false);
        });
    }

    private void OnHeroTokenClicked()
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
        {
            menu.Setup(m_CachedHero, true);
        });
    }

    #endregion
}
