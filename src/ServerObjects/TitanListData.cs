/*
 * Entry type of GuildInfo.titanList: titan id, level and exp.
 */
namespace ServerObjects
{
	public class TitanListData
	{
		public int titanID;
		public int level;
		public int exp;
	}
}
