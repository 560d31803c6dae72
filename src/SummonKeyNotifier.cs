using UnityEngine;

/// <summary>
/// Added to the village's summon key: its children (the key's alert) show while the player holds
/// a summon key and the summoner is not open.
/// </summary>
public class SummonKeyNotifier : MonoBehaviour
{
    bool m_Showable = true;

    public void SetShowable(bool showable)
    {
        m_Showable = showable;
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        bool show = m_Showable && HasSummonKey();
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf != show)
                child.gameObject.SetActive(show);
        }
    }

    static bool HasSummonKey()
    {
        LocalUser user = BlitzHelper.currentUser;
        if (user == null || user.items == null)
            return false;
        foreach (GSSummonKey key in GSStaticData<GSSummonKey>.data.Values)
        {
            int quantity;
            if (user.items.TryGetValue(key.itemID, out quantity) && quantity > 0)
                return true;
        }
        return false;
    }
}
