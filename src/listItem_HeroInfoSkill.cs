/*
 * Shows a hero skill icon, desaturated and with a lock overlay until the character's awakened
 * level reaches the skill's awaken level. Pressing it opens a tooltip with the skill name,
 * description and cooldown. Setup must run before a click, because the click handler reads
 * m_Skill.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class listItem_HeroInfoSkill : MonoBehaviour
{
	[SerializeField]
	private Material m_DesaturateMaterial;
	[SerializeField]
	private SpriteSwapper m_SkillImage;
	[SerializeField]
	private GameObject m_LockedContainer;

	[SerializeField]
	private Button m_Button;
	private Character m_Character;
	private Skill m_Skill;
	private bool m_SkillUnlocked;

	private void Awake()
	{
		// RequireComponent guarantees that a Button exists, and the serialized reference is
		// replaced by it here.
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character, Skill skill)
	{
		m_Character = character;
		m_Skill = skill;

		// If either input is null, the item is hidden and left without data.
		if (m_Character == null || m_Skill == null)
		{
			gameObject.SetActive(false);
			return;
		}

		// Example: awakenedLevel 2 against a skill awakenLevel of 3 leaves the skill locked.
		m_SkillUnlocked = (m_Character.awakenedLevel >= m_Skill.awakenLevel);

		m_SkillImage.SetSprite(m_Skill.img);
		if (!m_SkillUnlocked)
		{
			m_SkillImage.myImg.material = m_DesaturateMaterial;
		}

		if (m_LockedContainer != null)
		{
			m_LockedContainer.SetActive(!m_SkillUnlocked);
		}
	}

	private void OnButtonClicked()
	{
		GSTooltip tooltip = new GSTooltip()
		{
			localizedHeaderText = m_Skill.localizedDisplayName.ToUpper(),
			localizedInfoText = GetTooltipInfoText(),
			image = m_Skill.img
		};

		Tooltip.Get().OpenTooltip(tooltip);
	}

	private string GetTooltipInfoText()
	{
		string infoText = m_Skill.localizedDescription;
		string colorString = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);

		string cooldownString = string.Empty;
		// The cooldown line is added only for a positive cooldown; otherwise the colored span is
		// empty.
		if (m_Skill.cooldown > 0)
		{
			cooldownString = "\n" + string.Format(ScriptLocalization.TXT_SCRIPTS_Skills_CooldownTurns, m_Skill.cooldown);
		}

		// The result is the description followed by a yellow span holding the cooldown line.
		string infoTemplate = "{0}<color=#{1}>{2}</color>";
		return string.Format(infoTemplate, infoText, colorString, cooldownString);
	}
}
