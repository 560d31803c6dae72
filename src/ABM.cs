using System.Collections.Generic;
using System.IO;
using Core;
using UnityEngine;

/// <summary>
/// Asset bundle manager of one bundle directory. It downloads bundles from its address into the
/// local store (AssetManager.bundleRoot, which here already holds them): required bundles first, then
/// the download queue, a slot count per frame. It opens the bundles asked to load once downloaded,
/// loads the scenes asked of them, and closes them on Clear unless persistent.
/// </summary>
public class ABM : MonoBehaviour
{
    string m_Directory;
    string m_Address;
    bool m_Initialized;
    int m_DownloadSlots = 1;
    readonly Dictionary<string, BundleInfo> m_Bundles = new Dictionary<string, BundleInfo>();
    readonly List<BundleInfo> m_DownloadQueue = new List<BundleInfo>();
    readonly List<KeyValuePair<BundleInfo, BundleLevelHandle>> m_Levels = new List<KeyValuePair<BundleInfo, BundleLevelHandle>>();

    /// <summary>
    /// Bundles are only simulated inside the editor; a player always reads real bundles.
    /// </summary>
    public static bool IsSimMode()
    {
        return false;
    }

    protected static T Create<T>(string directory, string address) where T : ABM
    {
        T abm = new GameObject(typeof(T).Name).AddComponent<T>();
        DontDestroyOnLoad(abm.gameObject);
        abm.m_Directory = directory;
        abm.m_Address = address;
        ABMs.Add(directory, abm);
        return abm;
    }

    void Start()
    {
        m_Initialized = Directory.Exists(AssetManager.bundleRoot);
        if (m_Initialized)
        {
            Debug.Log("ABM " + m_Directory + ": bundles of " + m_Address + " read from " + AssetManager.bundleRoot);
        }
        else
        {
            Debug.LogError("ABM " + m_Directory + ": no bundle store at " + AssetManager.bundleRoot);
        }
    }

    public bool IsInitialized()
    {
        return m_Initialized;
    }

    BundleInfo Info(string name)
    {
        BundleInfo info;
        if (!m_Bundles.TryGetValue(name, out info))
        {
            info = new BundleInfo(name);
            m_Bundles.Add(name, info);
        }
        return info;
    }

    public void SetDownloadSlotCount(int count)
    {
        m_DownloadSlots = Mathf.Max(1, count);
    }

    public void SetBundleRequired(string name)
    {
        BundleInfo info = Info(name);
        m_DownloadQueue.Remove(info);
        info.required = true;
    }

    public void SetBundlesRequired(List<string> names)
    {
        foreach (string name in names)
        {
            SetBundleRequired(name);
        }
    }

    public void AddBundleToDownloadQueue(string name)
    {
        BundleInfo info = Info(name);
        if (!info.required && !info.downloaded && !m_DownloadQueue.Contains(info))
        {
            m_DownloadQueue.Add(info);
        }
    }

    public void AddBundlesToDownloadQueue(List<string> names)
    {
        foreach (string name in names)
        {
            AddBundleToDownloadQueue(name);
        }
    }

    public void SetBundlePersistent(string name)
    {
        Info(name).persistent = true;
    }

    public void UnsetBundlePersistent(string name)
    {
        Info(name).persistent = false;
    }

    /// <summary>
    /// Asks for a bundle to be downloaded (as required) and opened. A persistent one survives Clear;
    /// a tracked one counts in ABMs.IsLoading and GetProgress.
    /// </summary>
    public void LoadBundle(string name, bool persistent, bool tracked)
    {
        BundleInfo info = Info(name);
        info.persistent |= persistent;
        info.tracked |= tracked;
        info.loadRequested = true;
        SetBundleRequired(name);
    }

    public BundleListHandle LoadBundleList(List<string> names, bool persistent = false)
    {
        foreach (string name in names)
        {
            LoadBundle(name, persistent, true);
        }
        return new BundleListHandle(this, names);
    }

    public BundleLevelHandle LoadSceneAsync(string bundle, string scene)
    {
        LoadBundle(bundle, false, true);
        BundleLevelHandle handle = new BundleLevelHandle(scene);
        m_Levels.Add(new KeyValuePair<BundleInfo, BundleLevelHandle>(Info(bundle), handle));
        return handle;
    }

