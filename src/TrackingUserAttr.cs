/// <summary>
/// An event that records user attributes (install, session start): values go in Attr.
/// </summary>
public class TrackingUserAttr : TrackingEvent
{
    public TrackingUserAttr() : base(null)
    {
    }

    public void Set(string key, object value)
    {
        Attr[key] = value;
    }
}
