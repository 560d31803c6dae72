using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    /// Dragging across this UI area turns the 3D model under the locator about its vertical axis.
    /// </summary>
    public class RotateUnit : MonoBehaviour, IDragHandler
    {
        [SerializeField] private float m_DegreesPerPixel = 0.5f;

        private Transform m_Locator;

        public void SetLocator(Transform locator)
        {
            m_Locator = locator;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (m_Locator != null)
            {
                m_Locator.Rotate(0f, -eventData.delta.x * m_DegreesPerPixel, 0f);
            }
        }
    }
}
