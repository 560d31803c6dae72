/*
 * Entry of userSideQuests, which SideQuestManager keeps as its list.
 */
namespace ServerObjects
{
	public class UserSideQuest
	{
		public int userSideQuestID;
		public int sideQuestID;
		public int[] units;
		public int complete;
		public int endTS;
		public bool won;
	}
}
