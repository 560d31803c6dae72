/// <summary>
/// A hero whose tokens a draft dungeon floor of this reward type can give, at a rarity.
/// </summary>
[System.Serializable]
public class GSDraftDungeonToken : GSStaticData<GSDraftDungeonToken>
{
	public enum Rarity
	{
		Common,
		Rare,
		Epic,
		Legendary
	}

	public int rewardType;
	public Rarity rarity;
	public string characterID;
}
