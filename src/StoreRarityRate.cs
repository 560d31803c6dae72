using System.Linq;

/// <summary>
/// The store's hero price table, one row per rarity.
/// </summary>
[System.Serializable]
public class StoreRarityRate : RarityRate
{
	public static RarityRate ByRarity(int rarity)
	{
		return data == null ? null : data.Values.FirstOrDefault(x => x.rarity == rarity);
	}
}
