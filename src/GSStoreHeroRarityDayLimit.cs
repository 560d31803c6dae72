/*
 * Maps a hero rarity to its daily store limit row through an index built on first use. When
 * several rows share a rarity, only the first one enumerated is kept. Clearing the static cache
 * forces a rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSStoreHeroRarityDayLimit : GSStaticData<GSStoreHeroRarityDayLimit>
{
	public int rarityID;
	public int userLvl;
	public int maxQ;

	#region static methods
	private static Dictionary<int, GSStoreHeroRarityDayLimit> s_ByRarity = new Dictionary<int, GSStoreHeroRarityDayLimit>();

	public static GSStoreHeroRarityDayLimit ByRarity(int rarity)
	{
		// Returns null when the data is not loaded or the rarity has no row.
		if (data != null)
		{
			if (s_ByRarity.Count <= 0)
			{
				foreach (GSStoreHeroRarityDayLimit item in data.Values)
				{
					if (!s_ByRarity.ContainsKey(item.rarityID))
					{
						s_ByRarity.Add(item.rarityID, item);
					}
				}
			}

			if (s_ByRarity.ContainsKey(rarity))
			{
				return s_ByRarity[rarity];
			}
		}

		return null;
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByRarity.Clear();
	}
	#endregion
}
