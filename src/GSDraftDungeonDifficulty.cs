/// <summary>
/// How strong a draft dungeon enemy group is, per league, floor number and group (both 1-based).
/// </summary>
[System.Serializable]
public class GSDraftDungeonDifficulty : GSStaticData<GSDraftDungeonDifficulty>
{
	public int pvpTier;
	public int floorNumber;
	public int group;
	public float aiOverride = -1f;
	public float hpPercent;
	public int awakenLevel;
	public int power;
}
