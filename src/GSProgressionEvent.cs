using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A progression event: what players collect (an item, summons, bounties, PvP kills or exp; the
/// item progressionId) toward its goals (GSProgressionEventGoal rows of this event).
/// </summary>
[System.Serializable]
public class GSProgressionEvent : GSEvent<GSProgressionEvent>
{
	public enum ProgressionType
	{
		item,
		summon,
		bounty,
		pvp_kills,
		xp
	}

	public ProgressionType progressionType;
	public int progressionId;
	public string title;
	public string resourceTooltipID;
	public bool actionButtonHasFX;
	public string personalProgressBarColor;

	[JsonIgnore]
	public Color PersonalProgressBarColor
	{
		get { return string.IsNullOrEmpty(personalProgressBarColor) ? Color.white : ColorConstants.FromHex(personalProgressBarColor); }
	}

	[JsonIgnore]
	public List<GSProgressionEventGoal> goals
	{
		get { return GSProgressionEventGoal.ByProgressionEventID(id); }
	}

	public List<GSProgressionEventGoal> GetSortedSharedGoals() { return SortedGoals("shared"); }
	public List<GSProgressionEventGoal> GetSortedPersonalGoals() { return SortedGoals("personal"); }

	private List<GSProgressionEventGoal> SortedGoals(string goalType)
	{
		return goals.Where(x => x.goalType == goalType).OrderBy(x => x.goalIndex).ToList();
	}
}
