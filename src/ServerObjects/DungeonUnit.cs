using System.Collections.Generic;

namespace ServerObjects
{
	public class DungeonUnit
	{
		public int unitID;
		public float hpPct;
		public bool died;
		public bool discarded;
		public Dictionary<string, int> skills;

		/// <summary>A copy that shares nothing with the original, skills included.</summary>
		public static DungeonUnit Clone(DungeonUnit unit)
		{
			DungeonUnit copy = (DungeonUnit)unit.MemberwiseClone();
			if (unit.skills != null)
				copy.skills = new Dictionary<string, int>(unit.skills);
			return copy;
		}
	}
}
