/*
 * Each LateUpdate rebuilds the pose from the position minus last frame's shake, then applies, in
 * this order, the running transition, the look-at (which overrides the transition's rotation), a
 * new shake offset, and finally the field of view with any punch subtracted. A duration of -1
 * marks the transition, look and FOV blend as idle. Shake and punch are idle once their timers
 * pass their ends. Awake registers the one instance that both Instance and Get return, and
 * StartTransition cancels any look-at.
 */
using UnityEngine;
using Core;

/// <summary>
/// Moves the battle camera (the component sits on it): timed transitions to an orientation,
/// turning to look at a point or a moving transform, field of view blends, shakes and short
/// zoom "punches". Each movement runs over its duration, shaped by an optional curve.
/// </summary>
public class CameraMovementController : MonoBehaviour
{
	private static CameraMovementController s_Instance;

	private Camera m_Camera;
	private float m_BaseFOV;

	private SimpleTransform m_From, m_To;
	private AnimationCurve m_MoveCurve;
	private float m_MoveTime, m_MoveDuration = -1f;

	private Transform m_LookTarget;
	private Vector3 m_LookPoint, m_LookOffset;
	private float m_LookTime, m_LookDuration = -1f, m_LookDelay;
	private Quaternion m_LookFrom;

	private float m_FOVFrom, m_FOVTo, m_FOVTime, m_FOVDuration = -1f;
	private AnimationCurve m_FOVCurve;

	private float m_ShakeStrength, m_ShakeTime, m_ShakeDuration, m_ShakeDelay;
	private Vector3 m_ShakeOffset;

	private float m_PunchTime, m_PunchDuration, m_PunchFOV;

	public static CameraMovementController Instance()
	{
		return s_Instance;
	}

	public static CameraMovementController Get()
	{
		return s_Instance;
	}

	public bool IsInPunch()
	{
		return m_PunchTime < m_PunchDuration;
	}

	/// <summary>Zooms in by fovAmount degrees and back out over duration seconds.</summary>
	public void StartPunch(float fovAmount, float duration)
	{
		m_PunchFOV = fovAmount;
		m_PunchDuration = duration;
		m_PunchTime = 0f;
	}

	public void StartShake(float strength, float duration, float delay)
	{
		m_ShakeStrength = strength;
		m_ShakeDuration = duration;
		m_ShakeDelay = delay;
		m_ShakeTime = 0f;
	}

	public void StartTransition(SimpleTransform orientation, float duration, AnimationCurve curve = null)
	{
		// The shake offset is removed so the transition starts from the steady pose; otherwise
		// this frame's jitter would become part of the path.
		m_From = new SimpleTransform(transform.position - m_ShakeOffset, transform.rotation);
		m_To = orientation;
		m_MoveCurve = curve;
		m_MoveTime = 0f;
		m_MoveDuration = duration;
		// The look-at is cancelled so it does not keep overriding the rotation the transition is
		// heading to.
		m_LookDuration = -1f;
	}

	/// <summary>Where a running transition (e.g. during a boss intro) ends; without one the camera goes there now.</summary>
	public void SetAnimationEndOrientation(SimpleTransform orientation)
	{
		if (m_MoveDuration >= 0f)
		{
			// Only the end pose changes; the start pose and elapsed time stay, so the camera bends
			// toward the new end without restarting the timing.
			m_To = orientation;
		}
		else
		{
			// With zero duration, Progress returns 1 on the next LateUpdate, so the camera snaps
			// there.
			StartTransition(orientation, 0f);
		}
	}

	public void StartLookAt(Transform target, Vector3 offset, float duration, float delay)
	{
		m_LookTarget = target;
		m_LookOffset = offset;
		BeginLook(duration, delay);
	}

	public void StartLookAt(Vector3 point, float duration, float delay)
	{
		m_LookTarget = null;
		m_LookPoint = point;
		BeginLook(duration, delay);
	}

	public void SetBaseFOV(float fov)
	{
		m_BaseFOV = fov;
	}

	/// <summary>Blends the field of view to fov (or to the base FOV plus fov when relative), which becomes the new base.</summary>
	public void BlendFOV(float fov, float duration, bool relative, AnimationCurve curve = null)
	{
		// The blend starts from the FOV last shown, so a blend begun during another continues
		// without a jump. For example, with base 40, BlendFOV(5, 1, true) blends to 45, which
		// becomes the base.
		m_FOVFrom = m_Camera != null ? m_Camera.fieldOfView : m_BaseFOV;
		m_FOVTo = relative ? m_BaseFOV + fov : fov;
		m_BaseFOV = m_FOVTo;
		m_FOVCurve = curve;
		m_FOVTime = 0f;
		m_FOVDuration = duration;
	}

