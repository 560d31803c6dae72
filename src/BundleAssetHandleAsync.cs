using UnityEngine;

/// <summary>
/// A handle from DMBundleUtil.LoadAssetAsyncSlow: its bundle loads in the background, outside the
/// loading progress that ABMs reports.
/// </summary>
public class BundleAssetHandleAsync<T> : Core.BundleAssetHandle<T> where T : Object
{
    public BundleAssetHandleAsync(ABM abm, string bundle, string assetName) : base(abm, bundle, assetName)
    {
    }
}
