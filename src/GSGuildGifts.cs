using System.Linq;

/// <summary>
/// A gift guild members receive (by its name_id): its texts, chest art, the item it gives, and
/// whether the giver is shown.
/// </summary>
[System.Serializable]
public class GSGuildGifts : GSStaticData<GSGuildGifts>
{
	public string name_id;
	public string title;
	public string desc;
	public string img;
	public string chestArt;
	public int reward_item_id;
	public bool show_giver;

	public static GSGuildGifts ByNameId(string nameId)
	{
		return data.Values.FirstOrDefault(x => x.name_id == nameId);
	}
}
