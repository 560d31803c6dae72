using UnityEngine;

namespace UI
{
    /// <summary>
    /// Keeps a UI element over a point of the 3D world (a transform plus an offset), as the main
    /// camera sees it.
    /// </summary>
    public class UIWorldAnchor : MonoBehaviour
    {
        private Transform m_WorldTarget;
        private Vector3 m_Offset;

        public void Anchor(Transform worldTarget, Vector3 offset)
        {
            m_WorldTarget = worldTarget;
            m_Offset = offset;
            LateUpdate();
        }

        private void LateUpdate()
        {
            Camera camera = Camera.main;
            if (m_WorldTarget != null && camera != null)
            {
                transform.position = RectTransformUtility.WorldToScreenPoint(camera, m_WorldTarget.position + m_Offset);
            }
        }
    }
}
