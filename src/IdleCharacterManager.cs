using UnityEngine;

/// <summary>
/// Keeps the village's idle characters lively: every m_MinInterval to m_MaxInterval seconds one of
/// the IdleBreak characters under it, picked at random, plays an idle break.
/// </summary>
public class IdleCharacterManager : MonoBehaviour
{
	public float m_MinInterval = 4.0f;
	public float m_MaxInterval = 9.0f;

	private float m_Timer;

	private void OnEnable()
	{
		m_Timer = Random.Range(m_MinInterval, m_MaxInterval);
	}

	private void Update()
	{
		m_Timer -= Time.deltaTime;
		if (m_Timer > 0f)
		{
			return;
		}
		m_Timer = Random.Range(m_MinInterval, m_MaxInterval);
		IdleBreak[] characters = GetComponentsInChildren<IdleBreak>();
		if (characters.Length > 0)
		{
			characters[Random.Range(0, characters.Length)].Play();
		}
	}
}
