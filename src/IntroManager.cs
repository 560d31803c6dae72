using UnityEngine;

/// <summary>
/// Plays a boss's intro cinematic (the IntroController that GSBossIntro names for it, or the one a
/// test sets) when its wave starts, with the battle HUD hidden; the boss wave waits for IsFinished.
/// </summary>
public class IntroManager : MonoBehaviour
{
	private static IntroManager s_Instance;

	public GameObject m_BattleHUD;
	public IntroController m_IntroTestPrefab;
	public GameObject m_Boss;

	private IntroController m_Intro;
	private bool m_Playing;

	public static IntroManager Get()
	{
		return s_Instance;
	}

	/// <summary>true when no intro is set up or playing.</summary>
	public static bool IsFinished()
	{
		return s_Instance == null || !s_Instance.m_Playing;
	}

	private void Awake()
	{
		s_Instance = this;
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	public void SetupBoss(BattleCharacter boss)
	{
		m_Boss = boss.gameObject;
		if (m_IntroTestPrefab == null)
		{
			GSBossIntro intro = GSBossIntro.ByID(boss.character.id);
			GameObject prefab = intro != null && !string.IsNullOrEmpty(intro.introController) ? Resources.Load<GameObject>(intro.introController) : null;
			if (prefab != null)
				m_IntroTestPrefab = prefab.GetComponent<IntroController>();
		}
	}

	/// <summary>Gets the intro ready; the wave holds from now until it has played.</summary>
	public void SetupIntro()
	{
		if (m_IntroTestPrefab == null || m_Intro != null)
			return;
		m_Intro = Instantiate(m_IntroTestPrefab);
		m_Playing = true;
		if (m_BattleHUD != null)
			m_BattleHUD.SetActive(false);
	}

	public void StartIntro()
	{
		if (m_Intro == null)
			Finish();
		else
			m_Intro.Play(m_Boss, Finish);
	}

	private void Finish()
	{
		m_Playing = false;
		if (m_Intro != null)
			Destroy(m_Intro.gameObject);
		m_Intro = null;
		m_IntroTestPrefab = null;
		if (m_BattleHUD != null)
			m_BattleHUD.SetActive(true);
	}
}
