/// <summary>
/// GSItem.category values as the news shop groups them (matched against the int category).
/// </summary>
public static class ItemDataCategory
{
	public const int Shard = (int)ItemCategory.UnitPiece;
	public const int Item = (int)ItemCategory.Unit;
	public const int RuneShards = (int)ItemCategory.awakeGem;
	public const int Currency = (int)ItemCategory.GiveCurrency;
	public const int Pet = (int)ItemCategory.SpiritPet;
	public const int ProfileIcon = (int)ItemCategory.AvatarPortrait;
	public const int Accessory = (int)ItemCategory.AvatarFrame;
	public const int RankupItem = 29;
}
