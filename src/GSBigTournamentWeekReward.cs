/*
 * Static reward row for a big-tournament season, giving the item for ranks up to rankMin plus
 * banner display data. Init groups all rows by seasonID into SeasonRewards buckets, and
 * GetRewardsForSeason looks a season up, building the groups when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

[System.Serializable]
public class GSBigTournamentWeekReward : GSStaticData<GSBigTournamentWeekReward>
{
	public int seasonID;
	public int itemID;
	public int awardBadgeID;
	public int rankMin;
	public string rankText;
	public string bannerColor;
	public int useFX;

	/// <summary>
	/// Only the value 1 counts as true.
	/// </summary>
	public bool UseFX										{ get { return useFX == 1; } }

	public static Dictionary<int, SeasonRewards> s_SeasonRewards;

	public static void Init()
	{
		// Rebuilds only when the map is missing or empty; rows are added in the order data.Values
		// yields them.
		if(s_SeasonRewards == null || s_SeasonRewards.Count <= 0)
		{
			s_SeasonRewards = new Dictionary<int, SeasonRewards>();
			foreach(var week in GSStaticData<GSBigTournamentWeekReward>.data.Values)
			{
				if(!s_SeasonRewards.ContainsKey(week.seasonID) || s_SeasonRewards[week.seasonID] == null)
				{
					var rewards = new SeasonRewards();
					rewards.InitWithReward(week);
					s_SeasonRewards.Add(week.seasonID, rewards);
				}
				else
				{
					s_SeasonRewards[week.seasonID].AddReward(week);
				}
			}
		}
	}

	public static SeasonRewards GetRewardsForSeason(int id)
	{
		// A season still absent after building stays absent, so the result is null.
		if(s_SeasonRewards == null || !s_SeasonRewards.ContainsKey(id))
			Init();
		SeasonRewards rewards = null;
		s_SeasonRewards.TryGetValue(id, out rewards);
		return rewards;
	}
	
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		if(s_SeasonRewards != null)
			s_SeasonRewards.Clear();
	}

	public Color GetBannerColor()
	{
		return ColorConstants.FromHex(bannerColor);
	}

	public class SeasonRewards
	{
		public int seasonID;
		public List<GSBigTournamentWeekReward> rewards = new List<GSBigTournamentWeekReward>();

		public void InitWithReward(GSBigTournamentWeekReward reward)
		{
			seasonID = reward.seasonID;
			rewards.Add(reward);
		}

		public void AddReward(GSBigTournamentWeekReward reward)
		{
			rewards.Add(reward);
		}
		
		/// <summary>
		/// Returns the first row, in list order, whose rankMin is at least rank or is 0; e.g. rows
		/// with rankMin 1, 10, 0 give rank 5 the second item and rank 50 the third, and 0 is
		/// returned when none match.
		/// </summary>
		public int GetRewardIDForRank(int rank)
		{
			for(var i=0; i<rewards.Count; i++)
			{
				if(rank <= rewards[i].rankMin || rewards[i].rankMin == 0)
					return rewards[i].itemID;
			}
			return 0;
		}
	}
}
