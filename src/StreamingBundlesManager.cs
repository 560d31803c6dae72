using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// The bundles that ship with the app rather than being downloaded: found (preloaded) while the
/// first downloads run, opened when the start finishes preloading, closed on Restart.
/// </summary>
public class StreamingBundlesManager
{
    /// <summary>
    /// The intro battle's scene ships with the app so a new player can start without downloads.
    /// </summary>
    public static readonly List<string> STREAMING_BUNDLES = new List<string> { "scene_battle" };

    static StreamingBundlesManager s_Instance;

    readonly List<string> m_Preloaded = new List<string>();
    readonly List<string> m_Loaded = new List<string>();

    public static StreamingBundlesManager Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new StreamingBundlesManager();
            }
            return s_Instance;
        }
    }

    public void StartPreloadingStreamingAssetBundles(Action<bool> onDone)
    {
        bool found = true;
        foreach (string bundle in STREAMING_BUNDLES)
        {
            if (!AssetManager.Exists(bundle))
            {
                found = false;
            }
            else if (!m_Preloaded.Contains(bundle))
            {
                m_Preloaded.Add(bundle);
            }
        }
        onDone(found);
    }

    public void FinishPreloadingStreamingAssetBundles(Action<bool> onDone)
    {
        bool opened = true;
        foreach (string bundle in m_Preloaded)
        {
            if (AssetManager.Open(bundle) == null)
            {
                opened = false;
            }
            else if (!m_Loaded.Contains(bundle))
            {
                m_Loaded.Add(bundle);
            }
        }
        m_Preloaded.Clear();
        onDone(opened);
    }

    /// <summary>
    /// Drops what was preloaded without opening it.
    /// </summary>
    public void UnloadStreamingBundleBytes(Action onDone)
    {
        m_Preloaded.Clear();
        if (onDone != null)
        {
            onDone();
        }
    }

    public bool IsBundleLoaded(string bundle)
    {
        return m_Loaded.Contains(bundle) && AssetManager.IsOpen(bundle);
    }

    public BundleLevelHandle LoadSceneAsync(string bundle, string scene)
    {
        BundleLevelHandle handle = new BundleLevelHandle(scene);
        handle.Begin(IsBundleLoaded(bundle));
        return handle;
    }

    public void Restart()
    {
        foreach (string bundle in m_Loaded)
        {
            AssetManager.Close(bundle);
        }
        m_Loaded.Clear();
        m_Preloaded.Clear();
    }
}
