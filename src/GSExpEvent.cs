using System.Collections.Generic;
using System.Linq;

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

	/// <summary>
	/// The period of this event running now, or null.
	/// </summary>
	public GSExpEventPeriod CurrentlyRunningPeriod()
	{
		System.DateTime now = DBTimeHelper.GetCurrentDBDateTime();
		return GSStaticData<GSExpEventPeriod>.data.Values.FirstOrDefault(x => x.expEventID == id && x.IsRunning(now));
	}
}
