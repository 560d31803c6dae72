/*
 * Samples an alpha curve asset and writes the result to a CanvasGroup's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [CreateAssetMenu(fileName = "NewAlphaAnimation", menuName = "UIAnimation/AlphaAnimation", order = -1)]
    public class UIAlphaAnimation : UICustomAnimation
    {
        public AnimationCurve m_AlphaCurve;
    }

    public class UIAlphaAnimationHandler : UICustomAnimationHandler<UIAlphaAnimation, CanvasGroup>
    {
        protected override void AnimateValues( float delta )
        {
            // The delta comes from the base handler and is used as the curve's input.
            m_Target.alpha = m_Animation.m_AlphaCurve.Evaluate( delta );
        }
    }
}
