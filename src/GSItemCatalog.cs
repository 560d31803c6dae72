/// <summary>
/// The item catalogue; ItemCategoryType names the GSItem.category values it groups items by.
/// </summary>
[System.Serializable]
public class GSItemCatalog : GSStaticData<GSItemCatalog>
{
	public static class ItemCategoryType
	{
		public const int ConsumableExp = (int)ItemCategory.Xp;
	}
}
