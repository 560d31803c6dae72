/// <summary>
/// An in-app product of the store (IAPID as GSStoreItems.IAPID names it) and its store product id.
/// </summary>
[System.Serializable]
public class GSIAPDataIOS : GSStaticData<GSIAPDataIOS>
{
	public int IAPID;
	public string productID;
	public float priceUSD;
}
