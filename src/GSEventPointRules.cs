/// <summary>
/// A rule of how an event scores points: the kind of rule, what it matches (a class, affinity,
/// rarity, race, league...) and its value.
/// </summary>
[System.Serializable]
public class GSEventPointRules : GSStaticData<GSEventPointRules>
{
	public enum RuleType
	{
		Invalid,
		HeroSurvives,
		HasHero,
		HasAffinity,
		HasRarity,
		HasRace,
		TrophyCountExponential,
		EnemiesKilled,
		BrawlTier
	}

	public string eventID;
	public RuleType Rule;
	public int IntVariable;
	public string StringVariable;
	public float Value;
}
