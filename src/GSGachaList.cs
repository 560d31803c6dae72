using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A prize in a prize box: the item, how many of it the box holds, and whether it is a rare prize.
/// </summary>
[System.Serializable]
public class GSGachaList : GSStaticData<GSGachaList>
{
	public string GachaBoxID;
	public int ItemID;
	public int Quantity;
	public bool rare;

	public static List<GSGachaList> ByGachaBoxID(string gachaBoxID)
	{
		return data.Values.Where(x => x.GachaBoxID == gachaBoxID).ToList();
	}
}
