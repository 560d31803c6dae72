using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One boss's intro cinematic: plays its animation on the boss for its length, then reports done.
/// </summary>
public class IntroController : MonoBehaviour
{
	public string m_AnimationTrigger = "Intro";
	public float m_Duration = 3f;

	public void Play(GameObject boss, Action onDone)
	{
		StartCoroutine(PlayRoutine(boss, onDone));
	}

	private IEnumerator PlayRoutine(GameObject boss, Action onDone)
	{
		Animator animator = boss != null ? boss.GetComponentInChildren<Animator>() : null;
		if (animator != null && !string.IsNullOrEmpty(m_AnimationTrigger))
			animator.SetTrigger(m_AnimationTrigger);
		yield return new WaitForSeconds(m_Duration);
		if (onDone != null)
			onDone();
	}
}
