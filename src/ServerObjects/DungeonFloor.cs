/*
 * One entry of DungeonInfo.floors, identified only by a string id.
 */
namespace ServerObjects
{
	public class DungeonFloor
	{
		public string floorID;
	}
}
