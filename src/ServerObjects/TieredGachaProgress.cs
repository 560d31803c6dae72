/*
 * Holds positions and a completion count, as plain public fields.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class TieredGachaProgress
	{
		public List<int> positions;
		public int num_completed;
	}
}
