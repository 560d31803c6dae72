using UnityEngine;

/// <summary>
/// This class handle the animation data 
/// </summary>
public class ActionControllerCurves : ScriptableObject
{
	/// <summary>
	/// Durations are in seconds and divide the elapsed time, so a zero duration gives an infinite
	/// or NaN curve input.
	/// </summary>
	public float		m_ToDuration		= 0.2f;
	public AnimationCurve m_ToCurve		= AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

	public float		m_FromDuration		= 0.2f;
	public AnimationCurve m_FromCurve	= AnimationCurve.EaseInOut(0.0f, 1.0f, 1.0f, 0.0f);
}
