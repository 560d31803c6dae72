using UnityEngine;

public static class DBFileHelper
{
    /// <summary>
    /// A DB table from the bindata bundle, or null when the menus bundle manager isn't up yet.
    /// </summary>
    public static TextAsset TestLoadFromAB(string tableName)
    {
        if (!MenusABM.Exists())
        {
            Debug.LogError("DBFileHelper: bundles are not initialized, cannot load " + tableName);
            return null;
        }
        return MenusABM.Get().LoadAsset<TextAsset>("bindata", tableName);
    }
}
