/*
 * Maps the handler's delta through a curve, then reads a gradient at that position to set an
 * Image's color. This lets the curve reshape how fast the colors change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [CreateAssetMenuAttribute( fileName = "NewColorAnimation", menuName ="UIAnimation/ColorAnimation", order = -1)]
	public class UIColorAnimation : UICustomAnimation
	{
		public Gradient m_ColorGradient;
        public AnimationCurve m_SourceColorCurve;
	}

    public class UIColorAnimationHandler : UICustomAnimationHandler<UIColorAnimation, Image>
    {
        protected override void AnimateValues(float delta)
        {
            m_Target.color = m_Animation.m_ColorGradient.Evaluate( m_Animation.m_SourceColorCurve.Evaluate(delta) );
        }
    }
}
