using UnityEngine;

/// <summary>
/// Shows over a fighter whether the previewed attack is strong (affinity advantage) or weak
/// against it.
/// </summary>
public class DMStrongWeakIndicators : MonoBehaviour
{
	public GameObject m_StrongIndicator;
	public GameObject m_WeakIndicator;

	/// <summary>modifier above 1 is strong, below 1 weak, about 1 shows nothing.</summary>
	public void ShowBonusDamageEffect(float damageModifier)
	{
		m_StrongIndicator.SetActive(damageModifier > 1f + Core.Util.EPSILON);
		m_WeakIndicator.SetActive(damageModifier < 1f - Core.Util.EPSILON);
	}

	public void ClearBonusDamageEffects()
	{
		m_StrongIndicator.SetActive(false);
		m_WeakIndicator.SetActive(false);
	}

	/// <summary>Screen point of the indicators, where the affinity tutorial points.</summary>
	public Vector2 GetTutorialAffinityAnchor()
	{
		Vector3 position = m_StrongIndicator.transform.position;
		return new Vector2(position.x, position.y);
	}
}
