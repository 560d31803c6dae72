using UnityEngine;

/// <summary>
/// Common base of the MonoBehaviour singletons, so a restart can find and reset them all.
/// </summary>
public abstract class Singleton : MonoBehaviour
{
    public virtual void Reset()
    {
    }
}

/// <summary>
/// The scene's T, found on first use; if none exists one is created on a new object kept across scene loads.
/// </summary>
public class Singleton<T> : Singleton where T : MonoBehaviour
{
    private static T s_Instance;

    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType<T>();
                if (s_Instance == null)
                {
                    s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    DontDestroyOnLoad(s_Instance.gameObject);
                }
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Forgets the instance; the next use finds or creates a fresh one.
    /// </summary>
    public override void Reset()
    {
        s_Instance = null;
    }

    protected virtual void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
    }
}
