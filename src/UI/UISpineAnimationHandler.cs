using Spine.Unity;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Plays a named Spine animation (with an optional skin); the animation lasts as long as the
    /// Spine animation does.
    /// </summary>
    public class UISpineAnimationHandler : UIBaseAnimationHandler
    {
        [SerializeField] private SkeletonGraphic m_Skeleton;
        public string m_AnimationName;
        [SerializeField] private bool m_Loop;

        private float m_SpineDuration;

        protected override float Duration { get { return m_SpineDuration; } }

        public void SetSkin(string skinName)
        {
            m_Skeleton.Skeleton.SetSkin(skinName);
            m_Skeleton.Skeleton.SetToSetupPose();
        }

        protected override void OnAnimationStart()
        {
            m_SpineDuration = m_Skeleton.AnimationState.SetAnimation(0, m_AnimationName, m_Loop).EndTime;
        }
    }
}
