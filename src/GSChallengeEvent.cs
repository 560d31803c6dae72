/*
 * Static challenge-event definition with story text and a leaderboard flag, plus a per-instance
 * cached list of the battles that name this event, sorted by battleIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UI;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GSChallengeEvent : GSEvent<GSChallengeEvent>
{
	public string useOnlyProperty;
	public string story;
	public string allBattlesCompleteMessage;

	[JsonIgnore]
	public bool usesLeaderboard														{ get { return m_UsesLeaderboard == 1; } }
	/// <summary>
	/// JSON fills this int, and usesLeaderboard treats only 1 as true.
	/// </summary>
	[JsonProperty("usesLeaderboard")]
	private int m_UsesLeaderboard;
	
	private List<GSChallengeEventBattle> s_Battles = new List<GSChallengeEventBattle>();

	public List<GSChallengeEventBattle> GetBattles()
	{
		// A non-empty list is reused, while an event with no battles rescans all rows on every
		// call.
		if(s_Battles.Count > 0) return s_Battles;
		
		s_Battles = new List<GSChallengeEventBattle>();
		foreach(var b in GSStaticData<GSChallengeEventBattle>.data.Values)
			if(Core.Str.Equals(b.challengeEventID, id))
				s_Battles.Add(b);

		s_Battles = s_Battles.OrderBy(x => x.battleIndex).ToList();
		return s_Battles;
	}
	
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		
		s_Battles.Clear();
	}
}
