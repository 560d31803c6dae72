/*
 * Goal rows for progression events, grouped by event ID through a lazily built index of goal IDs.
 * ByProgressionEventID builds the index on first use, then resolves each stored ID back to its
 * row. Clearing the static cache empties the index so that it is rebuilt on the next lookup.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSProgressionEventGoal : GSStaticData<GSProgressionEventGoal>
{
	// Private Static Variables
	private static Dictionary<string, List<string>> s_IdsByProgressionEventIDs = new Dictionary<string, List<string>>();

	public string progressionEventID = null;
	public string goalType = null;
	public string property = null;
	public int goalIndex = 0;
	public int requiredCount = 0;
	public string requirementDescription = null;
	public string rewardDescription = null;
	public string rewardIcon = null;
	public string rewardTooltipID = null;
	public int rewardItemID = 0;

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_IdsByProgressionEventIDs.Clear();
	}

	public static void Init()
	{
		s_IdsByProgressionEventIDs = new Dictionary<string, List<string>>(GSStaticData<GSProgressionEventGoal>.data.Count);

		foreach (GSProgressionEventGoal progressionEventGoal in GSStaticData<GSProgressionEventGoal>.data.Values)
		{
			// Rows without an event ID are logged and left out of the index rather than grouped
			// under a null key.
			if (progressionEventGoal.progressionEventID == null)
			{
				Debug.LogError("bountyEventID for " + progressionEventGoal.id + " is null. Skipping.");
				continue;
			}

			if(!s_IdsByProgressionEventIDs.ContainsKey(progressionEventGoal.progressionEventID))
			{
				s_IdsByProgressionEventIDs[progressionEventGoal.progressionEventID] = new List<string>();
			}
			s_IdsByProgressionEventIDs[progressionEventGoal.progressionEventID].Add(progressionEventGoal.id);
		}
	}

	public static List<GSProgressionEventGoal> ByProgressionEventID(string progressionEventID)
	{
		if(s_IdsByProgressionEventIDs.Count <= 0)
		{
			Init();
		}

		// Goals come back in the order their rows were enumerated when the index was built, with
		// no sorting; an unknown event ID yields a new empty list, never null.
		if (s_IdsByProgressionEventIDs.ContainsKey(progressionEventID))
		{
			var results = new List<GSProgressionEventGoal>();
			if (s_IdsByProgressionEventIDs[progressionEventID] != null)
			{
				for (int i = 0; i < s_IdsByProgressionEventIDs[progressionEventID].Count; i++)
				{
					results.Add(GSProgressionEventGoal.ByID(s_IdsByProgressionEventIDs[progressionEventID][i]));
				}
			}
			return results;
		}
		else
			return new List<GSProgressionEventGoal>();
	}
}
