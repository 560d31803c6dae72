/*
 * Entry of a reply's unopenedChests: a titan id and its exp.
 */
namespace ServerObjects
{
	public class GuildUnopenedChest
	{
		public int titanID;
		public int titanExp;
	}
}
