/*
 * Entry of a reply's curAdded: a currency type and an amount.
 */
namespace ServerObjects
{
	public class currAddedObj
	{
		public int currencyType;
		public int amount;
	}
}
