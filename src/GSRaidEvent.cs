/*
 * Raid event definition adding no fields or behavior beyond GSEvent.
 */
using System;


[Serializable]
public class GSRaidEvent : GSEvent<GSRaidEvent>
{
	public GSRaidEvent()
	{
	}
}
