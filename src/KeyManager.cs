using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies the keys (progress flags and counters) that a server reply grants to the current user.
/// </summary>
public static class KeyManager
{
    /// <summary>
    /// Each listed key ID adds one to that key; an ID listed twice adds two.
    /// </summary>
    public static void addKeys(int[] keyIDs, string source)
    {
        Dictionary<int, int> keys = BlitzHelper.currentUser.keys;
        foreach (int keyID in keyIDs)
        {
            int count;
            keys.TryGetValue(keyID, out count);
            keys[keyID] = count + 1;
        }
        Debug.Log("KeyManager.addKeys: " + keyIDs.Length + " key(s) from " + source);
    }
}
