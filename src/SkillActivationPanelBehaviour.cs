using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The banner naming a skill as it is used (or the weather as it strikes). It stays active for
/// m_Duration seconds; the battle waits for it to close before showing the next one.
/// </summary>
public class SkillActivationPanelBehaviour : MonoBehaviour
{
	public Text m_SkillName;
	public SpriteSwapper m_SkillIcon;
	public float m_Duration = 1.5f;

	private float m_Timer;

	public void ShowSkill(GSSkill skill)
	{
		m_SkillName.text = skill.localizedDisplayName;
		if (!string.IsNullOrEmpty(skill.img))
		{
			m_SkillIcon.SetSprite(skill.img);
		}
		m_Timer = m_Duration;
		gameObject.SetActive(true);
	}

	private void Update()
	{
		m_Timer -= Time.deltaTime;
		if (m_Timer <= 0f)
		{
			gameObject.SetActive(false);
		}
	}
}
