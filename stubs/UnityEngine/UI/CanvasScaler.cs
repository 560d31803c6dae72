// Stand-in for Unity's UnityEngine.UI CanvasScaler and GraphicRaycaster: the scaler's settings, and raycasts against the canvas's graphics by their rectangles.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas m_Canvas;
        Canvas canvas { get { return m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<Canvas>()); } }

        public override Camera eventCamera
        {
            get { Canvas c = canvas; return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; }
        }

        // Every active raycast-target graphic under this canvas whose rectangle holds the point; later siblings are on top.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, depth = i, index = resultAppendList.Count, screenPosition = eventData.position });
            }
        }
    }
}
