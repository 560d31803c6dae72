/*
 * Plain fields: an avatar class id and a strongest hero class id.
 */
namespace ServerObjects
{
	public class profileStatsObj
	{
		public int avatarClassID;
		public int strongestHeroClassID;
	}
}
