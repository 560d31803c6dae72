/// <summary>
/// A time window of an experience event in which its bonus runs, in hours from the start of the
/// event's schedule.
/// </summary>
[System.Serializable]
public class GSExpEventPeriod : GSStaticData<GSExpEventPeriod>
{
	public string expEventID;
	public int startHour;
	public int endHour;

	public bool IsRunning(double hoursSinceStart)
	{
		return hoursSinceStart >= startHour && hoursSinceStart < endHour;
	}
}
