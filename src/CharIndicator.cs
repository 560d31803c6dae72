/*
 * Controls a character's selection reticle: each Show method activates one of seven reticle
 * objects, hides the others, rotates every child particle system by π when flipped, and records
 * which kind is shown. The list of reticles is built on the first call. When the object is
 * enabled, it plays a "Pulse" animation unless the enemy-turn reticle was the last one recorded.
 */
using UnityEngine;
using I2.Loc;

public class CharIndicator : MonoBehaviour
{
	public GameObject m_CharacterUnselected;
	public GameObject m_EnemySelected;
	public GameObject m_EnemyUnselected;
	public GameObject m_EnemyTurn;
	public GameObject m_HeroSelected;
	public GameObject m_HeroUnselected;
	public GameObject m_HeroTurn;
	public Animator animator;
	private GameObject[] m_Indicators;
	private ReticleShown currentReticle;

	private enum ReticleShown
	{
		None = 0,
		CharacterUnselected = 1,
		EnemySelected = 2,
		EnemyUnselected = 3,
		EnemyTurn = 4,
		HeroSelected = 5,
		HeroUnselected = 6,
		HeroTurn = 7
	}
	
	public void ShowCharacterUnselected(bool flipped)
	{
		ShowReticle(m_CharacterUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowEnemySelected(bool flipped)
	{
		ShowReticle(m_EnemySelected, flipped);
		currentReticle = ReticleShown.EnemySelected;
	}
	
	public void ShowEnemyUnselected(bool flipped)
	{
		ShowReticle(m_EnemyUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;

	}
	
	public void ShowEnemyTurn(bool flipped)
	{
		ShowReticle(m_EnemyTurn, flipped);
		currentReticle = ReticleShown.EnemyTurn;
	}

	public void ShowHeroSelected(bool flipped)
	{
		ShowReticle(m_HeroSelected, flipped);
		currentReticle = ReticleShown.HeroSelected;
	}
	
	public void ShowHeroUnselected(bool flipped)
	{
		ShowReticle(m_HeroUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;

	}
	
	public void ShowHeroTurn(bool flipped)
	{
		ShowReticle(m_HeroTurn, flipped);
		currentReticle = ReticleShown.HeroTurn;
	}

	/// <summary>
	/// Particle rotation is set before the objects are switched on or off; GetComponentsInChildren
	/// skips inactive objects by default.
	/// </summary>
	private void ShowReticle(GameObject reticle, bool flipped)
	{
		if (m_Indicators == null)
		{
			m_Indicators = new GameObject[] {
				m_CharacterUnselected, m_EnemySelected, m_EnemyUnselected, m_EnemyTurn, m_HeroSelected, m_HeroUnselected, m_HeroTurn
			};
		}
		SetRotation(flipped ? Mathf.PI : 0);
		foreach (var r in m_Indicators)
		{
			r.SetActive(r == reticle);
		}
	}

	public void SetRotation(float radians)
	{

		foreach (var x in GetComponentsInChildren<ParticleSystem>()) {
			x.startRotation = radians;
		}
	}

	private void OnEnable()
	{
		// The enemy-turn reticle is the only one that does not pulse when it reappears.
		if (currentReticle != ReticleShown.EnemyTurn)
		{
			animator.SetTrigger("Pulse");
		}
	}
}
