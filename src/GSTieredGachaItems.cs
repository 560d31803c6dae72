using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A card kind on a tiered prize board: how many of it, its prize box (gacha_id), its look, and
/// its price, an item (item_required_id, item_required_qty) or else crowns (crown_cost).
/// </summary>
[System.Serializable]
public class GSTieredGachaItems : GSStaticData<GSTieredGachaItems>
{
	public string event_id;
	public int store_item_id;
	public string gacha_id;
	public int quantity;
	public int item_required_id;
	public int item_required_qty;
	public int crown_cost;
	public string object_image;
	public string spine_animation;
	public string sequence_box;
	public string tooltipID;

	public static List<GSTieredGachaItems> ByEventId(string eventID)
	{
		return data.Values.Where(x => x.event_id == eventID).ToList();
	}

	/// <summary>
	/// The tiered event the store item belongs to, or null.
	/// </summary>
	public static string IsTiered(int storeItemID)
	{
		GSTieredGachaItems row = data.Values.FirstOrDefault(x => x.store_item_id == storeItemID);
		return row != null ? row.event_id : null;
	}

	public int GetAmountRequired()
	{
		return item_required_id > 0 ? item_required_qty : crown_cost;
	}

	public int GetOwnedAmount()
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user == null) return 0;
		if (item_required_id > 0)
		{
			int count;
			return user.items != null && user.items.TryGetValue(item_required_id, out count) ? count : 0;
		}
		long crowns;
		return user.currency != null && user.currency.TryGetValue((int)LocalUser.CurrencyEnum.crowns, out crowns) ? (int)crowns : 0;
	}

	public string GetIcon()
	{
		if (item_required_id > 0)
		{
			GSItem item = DB.ItemDB.GetItem(item_required_id);
			return item != null ? item.img : string.Empty;
		}
		return DB.ItemDB.CurrencySpritePath(LocalUser.CurrencyEnum.crowns);
	}

	public void SetTooltip(TooltipButton tooltip)
	{
		tooltip.SetTooltip(tooltipID);
	}
}
