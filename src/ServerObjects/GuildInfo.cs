/*
 * A guild as replies carry it, in guildInfo or guildList: settings, level, titan state with
 * titanList keyed by an int, members, and its own errorCode.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class GuildInfo
	{
		public int guildID;
		public string name;
		public int guildType;
		public string description;
		public int language;
		public int flag;
		public int flagColour;
		public int minPlayerLevel;
		public int level;
		public int numMembers;
		public int guildTitanID;
		public int currentTitanLvl;
		public int currentTitanExp;
		public Dictionary<int, TitanListData> titanList;
		public DonationBonus donationBonus;
		public List<GuildMemberEntry> guildMembers;
		public int errorCode;
	}
}
