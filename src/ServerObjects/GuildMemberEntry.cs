/*
 * One guild member, as in GuildInfo.guildMembers or a reply's guildMembers; timeSinceActive and
 * joinedTimestamp are longs.
 */
namespace ServerObjects
{
	public class GuildMemberEntry
	{
		public int userID;
		public string username;
		public int level;
		public int exp;
		public int avatarClassID;
		public long timeSinceActive;
		public int guildPointsDonated;
		public int lifetimePointsDonated;
		public int rank;
		public int eventScore;
		public int trophies;
		public long joinedTimestamp;
	}
}
