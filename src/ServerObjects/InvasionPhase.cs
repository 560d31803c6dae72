/*
 * One phase in invasion.phases: its battle, difficulties, enemy ids, wave, ally and story points.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class InvasionPhase
	{
		public int battle_id;
		public string battle_name;
		public bool[] battleDifficulties;
		public List<string> enemies;
		public int wave;
		public string ally_id;
		public InvasionStoryPoint story;
	}
}
