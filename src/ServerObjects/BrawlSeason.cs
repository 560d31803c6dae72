namespace ServerObjects
{
	/// <summary>A brawl season as the server sends it with a brawl.</summary>
	public class BrawlSeason
	{
		public int ID;
		public int StartWeek;
		public int WeeksPerSeason;
		public bool bigBrawlActive;

		public bool BigBrawlIsActive()
		{
			return bigBrawlActive;
		}
	}
}
