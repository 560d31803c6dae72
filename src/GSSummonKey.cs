using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A summon key (the item itemID): the summon group it draws from, the portal prefab it opens,
/// its place in the key list and whether it is listed (hidden 1 or more keeps it out).
/// </summary>
[System.Serializable]
public class GSSummonKey : GSStaticData<GSSummonKey>
{
	public int itemID;
	public string summonGroupID;
	public string prefabName;
	public int hidden;
	public int sortOrder;

	public static GSSummonKey ByItemID(int itemID)
	{
		return data.Values.FirstOrDefault(x => x.itemID == itemID);
	}

	/// <summary>
	/// The keys whose summon group holds the hero (a GSCharacter id).
	/// </summary>
	public static List<GSSummonKey> KeysThatSummonHero(string characterID)
	{
		HashSet<string> groups = new HashSet<string>(GSStaticData<GSSummonGroup>.data.Values.Where(x => x.characterID == characterID).Select(x => x.summonGroupID));
		return data.Values.Where(x => groups.Contains(x.summonGroupID)).ToList();
	}
}
