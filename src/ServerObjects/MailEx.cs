/*
 * Entry of a reply's mails: text plus an attached item and amounts.
 */
namespace ServerObjects
{
	public class MailEx
	{
		public int mailID;
		public string subject;
		public string body;
		public int itemID;
		public int itemQty;
		public int coins;
		public int crowns;
		public int exp;
		public int trophies;
	}
}
