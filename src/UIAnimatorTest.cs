/*
 * Plays inspector-authored alpha and scale curves on UI elements, restarting from zero each time
 * the component is enabled. Update advances one shared timer and each handler shifts it by its own
 * delay before sampling its curves.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UIAnimatorTest : MonoBehaviour {

	[Serializable]
	public class UIAnimationHandler
	{
		public float m_Delay = 0.0f;

		public RectTransform m_RectTransform;
		public Outline m_Outline;
		public Text m_Text;
		public Image m_Image;
		public AnimationCurve m_AlphaCurve = new AnimationCurve();
		public AnimationCurve m_ScaleXCurve = new AnimationCurve();
		public AnimationCurve m_ScaleYCurve = new AnimationCurve();

		/// <summary>
		/// Alpha goes to outline, text and image while keeping their RGB; scale curves set only x
		/// and y of the local scale, leaving z.
		/// </summary>
		public void Update(float timer)
		{
			timer -= m_Delay;

			if (OnCurve(m_AlphaCurve, timer))
			{
				if (m_Outline != null)
				{
					m_Outline.effectColor = new Color(m_Outline.effectColor.r, m_Outline.effectColor.g, m_Outline.effectColor.b, m_AlphaCurve.Evaluate(timer));
				}
				if (m_Text != null)
				{
					m_Text.color = new Color(m_Text.color.r, m_Text.color.g, m_Text.color.b, m_AlphaCurve.Evaluate(timer));
				}
				if (m_Image != null)
				{
					m_Image.color = new Color(m_Image.color.r, m_Image.color.g, m_Image.color.b, m_AlphaCurve.Evaluate(timer));
				}
			}

			if (m_RectTransform != null)
			{
				Vector3 scale = m_RectTransform.localScale;
				if (OnCurve(m_ScaleXCurve, timer))
				{
					scale.x = m_ScaleXCurve.Evaluate(timer);
				}
				if (OnCurve(m_ScaleYCurve, timer))
				{
					scale.y = m_ScaleYCurve.Evaluate(timer);
				}
				m_RectTransform.localScale = scale;
			}
		}

		/// <summary>
		/// True from the first key until one frame past the last key, so the final value is applied
		/// even if a frame jumps past it; e.g. last key at 1.0 and frame time 0.02 gives true up to
		/// 1.02.
		/// </summary>
		public bool OnCurve(AnimationCurve curve, float time)
		{
			if (curve == null || curve.keys.Length < 1)
			{
				return false;
			}

			if (time < curve.keys[0].time)
			{
				return false;
			}

			if (time - Time.deltaTime > curve.keys[curve.keys.Length - 1].time && time > curve.keys[curve.keys.Length-1].time)
			{
				return false;
			}

			return true;
		}
	}

	public UIAnimationHandler[] m_AnimationHandlers = new UIAnimationHandler[]{};

	private float m_Timer = 0.0f;

	private void OnEnable()
	{
		m_Timer = 0.0f;
	}

	// Update is called once per frame
	private void Update ()
	{
		m_Timer += Time.deltaTime;

		foreach(UIAnimationHandler handler in m_AnimationHandlers)
		{
			handler.Update(m_Timer);
		}
	}
}
