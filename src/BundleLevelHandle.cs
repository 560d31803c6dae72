using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A scene held in a bundle: loaded additively once its bundle is open (Begin), done when the scene
/// load is, or at once when the bundle is missing.
/// </summary>
public class BundleLevelHandle
{
    readonly string m_Scene;
    AsyncOperation m_Operation;
    bool m_Failed;

    public BundleLevelHandle(string scene)
    {
        m_Scene = scene;
    }

    public bool IsBegun()
    {
        return m_Operation != null || m_Failed;
    }

    public void Begin(bool bundleLoaded)
    {
        if (bundleLoaded)
        {
            m_Operation = SceneManager.LoadSceneAsync(m_Scene, LoadSceneMode.Additive);
        }
        else
        {
            m_Failed = true;
            Debug.LogError("BundleLevelHandle: the bundle of scene " + m_Scene + " is missing");
        }
    }

    public bool IsDone()
    {
        return m_Failed || (m_Operation != null && m_Operation.isDone);
    }
}
