/*
 * Crafting output rows grouped into lists by crafting ID. The grouping is built lazily from all
 * rows and dropped when the static cache clears.
 */
using System.Collections.Generic;
using UnityEngine;




[System.Serializable]
public class GSCraftingItem : GSStaticData<GSCraftingItem> 
{	
	public int craftingID;
	public int itemID;
	public int weight;
	public int min;
	public int max;
	
	private static Dictionary<int, List<GSCraftingItem>> s_ByCraftingId = new Dictionary<int, List<GSCraftingItem>>();
	/// <summary>
	/// Builds the grouping while it is empty, then returns the shared list for the ID. An unknown
	/// ID logs an error and returns null, and unloaded data also returns null.
	/// </summary>
	public static List<GSCraftingItem> ByCraftingId(int craftingId)
	{
		if (data != null)
		{
			if (s_ByCraftingId.Count <= 0)
			{
				foreach (GSCraftingItem v in data.Values)
				{
					if (s_ByCraftingId.ContainsKey(v.craftingID))
					{
						s_ByCraftingId[v.craftingID].Add(v);
					}
					else
					{
						s_ByCraftingId.Add(v.craftingID, new List<GSCraftingItem>());
						s_ByCraftingId[v.craftingID].Add(v);
					}
				}
			}

			if (s_ByCraftingId.ContainsKey(craftingId))
			{
				return s_ByCraftingId[craftingId];
			}
			else
			{
				Debug.LogError("crafting id " + craftingId + " was not found!");
			}
		}
		
		return null;
	}

	public override string ToString()
	{
		return string.Format ("(craftingID : {0}, itemID : {1}, weight : {2}, min : {3}, max : {4})", craftingID, itemID, weight, min, max);
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByCraftingId.Clear();
	}
}
