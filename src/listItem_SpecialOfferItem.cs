/*
 * Creates special-offer reward rows from items and picks a layout by item category: heroes,
 * currency, hero pieces, energy and plain sprite items. Every factory method loads a fresh copy of
 * one prefab from Resources. It then fills the copy through setup methods and fields inherited
 * from listItem_HorizontalReward. A hero the current user already owns is shown as hero pieces
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;
using DB;
using System.Collections.Generic;
using System.Linq;
/// <summary>
/// Populates an individual item for special offers(deals)
/// </summary>
public class listItem_SpecialOfferItem : listItem_HorizontalReward
{

    /// <summary>
    /// Chooses how to instatiate special offer item based on category
    /// </summary>
    /// <param name="item"></param>
    /// <param name="quantity"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static listItem_SpecialOfferItem InstantiateAsItem(GSItem item, int quantity = 1, int max = -1)
    {
        switch (item.category)
        {
            case (int)ItemCategory.Hero:
                // Hero items take their class ID from the first attribute's val1, so they need at
                // least one attribute; FirstOrDefault on an empty list gives null, and reading
                // val1 would then throw.
                return InstantiateAsHero(GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault().val1), quantity, item);
            // Currency uses ItemDB's sprite path and amount, ignoring the quantity argument.
            case (int)ItemCategory.Currency:
                //special case to display currency icons with their respective amounts
                return InstantiateAsGeneric(ItemDB.CurrencySpritePath(item.ID, false), ItemDB.CurrencyAmount(item.ID), item);
            case (int)ItemCategory.HeroPiece:
                return InstantiateAsHeroPiece(GSCharacter.ByClassID(ClassDB.GetRankupItemClass(item.ID)), quantity);
            case 18:
                // Items with category 18 are drawn by InstantiateAsEnergy, which ignores quantity.
                return InstantiateAsEnergy(item);
            case 24:
                string img;
                if (item.img != null)
                    img = item.img;
                else
                    img = string.Empty;

                listItem_SpecialOfferItem aBoostItem = InstantiateAsGeneric(img, quantity, item);

                // Items with category 24 get a tooltip listing the possible reward of the guild
                // gift matched by name_id, so a matching guild gift must exist.
                GSGuildGifts guildGift = GSGuildGifts.ByNameId(item.name_id);
                aBoostItem.m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", guildGift.reward_item_id);

                return aBoostItem;
            case 27:
                string rangeImg;
                if (item.img != null)
                    rangeImg = item.img;
                else
                    rangeImg = string.Empty;

                // Only category 27 passes max, which turns the quantity text into a range.
                return InstantiateAsGeneric(rangeImg, quantity, item, max);
            default:break;

        }

        string spriteName;
        if (item.img != null)
        {
            spriteName = item.img;
        }
        else
        {
            spriteName = string.Empty;
        }
        return InstantiateAsGeneric(spriteName, quantity, item);
    }

    public static listItem_SpecialOfferItem InstantiateAsGeneric(string spriteName, int quantity, GSItem item, int max = -1)
    {
        listItem_SpecialOfferItem aListItem = Instantiate();
        aListItem.m_Item = item;
        aListItem.SetupAsGeneric(spriteName, quantity);
        // Example: quantity 2 with max 5 gives x2 - x5; quantity 5 with max 5 gives x5; quantity 0
        // blanks the label.
        aListItem.quantityText.text = "x" + quantity + (max > 0 && max > quantity ? " - x" + max : string.Empty);
        if (quantity <= 0)
            aListItem.quantityText.text = string.Empty;
        return aListItem;
    }

    public static listItem_SpecialOfferItem InstantiateAsEnergy(GSItem item)
    {
        int amount = 1;
        // An item without attributes counts as 1 energy.
        GSItemAttributes attr = DB.ItemDB.GetItemAttributes(item.ID).FirstOrDefault();
        if (attr != null)
        {
            amount = attr.val1;
        }

        return InstantiateAsGeneric("UI_Eco_Energy", amount, item);
    }

    public static listItem_SpecialOfferItem InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        listItem_SpecialOfferItem aListItem = Instantiate();
        aListItem.SetupAsHeroPiece(staticCharacter, quantity);
        return aListItem;
    }

    public static listItem_SpecialOfferItem InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null)
    {
        // For an owned hero the amount comes from the last attribute with a non-empty stringValA.
        // That value is read as a summon key ID whose summon group supplies heroPiecesMin, and
        // with no such attribute the amount stays 0.
        if(BlitzHelper.currentUser.GetUnitByClassID(staticCharacter.classID) != null)
        {
            // If user has hero give back Hero Pieces
            string imgString = null;
            var heroPiecesAmount = 0;
            if (aItem != null)
            {
                List<GSItemAttributes> allItemAttributes = DB.ItemDB.GetItemAttributes(aItem.ID);
                foreach (var itemAttribute in allItemAttributes)
                {
                    if (!string.IsNullOrEmpty(itemAttribute.stringValA))
                    {
                        imgString = itemAttribute.stringValA;
                    }
                }
            }
            if (!string.IsNullOrEmpty(imgString))
            {
                heroPiecesAmount = GSSummonGroup.BySummonGroupID(GSStaticData<GSSummonKey>.ByID(imgString).summonGroupID).heroPiecesMin;
            }

            return InstantiateAsHeroPiece(staticCharacter,heroPiecesAmount);
        }

        listItem_SpecialOfferItem aListItem = Instantiate();
        aListItem.SetupAsHero(staticCharacter, quantity);
        aListItem.quantityText.text = "x" + quantity;
        if (quantity <= 0)
            aListItem.quantityText.text = string.Empty;

        // Hero rows hide the item background.
        aListItem.itemBG.SetActive(false);
        return aListItem;
    }

    private static listItem_SpecialOfferItem Instantiate()
    {
        // Calls the inherited UnityEngine.Object.Instantiate with the loaded prefab, since this
        // overload takes no arguments. If no prefab exists at the resource path, Resources.Load
        // returns null and Instantiate throws.
        return Instantiate(Resources.Load<listItem_SpecialOfferItem>(ResourcePaths.LISTITEM_SPECIALOFFER_RESOURCES_PATH));
    }
}
