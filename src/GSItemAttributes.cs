using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Values of an item: val1 (e.g. hero class or currency type), val2 (e.g. currency amount), stringValA.
/// </summary>
[System.Serializable]
public class GSItemAttributes : GSStaticData<GSItemAttributes>
{
	public int itemID;
	public int val1;
	public int val2;
	public string stringValA;

	public static List<GSItemAttributes> ByItemId(int itemID)
	{
		return data.Values.Where(x => x.itemID == itemID).ToList();
	}
}
