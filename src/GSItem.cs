using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An item: heroes, hero pieces, currencies, keys, packs... category holds an ItemCategory value.
/// </summary>
[System.Serializable]
public class GSItem : GSStaticData<GSItem>
{
	public int ID;
	public string name;
	public string name_id;
	public string description;
	public int category;
	public int rarity;
	public int property;
	public string img;

	public string localizedDisplayName { get { return LocUtil.Localize(name_id); } }
	public string localizedDisplayDescription { get { return LocUtil.Localize(description); } }

	public static List<GSItem> ByCategoryId(int categoryId)
	{
		return data.Values.Where(x => x.category == categoryId).ToList();
	}

	public static GSItem ByNameId(string nameId)
	{
		return data.Values.FirstOrDefault(x => Core.Str.Equals(x.name_id, nameId));
	}

	/// <summary>
	/// The currency item that gives this currency; among several, the one whose amount is nearest.
	/// </summary>
	public static GSItem GetCurrency(LocalUser.CurrencyEnum currency, int amount)
	{
		return data.Values.Where(x => x.category == (int)ItemCategory.GiveCurrency && DB.ItemDB.CurrencyType(x.ID, false) == (int)currency)
			.OrderBy(x => System.Math.Abs(DB.ItemDB.CurrencyAmount(x.ID) - amount)).FirstOrDefault();
	}
}
