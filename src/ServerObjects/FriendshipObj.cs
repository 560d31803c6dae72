/*
 * Plain fields: two class ids and one exp value.
 */
namespace ServerObjects
{
	public class FriendshipObj
	{
		public int classID1;
		public int classID2;
		public int exp;
	}
}
