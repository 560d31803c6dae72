using System.Collections.Generic;

/// <summary>
/// A list of bundles asked of one ABM: done when each has loaded or is known to be missing.
/// </summary>
public class BundleListHandle
{
    readonly ABM m_ABM;
    readonly List<string> m_Bundles;

    public BundleListHandle(ABM abm, List<string> bundles)
    {
        m_ABM = abm;
        m_Bundles = new List<string>(bundles);
    }

    public bool IsDone()
    {
        foreach (string bundle in m_Bundles)
        {
            if (!m_ABM.IsBundleLoadDone(bundle))
            {
                return false;
            }
        }
        return true;
    }
}
