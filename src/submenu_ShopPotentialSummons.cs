/*
 * Fills a scroll list with the characters that can be summoned from a store pack or from a summon
 * item. For a pack, it flattens the pack's crafting entries and keeps summon-category items with a
 * positive chance. For an item, it takes that item's characters directly and also applies owning
 * conditions. Both paths go through FillScrollList, which sorts the characters and places those
 * with an owning condition last.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DB;

public class submenu_ShopPotentialSummons : SubMenu, IGameMenu
{
	[SerializeField]
	private ScrollBox summonScrollList;
	[SerializeField]
	private Text txtHeader;
	[SerializeField]
	private Text txtDesc;

    private GSStoreItems m_StoreObj;

	public void Setup(GSStoreItems storeObj) 
	{
        // The zoop starts even when storeObj is null. That case then returns before the menu is
        // activated.
        ZoopAnimation.StartZoop(gameObject);
        if (storeObj == null)
		{
            return;
        }
        m_StoreObj = storeObj;
        txtHeader.text = storeObj.localizedDisplayName;

		gameObject.SetActive(true);

        List<CraftingDB.QuantityChanceItem> CraftingItems = CraftingDB.FlattenCraftQC(m_StoreObj.craftingID);
		List<GSCharacter> possibleSummons = new List<GSCharacter>();
        if (CraftingItems != null && CraftingItems.Count > 0)
        {
            foreach (CraftingDB.QuantityChanceItem qcitemType in CraftingItems)
            {
                if (ItemDB.GetItem(qcitemType.item.ID).category == (int)ItemCategory.Summon && qcitemType.chance>0)
                {
                    // Characters are added per matching item, so a character reachable through
                    // several items appears more than once.
                    possibleSummons.AddRange(GSSummonGroup.CharactersForItemID(qcitemType.item.ID));
                }
            }
        }
        FillScrollList(possibleSummons);
    }

	private void SortHeroesByRarityAndState(ref List<GSCharacter> characters)
	{
		// The second orderby becomes the primary key. Because LINQ ordering is stable, the result
		// is grouped by heroState, with rarity descending inside each group.
		characters = (from x in characters
			orderby x.rarity descending
			orderby x.heroState
			select x).ToList();
	}

    public void Setup(GSItem anItem)
	{
        ZoopAnimation.StartZoop (gameObject);
        txtHeader.text = anItem.localizedDisplayName;

		gameObject.SetActive (true);

        List<GSCharacter> possibleSummons = GSSummonGroup.CharactersForItemID(anItem.ID);
		FillScrollList(possibleSummons, anItem);

    }

	private void FillScrollList(List<GSCharacter> possibleSummons, GSItem anItem = null)
	{
		SortHeroesByRarityAndState(ref possibleSummons);
		summonScrollList.Clear();
		List<RectTransform> noOwningCond = new List<RectTransform>();
		foreach (GSCharacter character in possibleSummons) 
		{
			RectTransform rectTransform = Instantiate(Resources.Load("UI/ListItems/listItem_PossibleSummon") as GameObject).GetComponent<RectTransform>();

			listItem_PossibleSummon li = rectTransform.GetComponent<listItem_PossibleSummon>();
			li.Setup(character.classID);
			if (anItem != null)
			{
				// Summon groups are looked up once per character. Each group whose characterID
				// matches sets the owning condition, so the last match wins.
				List<GSSummonGroup> groups = GSSummonGroup.GetSummonGroupsForItemID(anItem.ID);
				foreach (GSSummonGroup grp in groups)
				{
					if (character.id == grp.characterID)
					{
						li.SetOwningCondition(grp.owningCondition);
					}
				}

			}

			//if the character has an owning condition, push it to the back of the UI line.
			if (li.m_OwningCondition == 0)
			{
				summonScrollList.AddItem(rectTransform);
			}
			else
			{
				noOwningCond.Add(rectTransform);
			}

		}
		// Appending the deferred rows after the loop puts every conditioned character after every
		// unconditioned one, with each set keeping its sorted order.
		for (int i = 0; i < noOwningCond.Count(); i++)
		{
			summonScrollList.AddItem(noOwningCond[i]);
		}
		noOwningCond.Clear();
	}

	public void ChangeTopConfig () {
		if (VillageManager.Instance != null) {
		}
	}
}
