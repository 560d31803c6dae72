using UnityEngine;

/// <summary>
/// List item with a collapsed and an expanded view; ToggleState flips between them.
/// </summary>
public class ExpandableListItem : MonoBehaviour
{
    [SerializeField]
    private GameObject m_CollapsedContent;
    [SerializeField]
    private GameObject m_ExpandedContent;

    private bool m_Expanded;

    public void ToggleState()
    {
        m_Expanded = !m_Expanded;
        if (m_CollapsedContent != null)
        {
            m_CollapsedContent.SetActive(!m_Expanded);
        }
        if (m_ExpandedContent != null)
        {
            m_ExpandedContent.SetActive(m_Expanded);
        }
    }
}
