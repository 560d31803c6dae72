/*
 * One entry of a reply's joinRequests: request id, user and elapsedTime.
 */
namespace ServerObjects
{
	public class JoinRequest
	{
		public int requestID;
		public int userID;
		public string username;
		public long elapsedTime;
	}
}
