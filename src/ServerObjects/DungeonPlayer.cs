/*
 * One entry of DungeonInfo's player lists; guildFlag starts at -1, not 0.
 */
namespace ServerObjects
{
	public class DungeonPlayer
	{
		public int userID;
		public string username;
		public int level;
		public int avatarClassID;
		public string guildname;
		public int guildFlag = -1;
		public int deepestFloorIndex;
		public int deepestBattleIndex;
	}
}
