using System.Collections.Generic;

/// <summary>
/// An experience event: battles give BattleXP more experience during its periods.
/// </summary>
[System.Serializable]
public class GSExpEvent : GSEvent<GSExpEvent>
{
	public int BattleXP;

	public static List<ExpEvent> GetSchedulablesForCurrentDate()
	{
		return GSSchedule.GetSchedulablesForCurrentDate<ExpEvent>();
	}
}
