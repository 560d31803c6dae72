using System;
using System.Linq;

/// <summary>
/// A phase of an invasion event and the time it runs.
/// </summary>
[Serializable]
public class GSInvasionEventPhase : GSStaticData<GSInvasionEventPhase>
{
	public string eventID;
	public int phase;
	public DateTime start;
	public DateTime end;

	public static GSInvasionEventPhase GetCurrentPhase(GSInvasionEvent invasionEvent)
	{
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();
		return data.Values.FirstOrDefault(x => x.eventID == invasionEvent.id && now >= x.start && now < x.end);
	}

	/// <summary>
	/// Seconds until the current phase ends (0 when none runs).
	/// </summary>
	public static int TimeLeft(GSInvasionEvent invasionEvent)
	{
		GSInvasionEventPhase phase = GetCurrentPhase(invasionEvent);
		return phase == null ? 0 : (int)(phase.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds;
	}
}
