using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// A scheduled PvP tournament, built from its static GSTournamentEvent record; currentState is the
/// player's standing that the server last sent.
/// </summary>
public class TournamentEvent : GSTournamentEvent, ISchedulable
{
	public static TournamentEventState currentState;

	public static TournamentEvent currentEvent { get { return GSSchedule.GetPhase<TournamentEvent>(ScheduleState.MainPhase); } }

	public GSSchedule schedule { get; set; }
	string ISchedulable.Title { get { return Title; } }
	string ISchedulable.Desc { get { return Desc; } }
	string ISchedulable.MainBackgroundImage { get { return MainBackgroundImage; } }
	string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

	/// <summary>
	/// Tournament battles start with every skill of both sides on its full cooldown.
	/// </summary>
	public void ApplyCooldowns(Dictionary<int, BattleCharacter> heroes, Dictionary<int, Dictionary<int, BattleCharacter>> enemies)
	{
		List<BattleCharacter> all = new List<BattleCharacter>(heroes.Values);
		foreach (Dictionary<int, BattleCharacter> wave in enemies.Values)
			all.AddRange(wave.Values);
		foreach (BattleCharacter c in all)
		{
			foreach (Skill s in c.character.skills)
				s.currentCooldown = s.cooldown;
		}
	}

	public void BadgeClicked()
	{
		menu_EventTournament.OpenMenu(this);
	}

	public bool BadgeVisible()
	{
		return schedule != null && schedule.state != ScheduleState.Ended;
	}

	public void UpdateNotifications()
	{
	}

	public void MarkSeen()
	{
		BlitzPlayerPrefs.SetInt("TournamentEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}
}
