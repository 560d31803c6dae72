/*
 * Plain public fields describing a donation's points, gains and chest result.
 */
namespace ServerObjects
{
	public class DonationData
	{
		public int points;
		public int quantity;
		public int exp;
		public int coins;
		public int chestTitanExp;
		public int chestTitanID;
		public bool chestAdded;
	}
}
