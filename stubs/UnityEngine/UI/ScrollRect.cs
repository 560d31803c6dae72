// Stand-in for Unity's UnityEngine.UI.ScrollRect: the content's place within the viewport as a normalized position, inertia and onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// There are no drag or scroll-wheel handlers here, so the content moves only through
    /// normalizedPosition, anchoredPosition or a velocity set from code; Unity's ScrollRect also
    /// moves it under the pointer.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 m_Velocity, m_PrevPosition;
        bool m_HasPrev;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        public void StopMovement() { m_Velocity = Vector2.zero; }

        // The content's bounds in the view's space, widened to the view's size where smaller (about the content's pivot), as Unity does.
        void GetBounds(out Rect view, out Rect contentBounds)
        {
            view = viewRect.rect;
            if (m_Content == null) { contentBounds = view; return; }
            Vector3[] c = new Vector3[4];
            m_Content.GetWorldCorners(c);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 w in c)
            {
                Vector3 p = viewRect.InverseTransformPoint(w);
                min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
                max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
            }
            Vector2 size = max - min, pos = (min + max) * 0.5f;
            for (int a = 0; a < 2; a++)
            {
                float excess = view.size[a] - size[a];
                if (excess > 0f) { pos[a] -= excess * (m_Content.pivot[a] - 0.5f); size[a] = view.size[a]; }
            }
            contentBounds = new Rect(pos - size * 0.5f, size);
        }

        float GetNormalized(int axis)
        {
            Rect view, cb;
            GetBounds(out view, out cb);
            float hidden = cb.size[axis] - view.size[axis];
            if (hidden <= 0f || Mathf.Approximately(cb.size[axis], view.size[axis])) return view.min[axis] > cb.min[axis] ? 1f : 0f;
            return (view.min[axis] - cb.min[axis]) / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Rect view, cb;
            GetBounds(out view, out cb);
            float hidden = cb.size[axis] - view.size[axis];
            float newPos = m_Content.anchoredPosition[axis] + (view.min[axis] - value * hidden) - cb.min[axis];
            Vector2 ap = m_Content.anchoredPosition;
            if (Mathf.Abs(ap[axis] - newPos) > 0.01f)
            {
                ap[axis] = newPos;
                m_Content.anchoredPosition = ap;
                m_Velocity[axis] = 0f;
            }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }

        // Inertia carries the content on, slowing by decelerationRate each second; Clamped and Elastic keep it inside the view.
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (m_Velocity != Vector2.zero && dt > 0f)
            {
                if (!m_Horizontal) m_Velocity.x = 0f;
                if (!m_Vertical) m_Velocity.y = 0f;
                if (m_Inertia)
                {
                    m_Content.anchoredPosition += m_Velocity * dt;
                    m_Velocity *= Mathf.Pow(m_DecelerationRate, dt);
                    if (m_Velocity.sqrMagnitude < 1f) m_Velocity = Vector2.zero;
                }
                else m_Velocity = Vector2.zero;
                // Elastic is clamped at once here, as Clamped is; Unity lets the content overshoot
                // and springs it back over its elasticity time.
                if (m_MovementType != MovementType.Unrestricted)
                    for (int a = 0; a < 2; a++)
                    {
                        float n = GetNormalized(a);
                        if (n < 0f || n > 1f) { SetNormalizedPosition(Mathf.Clamp01(n), a); m_Velocity[a] = 0f; }
                    }
            }
            Vector2 pos = m_Content.anchoredPosition;
            if (m_HasPrev && pos != m_PrevPosition) m_OnValueChanged.Invoke(normalizedPosition);
            m_PrevPosition = pos; m_HasPrev = true;
        }
    }
}