	private void BeginLook(float duration, float delay)
	{
		m_LookFrom = transform.rotation;
		m_LookTime = 0f;
		m_LookDuration = duration;
		m_LookDelay = delay;
	}

	private static float Progress(float time, float duration, AnimationCurve curve)
	{
		// A duration at or below EPSILON counts as finished at once; the curve reshapes the
		// clamped 0..1 time.
		float t = duration > Util.EPSILON ? Mathf.Clamp01(time / duration) : 1f;
		return curve != null ? curve.Evaluate(t) : t;
	}

	private void Awake()
	{
		s_Instance = this;
		m_Camera = GetComponent<Camera>();
		m_BaseFOV = m_Camera != null ? m_Camera.fieldOfView : 60f;
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	private void LateUpdate()
	{
		float dt = Time.deltaTime;
		// Last frame's shake is taken out so offsets never pile up across frames.
		Vector3 position = transform.position - m_ShakeOffset;
		Quaternion rotation = transform.rotation;

		if (m_MoveDuration >= 0f)
		{
			m_MoveTime += dt;
			float t = Progress(m_MoveTime, m_MoveDuration, m_MoveCurve);
			position = Vector3.Lerp(m_From.GetPosition(), m_To.GetPosition(), t);
			rotation = Quaternion.Slerp(m_From.GetRotation(), m_To.GetRotation(), t);
			if (m_MoveTime >= m_MoveDuration)
			{
				m_MoveDuration = -1f;
			}
		}

		if (m_LookDuration >= 0f)
		{
			m_LookTime += dt;
			// The offset turns with the target's rotation. A look at a transform never ends by
			// itself and keeps tracking until replaced.
			Vector3 point = m_LookTarget != null ? m_LookTarget.position + m_LookTarget.rotation * m_LookOffset : m_LookPoint;
			Vector3 forward = point - position;
			if (m_LookTime >= m_LookDelay && forward.magnitude > Util.EPSILON)
			{
				// Until the delay passes, the rotation from the transition or the current one is
				// kept; afterwards it turns from the rotation held when the look began.
				rotation = Quaternion.Slerp(m_LookFrom, Quaternion.LookRotation(forward.normalized), Progress(m_LookTime - m_LookDelay, m_LookDuration, null));
			}
			if (m_LookTarget == null && m_LookTime >= m_LookDelay + m_LookDuration)
			{
				m_LookDuration = -1f;
			}
		}

		m_ShakeOffset = Vector3.zero;
		if (m_ShakeTime < m_ShakeDelay + m_ShakeDuration)
		{
			m_ShakeTime += dt;
			if (m_ShakeTime >= m_ShakeDelay)
			{
				// The strength fades from full to zero across the duration. For example, strength
				// 0.5, duration 1, 0.25 s past the delay gives fade 0.75, so each axis moves up to
				// ±0.375.
				float fade = 1f - Mathf.Clamp01((m_ShakeTime - m_ShakeDelay) / Mathf.Max(m_ShakeDuration, Util.EPSILON));
				m_ShakeOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * (m_ShakeStrength * fade);
			}
		}
		transform.position = position + m_ShakeOffset;
		transform.rotation = rotation;

		// Without a Camera component only the pose is driven.
		if (m_Camera == null)
		{
			return;
		}
		float fov = m_BaseFOV;
		if (m_FOVDuration >= 0f)
		{
			m_FOVTime += dt;
			fov = Mathf.Lerp(m_FOVFrom, m_FOVTo, Progress(m_FOVTime, m_FOVDuration, m_FOVCurve));
			if (m_FOVTime >= m_FOVDuration)
			{
				m_FOVDuration = -1f;
			}
		}
		if (IsInPunch())
		{
			m_PunchTime += dt;
			// Sine over 0..π is zero at both ends and peaks halfway. With fovAmount 10 and
			// duration 0.4, the FOV is 10 below its value at 0.2 s.
			fov -= m_PunchFOV * (float)System.Math.Sin(Mathf.PI * Mathf.Clamp01(m_PunchTime / Mathf.Max(m_PunchDuration, Util.EPSILON)));
		}
		m_Camera.fieldOfView = fov;
	}
}
