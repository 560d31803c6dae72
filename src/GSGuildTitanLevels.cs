using System.Linq;

/// <summary>
/// A guild titan level: the total exp it takes and the points per chest at it.
/// </summary>
[System.Serializable]
public class GSGuildTitanLevels : GSStaticData<GSGuildTitanLevels>
{
	public int level;
	public int exp_required;
	public int points_per_chest;

	public static GSGuildTitanLevels ByLevel(int level)
	{
		return data.Values.FirstOrDefault(x => x.level == level);
	}
}
