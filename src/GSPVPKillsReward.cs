/*
 * Static PVP kill reward rows, with a league index built lazily so a league's chests can be
 * fetched sorted by chestNum. The index is built on the first query and emptied when the static
 * cache is cleared, so the next query rebuilds it.
 */
using System.Collections.Generic;

[System.Serializable]
public class GSPVPKillsReward : GSStaticData<GSPVPKillsReward>
{
	public int league;
	public int chestNum;
	public int itemID;

	static Dictionary<int, List<string>> s_IdsByLeague = new Dictionary<int, List<string>>();

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_IdsByLeague.Clear();
	}


	public static void init()
	{
		s_IdsByLeague = new Dictionary<int, List<string>>(GSStaticData<GSPVPKillsReward>.data.Count);

		foreach (GSPVPKillsReward reward in GSStaticData<GSPVPKillsReward>.data.Values)
		{
			if (!s_IdsByLeague.ContainsKey(reward.league))
			{
				s_IdsByLeague.Add(reward.league, new List<string>(5));
			}
			s_IdsByLeague[reward.league].Add(reward.id);
		}
	}

	public static List<GSPVPKillsReward> ChestsByLeague(int league)
	{
		// An empty index triggers a rebuild, so if there are no rows at all, init runs again on
		// every call.
		if (s_IdsByLeague.Count <= 0)
		{
			init();
		}

		if (s_IdsByLeague.ContainsKey(league))
		{
			List<GSPVPKillsReward> results = new List<GSPVPKillsReward>(s_IdsByLeague[league].Count);
			for (int i = 0; i < s_IdsByLeague[league].Count; i++)
			{
				GSPVPKillsReward chest = GSPVPKillsReward.ByID(s_IdsByLeague[league][i]);
				if (chest == null)
				{
					continue;
				}

				// The insertion point is the first chest with a larger chestNum, so ties keep ID
				// list order; chestNums 2, 1, 2 become 1, 2, 2.
				int idx = 0;
				for (; idx < results.Count; ++idx)
				{
					if (results[idx].chestNum > chest.chestNum)
					{
						break;
					}
				}

				results.Insert(idx, chest);
			}
			return results;
		}
		else
			return null;
	}
}
