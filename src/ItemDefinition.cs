/// <summary>
/// Item definition constants; eCategory gives GSItem.category values under their old names.
/// </summary>
public class ItemDefinition
{
	public static class eCategory
	{
		public const int CURRENCY = (int)ItemCategory.GiveCurrency;
		public const int MULTIPURPOSE = (int)ItemCategory.MultiPurposeItem;
		public const int MAP_DATA = 28;
	}
}
