/*
 * Keeps one ABM per bundle directory, registered by ABM.Create, and sends each query or command to
 * all of them. A check answers true as soon as any manager does, and progress and byte counts are
 * summed across managers.
 */
using System.Collections.Generic;

/// <summary>
/// The bundle managers by directory (menus, env, chars), and what is asked of all of them at once.
/// </summary>
public static class ABMs
{
    static readonly Dictionary<string, ABM> s_ABMs = new Dictionary<string, ABM>();

    public static void Add(string directory, ABM abm)
    {
        // The indexer replaces a manager already registered for the directory, where
        // Dictionary.Add would throw.
        s_ABMs[directory] = abm;
    }

    public static bool Exists(string directory)
    {
        return Get(directory) != null;
    }

    public static ABM Get(string directory)
    {
        ABM abm;
        s_ABMs.TryGetValue(directory, out abm);
        return abm;
    }

    public static bool Initialized()
    {
        foreach (ABM abm in s_ABMs.Values)
        {
            if (!abm.IsInitialized())
            {
                return false;
            }
        }
        // With no manager registered this reports false, so an empty registry never counts as
        // ready.
        return s_ABMs.Count > 0;
    }

    public static void Clear()
    {
        foreach (ABM abm in s_ABMs.Values)
        {
            abm.Clear();
        }
    }

    public static void Reset()
    {
        foreach (ABM abm in s_ABMs.Values)
        {
            abm.ResetState();
        }
    }

    public static bool IsLoading()
    {
        foreach (ABM abm in s_ABMs.Values)
        {
            if (abm.IsLoading())
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsDownloadingRequiredBundles()
    {
        foreach (ABM abm in s_ABMs.Values)
        {
            if (abm.IsDownloadingRequiredBundles())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The share of the tracked bundle and scene loads that are done; 1 when none is asked.
    /// </summary>
    public static float GetProgress()
    {
        int done = 0;
        int total = 0;
        foreach (ABM abm in s_ABMs.Values)
        {
            abm.AddProgress(ref done, ref total);
        }
        // Example: managers adding 3 of 4 and 0 of 0 give 0.75; with no tracked loads this gives 1
        // instead of dividing by zero.
        return total == 0 ? 1f : (float)done / total;
    }

    public static void GetBytes(ref long downloaded, ref long total)
    {
        // Adds onto the caller's values without zeroing them, so pass zeros for a fresh total.
        foreach (ABM abm in s_ABMs.Values)
        {
            abm.GetBytes(ref downloaded, ref total);
        }
    }
}
