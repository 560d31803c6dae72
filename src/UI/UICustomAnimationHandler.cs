using UnityEngine;

namespace UI
{
    /// <summary>
    /// Plays a UICustomAnimation asset on a target: the asset gives the duration, and the derived
    /// handler applies the asset's values to the target.
    /// </summary>
    public class UICustomAnimationHandler<T1, T2> : UIBaseAnimationHandler where T1 : UICustomAnimation
    {
        [SerializeField] protected T1 m_Animation;
        [SerializeField] protected T2 m_Target;

        protected override float Duration { get { return m_Animation != null ? m_Animation.m_ContentDuration : m_Duration; } }
    }
}
