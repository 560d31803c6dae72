/*
 * Entry of a reply's news array: texts and images, a read flag, start, end and enable times as
 * longs, an event schedule id, a hero id and shop pack item ids.
 */
namespace ServerObjects
{
	public class News
	{
		public string id;
		public string newsType;
		public string title;
		public string subtitle;
		public string newsSubtitleColor;
		public string mainText;
		public string mainImage;
		public string moreInfoText;
		public string moreInfoImage;
		public bool isRead;
		public long startTime;
		public long endTime;
		public long newsEnableTime;
		public string EventScheduleID;
		public string heroID;
		public string shopPackItemMain;
		public string shopPackItemID0;
		public string shopPackItemID1;
		public string shopPackItemID2;
	}
}
