using System.Collections.Generic;

/// <summary>
/// A tracking event being built: Payload holds the event's values, Attr its attributes (with
/// its name under "eventName"). It is stamped with the server time when made.
/// </summary>
public class TrackingEvent
{
    private readonly TrackingEventData m_Data = new TrackingEventData();

    public TrackingEvent(string eventName)
    {
        m_Data.ts = DBTimeHelper.GetCurrentDBTimestamp();
        EventName = eventName;
    }

    public string EventName
    {
        get { return m_Data.eventName; }
        set
        {
            m_Data.eventName = value;
            m_Data.attr["eventName"] = value;
        }
    }

    public Dictionary<string, object> Payload
    {
        get { return m_Data.payload; }
    }

    public Dictionary<string, object> Attr
    {
        get { return m_Data.attr; }
    }

    public TrackingEventData GetData()
    {
        return m_Data;
    }
}
