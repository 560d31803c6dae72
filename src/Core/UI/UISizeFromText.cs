using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
    /// <summary>
    /// Sizes its rect to fit a text: the text's preferred width (and height), plus padding.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UISizeFromText : MonoBehaviour
    {
        [SerializeField] private Text m_Text;
        [SerializeField] private Vector2 m_Padding;
        [SerializeField] private bool m_FitHeight;

        public void SetSizeFromText()
        {
            RectTransform rect = (RectTransform)transform;
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_Text.preferredWidth + m_Padding.x);
            if (m_FitHeight)
            {
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_Text.preferredHeight + m_Padding.y);
            }
        }
    }
}
