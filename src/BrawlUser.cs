/// <summary>
/// One player of a brawl (a weekly PvP league group), as the server sends it. guildFlag is
/// negative for a player with no guild.
/// </summary>
public class BrawlUser
{
	public int userID;
	public string username;
	public int level;
	public int rank;
	public int trophies;
	public int avatarId;
	public string guildname;
	public int guildFlag = -1;
}
