/*
 * Each frame, a press inside the area starts a drag, holding the button turns this object by the
 * mouse's horizontal movement, and any other frame ends the drag.
 */
using UnityEngine;

/// <summary>
/// Lets the player spin a shown model about its vertical axis by dragging inside m_DraggableArea.
/// </summary>
public class Gyroscope : MonoBehaviour
{
    public RectTransform m_DraggableArea;
    public float m_DegreesPerPixel = 0.5f;

    private bool m_Dragging;
    private float m_LastX;

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Canvas canvas = m_DraggableArea != null ? m_DraggableArea.GetComponentInParent<Canvas>() : null;
            m_Dragging = m_DraggableArea != null && RectTransformUtility.RectangleContainsScreenPoint(m_DraggableArea, Input.mousePosition, canvas != null ? canvas.worldCamera : null);
            m_LastX = Input.mousePosition.x;
        }
        else if (m_Dragging && Input.GetMouseButton(0))
        {
            // Moving left turns it positively about its local Y axis: 10 pixels left at 0.5
            // degrees per pixel rotates it 5 degrees.
            transform.Rotate(0f, (m_LastX - Input.mousePosition.x) * m_DegreesPerPixel, 0f);
            m_LastX = Input.mousePosition.x;
        }
        else
        {
            m_Dragging = false;
        }
    }
}
