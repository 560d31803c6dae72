/*
 * Picks the store sprite row for an item by scanning every row of the item's category in
 * enumeration order and returning the first match.
 */
using UnityEngine;

[System.Serializable]
public class GSStoreItemsprite : GSStaticData<GSStoreItemsprite>
{
	public int priority;
	public ItemCategory category;
	public int rarity;
	public int itemID;
	public int currencyType;

	public static GSStoreItemsprite GetSprite(GSItem item)
	{
		ItemCategory category = (ItemCategory)item.category;
		foreach (GSStoreItemsprite cur in data.Values)
		{
			if (cur.category != category)
			{
				continue;
			}

			// A row with an item ID matches only that exact item. A row without one matches awake
			// gems by rarity, currency items by currency type, and any other category
			// unconditionally.
			if (cur.itemID != 0)
			{
				if (cur.itemID == item.ID)
				{
					return cur;
				}
			}
			else
			{
				switch (category)
				{
					case ItemCategory.awakeGem:
						if (cur.rarity == item.rarity)
						{
							return cur;
						}
						continue;
					case ItemCategory.GiveCurrency:
						if (cur.currencyType == DB.ItemDB.CurrencyType(item.ID, false))
						{
							return cur;
						}
						continue;
				}

				return cur;
			}
		}

		return null;
	}
}
