using UnityEngine;

/// <summary>
/// A row of star slots: the first stars are lit, and with showEmpty the slots up to the maximum
/// show empty stars; other slots are hidden. A maximum of zero or less means every slot.
/// </summary>
public class RankStars : MonoBehaviour
{
    [SerializeField] private GameObject[] m_FullStars = new GameObject[0];
    [SerializeField] private GameObject[] m_EmptyStars = new GameObject[0];

    public void SetStars(int stars, int maxStars = 0, bool showEmpty = false)
    {
        int slots = maxStars > 0 ? Mathf.Min(maxStars, m_FullStars.Length) : m_FullStars.Length;
        for (int i = 0; i < m_FullStars.Length; i++)
        {
            bool full = i < stars && i < slots;
            m_FullStars[i].SetActive(full);
            if (i < m_EmptyStars.Length)
            {
                m_EmptyStars[i].SetActive(!full && showEmpty && i < slots);
            }
        }
    }
}
