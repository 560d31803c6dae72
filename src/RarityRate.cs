using System.Collections.Generic;

/// <summary>
/// Coin price of a hero of one rarity in the store; classCosts holds prices set for single heroes.
/// </summary>
[System.Serializable]
public class RarityRate : GSStaticData<StoreRarityRate>
{
	public int rarity;
	public int cost;
	public Dictionary<int, int> classCosts;

	public int Cost(int classID)
	{
		int c;
		return classCosts != null && classCosts.TryGetValue(classID, out c) ? c : cost;
	}
}
