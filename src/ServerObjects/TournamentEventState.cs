namespace ServerObjects
{
	/// <summary>The player's standing in the running tournament, as tournament replies carry it.</summary>
	public class TournamentEventState
	{
		public int personalTrophies;
		public int personalRank;
		public int opponentRank;
		public int guildTrophiesChange;
	}
}
