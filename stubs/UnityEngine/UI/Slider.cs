// Stand-in for Unity's UnityEngine.UI.Slider: value kept within min/max (whole numbers if set), onValueChanged, fill and handle anchors.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only code that sets value moves it. Unlike Unity's Slider, this stub handles no drag, click
    /// or key moves.
    /// </summary>
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>
        /// Unity redraws after any range change, but here the fill and handle stay put when the
        /// clamped value does not change.
        /// </summary>
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }
        float normalizedValue
        {
            get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue)); }
        }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        void Set(float input)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            m_OnValueChanged.Invoke(v);
        }

        // As Unity: the fill spans from the start edge to the value, the handle sits at the value.
        void UpdateVisuals()
        {
            int axis = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float n = normalizedValue;
            if (m_FillRect != null)
            {
                Vector2 mn = Vector2.zero, mx = Vector2.one;
                if (reverse) mn[axis] = 1f - n; else mx[axis] = n;
                m_FillRect.anchorMin = mn; m_FillRect.anchorMax = mx;
            }
            if (m_HandleRect != null)
            {
                Vector2 mn = Vector2.zero, mx = Vector2.one;
                mn[axis] = mx[axis] = reverse ? 1f - n : n;
                m_HandleRect.anchorMin = mn; m_HandleRect.anchorMax = mx;
            }
        }
    }
}
