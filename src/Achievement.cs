/// <summary>
/// Adds per-player progress and a completed flag to a static achievement definition;
/// FromStaticAchievement copies the definition's fields into a new instance, and
/// ActiveQuestFromAchievement wraps one as an ActiveQuest keyed by its id.
/// </summary>
public class Achievement : GSAchievement {
	public float percentProgress;
	public bool completed;

	public static Achievement FromStaticAchievement(GSAchievement staticAchievement, float progress, bool completed)
	{
		return new Achievement()
		{
			id = staticAchievement.id,
			name = staticAchievement.name,
			goalType = staticAchievement.goalType,
			description = staticAchievement.description,
			num = staticAchievement.num,
			reqProperty = staticAchievement.reqProperty,
			reqClass = staticAchievement.reqClass,
			reqBattleDifficulty = staticAchievement.reqBattleDifficulty,
			icon = staticAchievement.icon,
			percentProgress = progress,
			completed = completed
		};
	}

	/// <summary>
	/// Progress is treated as a percentage and scaled to a fraction, so 75 becomes 0.75; expiry is
	/// set to the largest int and both quest ids to -1.
	/// </summary>
	public static ActiveQuest ActiveQuestFromAchievement(Achievement achievement)
	{
		return new ActiveQuest()
		{
			achievementID = achievement.id,
			expireTs = int.MaxValue,
			ID = -1,
			progress = achievement.percentProgress/100f,
			questID = -1
		};
	}
}
