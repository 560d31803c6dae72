/*
 * A guild's leaderboard row, as a reply's guildRanking holds it.
 */
namespace ServerObjects
{
	public class LeaderboardGuild
	{
		public int guildID;
		public string name;
		public int level;
		public int flag;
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
