/*
 * Keeps a camera's viewport matching the on-screen area of a UI RectTransform. It recomputes every
 * frame, in edit mode as well, on enable, and whenever a new target is set.
 */
using Core;
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public class CameraViewportFromRectTransform : MonoBehaviour {

    [SerializeField] private RectTransform m_TargetRectTransform;
    private Camera m_Camera;

    public void SetTargetRectTransform(RectTransform rectTransform) {
        m_TargetRectTransform = rectTransform;
        Update();
    }

    void OnEnable() {
        Update();
    }

    void Update() {
        if (this.m_Camera == null)
        {
            m_Camera = this.GetComponent<Camera>();
        }

        if (this.m_TargetRectTransform == null || this.m_Camera == null)
        {
            return;
        }
        
        var rect = Util.ScreenRectForRectTransform(m_TargetRectTransform, null);
        // Dividing the pixel rect by the screen size gives the 0 to 1 fractions Camera.rect
        // expects. A rect 540 pixels wide on a 1080-wide screen becomes width 0.5.
        rect.max = new Vector2(rect.max.x / Screen.width, rect.max.y / Screen.height);
        rect.min = new Vector2(rect.min.x / Screen.width, rect.min.y / Screen.height);
        m_Camera.rect = rect;
    }
}
