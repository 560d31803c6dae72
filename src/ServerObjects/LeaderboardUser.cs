/*
 * A player's leaderboard row, in a reply's userRanking or users list.
 */
namespace ServerObjects
{
	public class LeaderboardUser
	{
		public int userID;
		public string username;
		public int level;
		public int avatarID;
		public string guildName;
		public int guildFlagID;
		public int index;
		public int rank;
		public int rankDelta;
		public int points;

		/// <summary>
		/// A rank of 0 or below counts as unranked.
		/// </summary>
		public bool IsRanked { get { return rank > 0; } }
	}
}
