/*
 * Value type of a reply's invasion map: level bounds and named phases.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class invasion
	{
		public int min_level;
		public int max_level;
		public Dictionary<string, InvasionPhase> phases;
	}
}
