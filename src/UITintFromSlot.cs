using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, its graphic takes the color of the slot graphic it is placed on.
/// </summary>
public class UITintFromSlot : MonoBehaviour
{
    [SerializeField] private Graphic m_Slot;
    [SerializeField] private Graphic m_Target;

    private void LateUpdate()
    {
        if (m_Slot != null && m_Target != null)
        {
            m_Target.color = m_Slot.color;
        }
    }
}
