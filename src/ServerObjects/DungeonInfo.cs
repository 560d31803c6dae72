/*
 * Dungeon state a reply carries in dungeonInfo: the current and deepest floor and battle indexes,
 * the units in use, floors and player lists, plus two nested holders for week timing and last
 * week's results.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class DungeonInfo
	{
		public int week;
		public int tier;
		public int floorIndex;
		public int battleIndex;
		public int deepestFloorIndex;
		public int deepestBattleIndex;
		public bool rewardAvailable;
		public bool stuck;
		public List<DungeonUnit> usingUnits;
		public DungeonFloor[] floors;
		public DungeonPlayer[] players;
		public DungeonPlayer[] lastWeekPlayers;
		public WeekInfo weekInfo;
		public LastWeekUserInfo lastWeekUserInfo;

		public class WeekInfo
		{
			public float leftSecs;
			public float timeOffsetSecs;
			public float lockWeekSecs;
		}

		public class LastWeekUserInfo
		{
			public int week;
			public int tier;
			public int deepestFloorIndex;
			public int deepestBattleIndex;
			public bool weeklyRewardAvailable;
		}
	}
}
