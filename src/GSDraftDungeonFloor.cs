/// <summary>
/// A draft dungeon floor; rewardType picks the hero tokens its rewards can hold.
/// </summary>
[System.Serializable]
public class GSDraftDungeonFloor : GSStaticData<GSDraftDungeonFloor>
{
	public string floorName;
	public int rewardType;
}
