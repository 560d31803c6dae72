using ServerObjects;

/// <summary>
/// The event data of the latest login; each login replaces it, also with null when none came.
/// </summary>
public static class DataManager
{
    public static EventData eventData;

    public static void OverrideEventData(EventData data)
    {
        eventData = data;
    }
}
