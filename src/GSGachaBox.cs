using System.Linq;

/// <summary>
/// A prize box sold as the store item StoreItem: its look, its tab in the box menu, and whether it
/// can be reset once emptied.
/// </summary>
[System.Serializable]
public class GSGachaBox : GSStaticData<GSGachaBox>
{
	public int StoreItem;
	public int Resettable;
	public string tabName;
	public string tabIcon;
	public bool tabVisible;
	public int tabSortOrder;
	public string backgroundImage;
	public string backgroundColorHex;
	public string bannerColorHex;
	public string Chest;
	public string GachaHeaderText;
	public string BelowChestText;
	public string AboveButtonText;

	public static GSGachaBox ByStoreItemID(int storeItemID)
	{
		return data.Values.FirstOrDefault(x => x.StoreItem == storeItemID);
	}

	public static bool IsGachaBox(int storeItemID)
	{
		return ByStoreItemID(storeItemID) != null;
	}
}
