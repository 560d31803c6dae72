using UnityEngine;

/// <summary>
/// Plays a fighter's death once its animator is set dead: the character is dying for
/// m_DeathDuration seconds, then dead (BattleCharacter then hides the model). A revive undoes it.
/// </summary>
public class DeathEffects2 : MonoBehaviour
{
	public float m_DeathDuration = 1.5f;

	private BattleChar m_BattleChar;
	private bool m_Dying;
	private bool m_Dead;
	private float m_Timer;

	public bool IsDying()
	{
		return m_Dying;
	}

	public bool IsDead()
	{
		return m_Dead;
	}

	public void UndoDeath()
	{
		m_Dying = false;
		m_Dead = false;
		m_Timer = 0f;
		if (m_BattleChar != null)
		{
			m_BattleChar.SetAnimatorDead(false);
		}
	}

	private void Awake()
	{
		m_BattleChar = GetComponentInParent<BattleChar>();
	}

	private void Update()
	{
		if (m_Dead || m_BattleChar == null)
		{
			return;
		}
		Animator animator = m_BattleChar.GetAnimator();
		bool animatorDead = animator != null && animator.GetBool(BattleChar.ANIMATOR_BOOL_DEAD);
		if (!m_Dying)
		{
			if (animatorDead)
			{
				m_Dying = true;
				m_Timer = 0f;
			}
			return;
		}
		m_Timer += Time.deltaTime;
		if (m_Timer >= m_DeathDuration)
		{
			m_Dying = false;
			m_Dead = true;
		}
	}
}
