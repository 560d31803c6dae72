/*
 * One PvP opponent from a reply's oppData: identity, trophies, guild, defender ids, units keyed by
 * int, and pets.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class pvpOppData
	{
		public int userID;
		public string username;
		public int level;
		public int avatarClassID;
		public int numTrophies;
		public int guildID;
		public string guildName;
		public int guildFlag;
		public pvpGuildTitanInfo guildCurrentTitanInfo;
		public int[] pvpDefenders;
		public Dictionary<int, pvpUnitObj> units;
		public List<Pet> pets;
	}
}
