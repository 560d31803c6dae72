namespace ServerObjects
{
	public class GuildActivityLog
	{
		/// <summary>The activityType values the guild menu filters on (same numbers as global ActivityLogType).</summary>
		public enum ActivityLogType
		{
			Donate = 6,
			LevelTitan = 9
		}

		public int id;
		public int activityType;
		public long ts;
		public long elapsedTime;
		public string val1;
		public string val2;
		public string val3;
		public string val4;
		public string val5;
		public string val6;
	}
}
