/// <summary>
/// Item categories counted by LocalUser.GetItemCategoryCount (same numbers as ItemCategory).
/// </summary>
public enum ItemCategories
{
	SummonKeys = (int)ItemCategory.Summon
}
