using System;

/// <summary>
/// A time window of an experience event in which its bonus runs.
/// </summary>
[Serializable]
public class GSExpEventPeriod : GSStaticData<GSExpEventPeriod>
{
	public string expEventID;
	public DateTime start;
	public DateTime end;

	public bool IsRunning(DateTime now)
	{
		return now >= start && now < end;
	}
}
