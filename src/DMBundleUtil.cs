using System.Collections.Generic;
using Core;
using UnityEngine;

/// <summary>
/// Finds assets by name alone. Each ABM's index bundle (ABM_*_BUNDLE) holds a text asset "index":
/// JSON of bundle name to the names of the assets in it. Initialize reads the three indexes; the
/// loads then go to the ABM and bundle that hold the asset.
/// </summary>
public static class DMBundleUtil
{
    public const string ABM_MENUS_BUNDLE = "abm_menus";
    public const string ABM_ENV_BUNDLE = "abm_env";
    public const string ABM_CHAR_BUNDLE = "abm_chars";
    const string INDEX_ASSET = "index";

    class Location
    {
        public ABM abm;
        public string bundle;
    }

    static Dictionary<string, Location> s_Index;

    public static void Initialize()
    {
        if (s_Index != null)
        {
            return;
        }
        s_Index = new Dictionary<string, Location>();
        AddIndex(MenusABM.Get(), ABM_MENUS_BUNDLE);
        AddIndex(EnvABM.Get(), ABM_ENV_BUNDLE);
        AddIndex(CharABM.Get(), ABM_CHAR_BUNDLE);
    }

    static void AddIndex(ABM abm, string indexBundle)
    {
        TextAsset index = abm == null ? null : abm.LoadAsset<TextAsset>(indexBundle, INDEX_ASSET);
        if (index == null)
        {
            Debug.LogError("DMBundleUtil: index bundle " + indexBundle + " is not loaded");
            return;
        }
        Dictionary<string, List<string>> bundles = AssetBundleUtil.Deserialize<Dictionary<string, List<string>>>(index);
        if (bundles == null)
        {
            return;
        }
        foreach (KeyValuePair<string, List<string>> bundle in bundles)
        {
            foreach (string asset in bundle.Value)
            {
                s_Index[asset] = new Location { abm = abm, bundle = bundle.Key };
            }
        }
    }

    public static bool IsInitialized()
    {
        return s_Index != null;
    }

    public static bool AssetExists(string assetName)
    {
        return assetName != null && s_Index != null && s_Index.ContainsKey(assetName);
    }

    static Location Find(string assetName)
    {
        if (!AssetExists(assetName))
        {
            Debug.LogError("DMBundleUtil: no bundle holds asset \"" + assetName + "\"");
            return null;
        }
        return s_Index[assetName];
    }

    /// <summary>
    /// The asset at once, opening its bundle now if it isn't loaded; null when no bundle holds it.
    /// </summary>
    public static T LoadAsset<T>(string assetName) where T : Object
    {
        Location location = Find(assetName);
        if (location == null)
        {
            return null;
        }
        location.abm.LoadBundleNow(location.bundle);
        return location.abm.LoadAsset<T>(location.bundle, assetName);
    }

    public static BundleAssetHandle<T> LoadAssetAsync<T>(string assetName) where T : Object
    {
        Location location = Find(assetName);
        if (location == null)
        {
            return new BundleAssetHandle<T>(null, null, assetName);
        }
        location.abm.LoadBundle(location.bundle, false, true);
        return new BundleAssetHandle<T>(location.abm, location.bundle, assetName);
    }

    public static BundleAssetHandleAsync<T> LoadAssetAsyncSlow<T>(string assetName) where T : Object
    {
        Location location = Find(assetName);
        if (location == null)
        {
            return new BundleAssetHandleAsync<T>(null, null, assetName);
        }
        location.abm.LoadBundle(location.bundle, false, false);
        return new BundleAssetHandleAsync<T>(location.abm, location.bundle, assetName);
    }
}
