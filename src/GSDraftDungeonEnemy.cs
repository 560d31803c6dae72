/// <summary>
/// A hero in an enemy group (1-based) of a draft dungeon floor.
/// </summary>
[System.Serializable]
public class GSDraftDungeonEnemy : GSStaticData<GSDraftDungeonEnemy>
{
	public string floorID;
	public int group;
	public int classID;
}
