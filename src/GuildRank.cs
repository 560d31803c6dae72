/// <summary>
/// A guild member's rank, lowest first; a higher value outranks a lower one.
/// </summary>
public enum GuildRank
{
	Goblin = 0,
	Scholar,
	Lancer,
	Mercenary,
	Scaleguard,
	Reaper,
	KeyMaster,
	Officer,
	ViceLeader,
	GuildLeader,
	SECOND_IN_COMMAND = ViceLeader
}
