/*
 * Reward event definition whose battles are looked up by its id on every access.
 */
using System.Collections.Generic;


[System.Serializable]
public class GSRewardEvent : GSEvent<GSRewardEvent>
{
	public GSRewardEvent()
	{
	}

	[Newtonsoft.Json.JsonIgnore]
	public List<GSRewardEventBattle> battles
	{
		get
		{
			return GSRewardEventBattle.ByRewardEventID(id);
		}
	}
}
