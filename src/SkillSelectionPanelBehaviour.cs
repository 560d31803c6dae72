using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's skill buttons for the active hero. init fills one button per skill (icon,
/// cooldown turns, usable or not) and selects the first usable one; tapping a button reports its
/// index through onSkillSelected (a second tap on the selected skill confirms it); a tap also shows the skill's tooltip.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class SkillSelectionPanelBehaviour : MonoBehaviour
{
	public delegate void SkillSelected(int skillIndex, bool userInitiated);
	public event SkillSelected onSkillSelected;

	public Button[] m_SkillButtons = new Button[0];
	public SpriteSwapper[] m_SkillIcons = new SpriteSwapper[0];
	public Text[] m_CooldownTexts = new Text[0];
	public GameObject m_Tooltip;
	public Text m_TooltipText;

	private List<Skill> m_Skills = new List<Skill>();

	public void init(List<Skill> skills)
	{
		m_Skills = skills;
		for (int i = 0; i < m_SkillButtons.Length; ++i)
		{
			bool used = i < skills.Count;
			m_SkillButtons[i].gameObject.SetActive(used);
			if (!used)
			{
				continue;
			}
			Skill skill = skills[i];
			int index = i;
			m_SkillButtons[i].interactable = skill.IsUseable();
			m_SkillButtons[i].onClick.RemoveAllListeners();
			m_SkillButtons[i].onClick.AddListener(() => Select(index, true));
			if (i < m_SkillIcons.Length)
			{
				m_SkillIcons[i].SetSprite(skill.img);
			}
			if (i < m_CooldownTexts.Length)
			{
				int turns = Mathf.Max(skill.currentCooldown, Mathf.Max(skill.silenceDurationRemaining, skill.lockDurationRemaining));
				m_CooldownTexts[i].text = turns > 0 ? turns.ToString() : string.Empty;
			}
		}
		SetAlpha(1f);
		gameObject.SetActive(true);
		int first = skills.FindIndex(x => x.IsUseable());
		if (first >= 0)
		{
			Select(first, false);
		}
	}

	public void hide()
	{
		dismissTooltip();
		gameObject.SetActive(false);
	}

	public void dismissTooltip()
	{
		m_Tooltip.SetActive(false);
	}

	public void SetAlpha(float alpha)
	{
		GetComponent<CanvasGroup>().alpha = alpha;
	}

	private void Select(int index, bool userInitiated)
	{
		if (index >= m_Skills.Count || !m_Skills[index].IsUseable())
		{
			return;
		}
		if (userInitiated)
		{
			m_TooltipText.text = m_Skills[index].GenerateTooltip().localizedInfoText;
			m_Tooltip.SetActive(true);
		}
		if (onSkillSelected != null)
		{
			onSkillSelected(index, userInitiated);
		}
	}
}
