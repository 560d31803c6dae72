using System.Collections.Generic;

/// <summary>
/// One tracking event as it is queued, saved and sent in a batch. sid and appversion are stamped
/// when the batch is prepared.
/// </summary>
public class TrackingEventData
{
    public string eventName;
    public long ts;
    public string sid;
    public string appversion;
    public Dictionary<string, object> payload = new Dictionary<string, object>();
    public Dictionary<string, object> attr = new Dictionary<string, object>();
}