    /// <summary>
    /// Downloads and opens the bundle at once, for a load that can't wait a frame.
    /// </summary>
    public void LoadBundleNow(string name)
    {
        LoadBundle(name, false, false);
        Download(Info(name));
        Open(Info(name));
    }

    public bool IsBundleLoadDone(string name)
    {
        BundleInfo info;
        return m_Bundles.TryGetValue(name, out info) && info.loadRequested && info.IsLoadDone();
    }

    public bool IsAssetBundleLoaded(string name)
    {
        BundleInfo info;
        return m_Bundles.TryGetValue(name, out info) && info.bundle != null;
    }

    /// <summary>
    /// The asset from a loaded bundle; null while the bundle isn't loaded.
    /// </summary>
    public T LoadAsset<T>(string bundle, string assetName) where T : Object
    {
        BundleInfo info;
        if (!m_Bundles.TryGetValue(bundle, out info) || info.bundle == null)
        {
            return null;
        }
        return info.bundle.LoadAsset<T>(assetName);
    }

    void Download(BundleInfo info)
    {
        info.downloaded = true;
    }

    void Open(BundleInfo info)
    {
        if (info.loadRequested && info.downloaded && !info.missing && info.bundle == null)
        {
            info.bundle = AssetManager.Open(info.name);
            info.missing = info.bundle == null;
        }
    }

    void Update()
    {
        int slots = m_DownloadSlots;
        foreach (BundleInfo info in m_Bundles.Values)
        {
            if (slots > 0 && info.required && !info.downloaded)
            {
                Download(info);
                slots--;
            }
        }
        while (slots > 0 && m_DownloadQueue.Count > 0)
        {
            Download(m_DownloadQueue[0]);
            m_DownloadQueue.RemoveAt(0);
            slots--;
        }
        foreach (BundleInfo info in m_Bundles.Values)
        {
            Open(info);
        }
        foreach (KeyValuePair<BundleInfo, BundleLevelHandle> level in m_Levels)
        {
            if (!level.Value.IsBegun() && level.Key.IsLoadDone())
            {
                level.Value.Begin(level.Key.bundle != null);
            }
        }
        m_Levels.RemoveAll(level => level.Value.IsDone());
    }

    /// <summary>
    /// Closes every loaded bundle that isn't persistent.
    /// </summary>
    public void Clear()
    {
        foreach (BundleInfo info in m_Bundles.Values)
        {
            if (info.bundle != null && !info.persistent)
            {
                AssetManager.Close(info.name);
                info.bundle = null;
                info.loadRequested = false;
                info.tracked = false;
            }
        }
    }

    /// <summary>
    /// Back to a fresh start: every bundle closed and forgotten, queues emptied.
    /// </summary>
    public void ResetState()
    {
        foreach (BundleInfo info in m_Bundles.Values)
        {
            AssetManager.Close(info.name);
        }
        m_Bundles.Clear();
        m_DownloadQueue.Clear();
        m_Levels.Clear();
    }

    public bool IsLoading()
    {
        foreach (BundleInfo info in m_Bundles.Values)
        {
            if (info.tracked && info.loadRequested && !info.IsLoadDone())
            {
                return true;
            }
        }
        return m_Levels.Count > 0;
    }

    public bool IsDownloadingRequiredBundles()
    {
        foreach (BundleInfo info in m_Bundles.Values)
        {
            if (info.required && !info.downloaded)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds the tracked loads and the scene loads, and how many of them are done.
    /// </summary>
    public void AddProgress(ref int done, ref int total)
    {
        foreach (BundleInfo info in m_Bundles.Values)
        {
            if (info.tracked && info.loadRequested)
            {
                total++;
                done += info.IsLoadDone() ? 1 : 0;
            }
        }
        total += m_Levels.Count;
    }

    /// <summary>
    /// Adds the bytes of the bundles asked for (required or queued) and of those downloaded.
    /// </summary>
    public void GetBytes(ref long downloaded, ref long total)
    {
        foreach (BundleInfo info in m_Bundles.Values)
        {
            if (info.required || m_DownloadQueue.Contains(info))
            {
                total += info.size;
                downloaded += info.downloaded ? info.size : 0;
            }
        }
    }
}
