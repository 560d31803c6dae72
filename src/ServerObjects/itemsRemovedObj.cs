/*
 * Entry of a reply's removedItems: an item id and a quantity.
 */
namespace ServerObjects
{
	public class itemsRemovedObj
	{
		public int itemID;
		public int quantity;
	}
}
