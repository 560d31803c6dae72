/*
 * Titan id and level for pvpOppData.guildCurrentTitanInfo.
 */
namespace ServerObjects
{
	public class pvpGuildTitanInfo
	{
		public int titanID;
		public int level;
	}
}
