/// <summary>
/// The rarities (as GSCharacter.rarity numbers them).
/// </summary>
[System.Serializable]
public class GSRarity : GSStaticData<GSRarity>
{
	public const int Common = ItemRarity.COMMON;
	public const int Rare = ItemRarity.RARE;
	public const int VeryRare = ItemRarity.VERY_RARE;
	public const int Epic = ItemRarity.EPIC;
	public const int Legendary = ItemRarity.LEGENDARY;
}
