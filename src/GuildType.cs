/// <summary>
/// GuildInfo.guildType: anyone may join an open guild, a closed one takes join requests.
/// </summary>
public enum GuildType
{
	Open = 0,
	Closed = 1
}
