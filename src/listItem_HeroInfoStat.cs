/*
 * Shows one hero stat value and, when the pet has a matching stat, splits the pet's bonus out in a
 * highlight color. Pressing the item opens a tooltip, adding a pet attribution footer when a bonus
 * exists. Setup stores the inputs and renders the text, and the click handler looks up its tooltip
 * by m_TooltipID. For stats other than health, the base value is treated as including the pet's
 * amount, and that amount is subtracted for display.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class listItem_HeroInfoStat : MonoBehaviour
{
	[SerializeField]
	private PetStatType m_PetStatType;
	[SerializeField]
	private Text m_StatText;
	[SerializeField]
	private float m_DisplayMultiplier = 1.0f;
	[SerializeField]
	private string m_DisplaySuffix = string.Empty;
	[SerializeField]
	private string m_TooltipID = string.Empty;

	private Button m_Button;
	private Character m_Character;
	private Pet m_Pet;
	private float m_BaseValue;

	private void Awake()
	{
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character, Pet pet, float baseValue)
	{
		m_Character = character;
		m_Pet = pet;
		m_BaseValue = baseValue;

		SetStatText();
	}

	private void SetStatText()
	{
		if (m_Pet != null)
		{
			SetStatValueWithPet();
		}
		else
		{
			SetStatValueWithoutPet();
		}
	}

	private void SetStatValueWithPet()
	{
		// Health neither subtracts the pet amount nor applies the multiplier or suffix; base 500
		// with pet 50 shows "500 +50".
		if (m_PetStatType == PetStatType.Health)
		{
			SetHpValueWithPet();
		}
		else
		{
			// Find matching PetStatType.
			Pet.Stat stat = m_Pet.stats.Find(match => match.type == m_PetStatType);

			if (stat != null)
			{
				// Example: base 120, pet amount 20, multiplier 1 and an empty suffix give "100"
				// followed by a colored "+20".
				string template = "{0}{1} <color=#{2}> +{3}{4}</color>";
				string baseValue = GameUtil.FormatNumber(Mathf.RoundToInt((m_BaseValue - stat.amount) * m_DisplayMultiplier)); 
				string petBonus = GameUtil.FormatNumber(Mathf.RoundToInt(stat.amount * m_DisplayMultiplier)); 
                string colorString = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);
				m_StatText.text = string.Format(template, baseValue, m_DisplaySuffix, colorString, petBonus, m_DisplaySuffix);
			}
			else
			{
				// If the pet has no stat of this type, the plain value is shown.
				SetStatValueWithoutPet();
			}
		}
	}

	private void SetStatValueWithoutPet()
	{
		string baseValue = GameUtil.FormatNumber(Mathf.RoundToInt(m_BaseValue * m_DisplayMultiplier));
		m_StatText.text = baseValue + m_DisplaySuffix;
	}

	private void SetHpValueWithPet()
	{
		// Find matching PetStatType.
		Pet.Stat stat = m_Pet.stats.Find(match => match.type == m_PetStatType);

		if (stat != null)
		{
			string template = "{0} <color=#{1}> +{2}</color>";
			string colorString = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);
			int baseValue = Mathf.RoundToInt(m_BaseValue);
			int petBonus = Mathf.RoundToInt(stat.amount);
			m_StatText.text = string.Format(template, baseValue, colorString, petBonus);
		}
		else
		{
			SetStatValueWithoutPet();
		}
	}

	private void OnButtonClicked()
	{
		// Get Tooltip configuration.
		GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(m_TooltipID);

		// Uppercase the header text of the Tooltip.
		tooltip.localizedHeaderText = tooltip.localizedHeaderText.ToUpper();

		// Open appropriate type of Tooltip.
		string footerText = GetTooltipFooterText();

		// An empty footer means there is no pet bonus, which selects the plain tooltip over the
		// stat tooltip.
		if (string.IsNullOrEmpty(footerText))
		{
			// Stat Tooltip config with no footerText.
			Tooltip.Get().OpenTooltip(tooltip);
		}
		else
		{
			// StatFootnote Tooltip config with footerText.
			StatTooltip.Get().OpenTooltip(tooltip, footerText);
		}
	}

	private string GetTooltipFooterText()
	{
		string footerText = string.Empty;

		if (m_Pet != null)
		{
			Pet.Stat stat = m_Pet.stats.Find(match => match.type == m_PetStatType);

			if (stat != null)
			{
				// This produces text such as "+20 PetName" followed by the localized pet
				// attribution.
				string template = "+{0}{1} {2} {3}";
				string petBonusValue = GameUtil.FormatNumber(Mathf.RoundToInt(stat.amount * m_DisplayMultiplier));
				string petName = m_Pet.localizedName;
				string attribution = ScriptLocalization.TXT_SCRIPTS_HeroCollection_Pet;
				footerText = string.Format(template, petBonusValue, m_DisplaySuffix, petName, attribution);
			}
		}

		return footerText;
	}
}
