/// <summary>
/// How a hero is shown in the collection and events; read and written as its name in the event data.
/// </summary>
public enum HeroState
{
	Invalid = -1,
	None = 0,
	New,
	ComingSoon,
	LimitedTime,
	Locked,
	InKeys,
	Hidden,
	Owned
}
