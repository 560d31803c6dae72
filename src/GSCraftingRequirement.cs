/*
 * Crafting requirement rows grouped into lists by crafting ID. The grouping is built lazily from
 * all rows while the cache is empty and is cleared with the static cache.
 */
using System.Collections.Generic;




[System.Serializable]
public class GSCraftingRequirement : GSStaticData<GSCraftingRequirement> 
{	
	public int craftingID;
	public int craftingReqType;
	public int reqKey;
	public int reqVal;
	
	private static Dictionary<int, List<GSCraftingRequirement>> s_ByCraftingID = new Dictionary<int, List<GSCraftingRequirement>>();
	/// <summary>
	/// Returns the shared list for the ID. It returns null without logging for an unknown ID or
	/// unloaded data.
	/// </summary>
	public static List<GSCraftingRequirement> ByCraftingID(int craftingID)
	{
		if (data != null)
		{
			if (s_ByCraftingID.Count <= 0)
			{
				foreach (GSCraftingRequirement v in data.Values)
				{
					if (s_ByCraftingID.ContainsKey(v.craftingID))
					{
						s_ByCraftingID[v.craftingID].Add(v);
					}
					else
					{
						s_ByCraftingID.Add(v.craftingID, new List<GSCraftingRequirement>());
						s_ByCraftingID[v.craftingID].Add(v);
					}
				}
			}
			
			if (s_ByCraftingID.ContainsKey(craftingID))
			{
				return s_ByCraftingID[craftingID];
			}
		}
		
		return null;
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByCraftingID.Clear();
	}
}
