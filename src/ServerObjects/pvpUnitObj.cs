/*
 * Value of pvpOppData.units: one unit with its class, exp, rank and keys.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class pvpUnitObj
	{
		public int unitID;
		public int classID;
		public int exp;
		public int rank;
		public Dictionary<int, int> unitKeys;
	}
}
