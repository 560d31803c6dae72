using System.Linq;

/// <summary>
/// A tiered prize event (event_id, also the name of the store item that opens it): its texts.
/// </summary>
[System.Serializable]
public class GSTieredGacha : GSStaticData<GSTieredGacha>
{
	public string event_id;
	public string title;
	public string desc;
	public string infoTooltipID;

	public static GSTieredGacha ByEventId(string eventID)
	{
		return data.Values.FirstOrDefault(x => x.event_id == eventID);
	}

	public static bool IsTiered(int storeItemID)
	{
		return !string.IsNullOrEmpty(GSTieredGachaItems.IsTiered(storeItemID));
	}
}
