using System.Collections.Generic;

/// <summary>
/// A bundle to download after login: which ABM directory holds it, whether the start must wait for
/// it (required) or it downloads in the background, and its place in the order.
/// </summary>
[System.Serializable]
public class GSDownloadQueue : GSStaticData<GSDownloadQueue>
{
    public string directory;
    public string assetbundle;
    public bool required;
    public int order;

    public static List<GSDownloadQueue> sortedDownloadQueue()
    {
        List<GSDownloadQueue> queue = data == null ? new List<GSDownloadQueue>() : new List<GSDownloadQueue>(data.Values);
        queue.Sort((a, b) => a.order.CompareTo(b.order));
        return queue;
    }
}
