/// <summary>
/// A daily goal the player holds (or an achievement shown as one, with ID -1): progress runs from
/// 0 to 1 of its QuestDaily's num.
/// </summary>
public class ActiveQuest
{
	public int ID;
	public int questID;
	public string achievementID;
	public float progress;
	public long expireTs;

	public DB.QuestDB.QuestDaily GetQuestData()
	{
		return DB.QuestDB.GetDataForActiveQuest(this);
	}

	public bool IsComplete()
	{
		return progress >= 1f - Core.Util.EPSILON;
	}
}
