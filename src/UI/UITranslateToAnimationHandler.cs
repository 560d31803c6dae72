using UnityEngine;

namespace UI
{
    /// <summary>
    /// Moves its object from one point to another over the animation, the curve shaping the
    /// progress (linear without one). The end points are read when the animation starts.
    /// </summary>
    public class UITranslateToAnimationHandler : UIBaseAnimationHandler
    {
        [SerializeField] private RectTransform m_AnimateFrom;
        [SerializeField] private RectTransform m_AnimateTo;
        [SerializeField] private AnimationCurve m_Curve;

        private Vector3 m_From;
        private Vector3 m_To;

        public RectTransform GetAnimateFrom()
        {
            return m_AnimateFrom;
        }

        public void SetAnimateFrom(RectTransform from)
        {
            m_AnimateFrom = from;
        }

        public void SetAnimateTo(RectTransform to)
        {
            m_AnimateTo = to;
        }

        protected override void OnAnimationStart()
        {
            m_From = m_AnimateFrom != null ? m_AnimateFrom.position : transform.position;
            m_To = m_AnimateTo != null ? m_AnimateTo.position : m_From;
        }

        protected override void AnimateValues(float delta)
        {
            float p = m_Curve != null && m_Curve.length > 0 ? m_Curve.Evaluate(delta) : delta;
            transform.position = m_From + (m_To - m_From) * p;
        }
    }
}
