/*
 * One entry of a reply's gGifts list: gift ids and the giver's name.
 */
namespace ServerObjects
{
	public class GuildGift
	{
		public int guildGiftId;
		public string giftId;
		public string giverName;
	}
}
