/*
 * Guild replies carry this in GuildInfo.donationBonus; it holds only an item id.
 */
namespace ServerObjects
{
	public class DonationBonus
	{
		public int itemID;
	}
}
