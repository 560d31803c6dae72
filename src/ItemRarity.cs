/// <summary>
/// Rarity values of heroes, pets and items (GSCharacter.rarity, GSItem.rarity).
/// </summary>
public static class ItemRarity
{
	public const int COMMON = 1;
	public const int RARE = 2;
	public const int VERY_RARE = 3;
	public const int EPIC = 4;
	public const int LEGENDARY = 5;
}
