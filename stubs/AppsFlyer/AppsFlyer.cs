// Stand-in for the AppsFlyer Unity SDK: keeps the user id and the events it is sent in memory and sends nothing.
using System.Collections.Generic;

public static class AppsFlyer
{
    public static string CustomerUserID { get; private set; }
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void setCustomerUserID(string id) { CustomerUserID = id; }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(eventValues)));
    }
}
