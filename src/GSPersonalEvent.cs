using System.Linq;

/// <summary>
/// A personal event the server schedules for a player when a condition is met: a battle won (its
/// win key), a hero collected (its class) or a pack bought (its crafting).
/// </summary>
[System.Serializable]
public class GSPersonalEvent : GSStaticData<GSPersonalEvent>
{
	public enum ConditionTrigger
	{
		None,
		CompleteBattle,
		CollectHero,
		PurchasePack
	}

	public ConditionTrigger Condition;
	public int KeyID;
	public int ClassID;
	public int CraftingID;

	public static GSPersonalEvent[] ByCondition(ConditionTrigger condition)
	{
		return data.Values.Where(x => x.Condition == condition).ToArray();
	}
}
