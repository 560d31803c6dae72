/*
 * Holds one guild member's data, copied from a server entry by Populate, with the rank turned into
 * a GuildRank through Guild.GetIntToRank.
 */
using UnityEngine;

public class GuildMember
{
	public GuildMember()
	{ }
	
	public int PlayerID;
	public string Username;
	public int Level;
	public int Experience;
	public int TitanPoints;
	public GuildRank MemberRank;
	public long lastActiveTime;
	public int avatarId;
	public int guildPointsDonated;
	public int lifetimePointsDonated;
	public int trophies;
	public int eventScore;
	
	public void Populate(ServerObjects.GuildMemberEntry entry)
	{
		PlayerID = entry.userID;
		Username = entry.username;
		Level = entry.level;
		Experience = entry.exp;
		avatarId = entry.avatarClassID;
		// Turns the relative idle time into an absolute DB timestamp; for example now 5000 and
		// timeSinceActive 300 give 4700.
		lastActiveTime = DBTimeHelper.GetCurrentDBTimestamp() - entry.timeSinceActive;
		guildPointsDonated = entry.guildPointsDonated;
		lifetimePointsDonated = entry.lifetimePointsDonated;
		MemberRank = Guild.GetIntToRank(entry.rank);
		eventScore = entry.eventScore;
		trophies = entry.trophies;
	}
	
	
}
