/// <summary>
/// Which reward table an event's rewards screen shows.
/// </summary>
public enum TournamentType
{
	personal,
	guild
}
