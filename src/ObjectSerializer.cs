using UnityEngine;

/// <summary>
/// Reads a DB table (a bindata TextAsset) into T, in the same form as the GS tables.
/// </summary>
public class ObjectSerializer<T>
{
    public T GetSerializedObjectFromTextAsset(TextAsset asset)
    {
        if (asset == null)
        {
            Debug.LogError("ObjectSerializer: no data for " + typeof(T).Name);
            return default(T);
        }
        return Core.AssetBundleUtil.Deserialize<T>(asset);
    }

    public T GetSerializedObjectFromResources(string path)
    {
        return GetSerializedObjectFromTextAsset(Resources.Load<TextAsset>(path));
    }
}
