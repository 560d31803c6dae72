/*
 * Entry of a reply's itemsAdded: an item id and a quantity.
 */
namespace ServerObjects
{
	public class itemsAddedObj
	{
		public int itemID;
		public int quantity;
	}
}
