using UnityEngine;

/// <summary>
/// Lays its active children out in a row (or a column), one after another from its start, with a
/// spacing between them. ApplyLayout redoes it after children change.
/// </summary>
public class UILayout : MonoBehaviour
{
    [SerializeField] private bool m_Horizontal = true;
    [SerializeField] private float m_Spacing;

    public void ApplyLayout()
    {
        float position = 0f;
        foreach (Transform child in transform)
        {
            RectTransform rect = child as RectTransform;
            if (rect == null || !child.gameObject.activeSelf)
            {
                continue;
            }
            float size = m_Horizontal ? rect.rect.width * rect.localScale.x : rect.rect.height * rect.localScale.y;
            float center = position + size * 0.5f;
            rect.anchoredPosition = m_Horizontal ? new Vector2(center, rect.anchoredPosition.y) : new Vector2(rect.anchoredPosition.x, -center);
            position += size + m_Spacing;
        }
    }
}
