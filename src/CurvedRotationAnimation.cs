/*
 * Rotates a transform between the rotation it had at construction and a destination, easing by
 * curves from ActionControllerCurves as UpdateAnimation runs each frame. StartAnimationTo moves
 * from origin to destination; StartAnimationFrom takes the current rotation as destination and
 * plays the from-curve, which runs from 1 to 0, so the slerp heads back to the origin.
 */
using UnityEngine;

public class CurvedRotationAnimation
{
	private Quaternion				m_OriginRotation		= Quaternion.identity;
	private Quaternion				m_DestinationRotation	= Quaternion.identity;

	private	Transform				m_Target;
	private ActionControllerCurves	m_Curves;

	private bool					m_Animating				= false;
	private bool					m_AnimateTo				= false;
	private float					m_Timer					= 0.0f;

	public CurvedRotationAnimation( Transform target, ActionControllerCurves curves)
	{
		m_Target		= target;
		m_OriginRotation= m_Target.rotation;

		if (curves == null)
		{
			// Missing curves fall back to defaults of 0.2 seconds each way.
			m_Curves	= ScriptableObject.CreateInstance<ActionControllerCurves>();
		}
		else
		{
			m_Curves	= curves;
		}
	}

	public Quaternion GetOriginRotation()
	{
		return m_OriginRotation;
	}

	public void StartAnimationTo( Quaternion destinationRotation )
	{
		m_DestinationRotation	= destinationRotation;
		m_Animating				= true;
		m_AnimateTo				= true;
		m_Timer					= 0.0f;
	}

	public void StartAnimationFrom()
	{
		m_DestinationRotation	= m_Target.rotation;
		m_Animating				= true;
		m_AnimateTo				= false;
		m_Timer					= 0.0f;
	}

	public bool IsAnimating()
	{
		return m_Animating;
	}

	public void EndAnimation()
	{
		m_Animating				= false;

		if (m_AnimateTo)
		{
			m_Target.rotation	= m_DestinationRotation;
		}
		else
		{
			m_Target.rotation	= m_OriginRotation;
		}
	}

	public void UpdateAnimation()
	{
		if (!m_Animating)
		{
			return;
		}

		m_Timer					+= Time.deltaTime;

		if (m_AnimateTo)
		{
			if ( Animate(m_Target, m_Timer, m_Curves.m_ToDuration, m_Curves.m_ToCurve) )
			{
				EndAnimation();
			}
		}
		else if (Animate(m_Target, m_Timer, m_Curves.m_FromDuration, m_Curves.m_FromCurve))
		{
			EndAnimation();
		}
	}

	private bool Animate( Transform target, float timer, float duration, AnimationCurve curve )
	{
		// At 0.1 seconds of a 0.2 second ease-in-out, time is 0.5 and the curve gives 0.5, so the
		// rotation is halfway.
		float time					= m_Timer / duration;
		float evaluatedCurveValue	= curve.Evaluate( time );

		target.rotation				= Quaternion.Slerp( m_OriginRotation, m_DestinationRotation, evaluatedCurveValue );

		return timer > duration;
	}
}
