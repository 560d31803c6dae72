/*
 * Entry of a reply's petsUnequipped: a pet id and a unit id.
 */
namespace ServerObjects
{
	public class PetUnequippedObj
	{
		public int petID;
		public int unitID;
	}
}
