/*
 * Plain fields a reply carries in accountConflicts, alongside its conflict flag.
 */
namespace ServerObjects
{
	public class AccountConflictObj
	{
		public int userID;
		public string username;
		public int level;
		public string password;
		public string platform;
		public string platformID;
	}
}
