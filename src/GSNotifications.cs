using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A local notification: its kind, texts, image, badge count, delay, priority and the least time
/// between two of it (cooldown, seconds; negative for none). index tells rows of one kind apart.
/// </summary>
[System.Serializable]
public class GSNotifications : GSStaticData<GSNotifications>
{
	public NotificationType type;
	public int index;
	public string headerText;
	public string displayText;
	public string image;
	public int badges;
	public int delaySeconds;
	public int priority;
	public int cooldown;

	public string localizedHeaderText { get { return LocUtil.Localize(headerText); } }
	public string localizedDisplayText { get { return LocUtil.Localize(displayText); } }

	public static List<string> GetAllOfType(NotificationType type)
	{
		return data.Values.Where(x => x.type == type).Select(x => x.id).ToList();
	}
}
