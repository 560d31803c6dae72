using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The player level at which a feature (the row id, e.g. "pvp", "fourth slot") unlocks, with the
/// sprite and text the level-up screen shows for it.
/// </summary>
[System.Serializable]
public class GSLevelUnlock : GSStaticData<GSLevelUnlock>
{
	public int level;
	public string sprite;
	public string locString;

	/// <summary>
	/// The level the feature unlocks at; 0 (always unlocked) for a feature not in the table.
	/// </summary>
	public static int ByFeature(string feature)
	{
		return IDExists(feature) ? data[feature].level : 0;
	}

	public static List<string> GetUnlocksForLevel(int level)
	{
		return data.Values.Where(x => x.level == level).Select(x => x.id).ToList();
	}

	public static string SpriteNameForFeature(string feature)
	{
		return IDExists(feature) ? data[feature].sprite : string.Empty;
	}

	public static string LocStringForFeature(string feature)
	{
		return IDExists(feature) ? data[feature].locString : string.Empty;
	}
}
