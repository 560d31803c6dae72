/*
 * Shows one event point rule as an icon button and opens a matching tooltip when the button is
 * clicked. Setup picks the sprites from the rule type. SetupAsBrawlTier instead stores a list of
 * tier rules and keeps the first one, whose type then drives the click switch. On click, hero,
 * affinity, rarity and race rules open the plain tooltip built in Setup. Trophy and brawl rules
 * build their detail text from game properties and the tier table, then open the event rule
 * tooltip.
 */
using System;
using System.Collections.Generic;
using Core;
using DB;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BonusCharacterButton : MonoBehaviour
{
	[SerializeField, FormerlySerializedAs("m_characterImage")] private SpriteSwapper m_MainImage;
	[SerializeField, FormerlySerializedAs("m_rarityImage")] private SpriteSwapper m_RarityImage;
	[SerializeField, FormerlySerializedAs("m_TT")] private Button m_Button;

	private GSEventPointRules m_Rule;
	private List<GSEventPointRules> m_BrawlTierRules;
	private GSTooltip m_Tooltip;

	private void Awake()
	{
		// The listener is registered once in Awake, so repeated Setup calls add no further click
		// listeners.
		m_Button.onClick.AddListener(OnButtonClick);
	}

	public void Setup(GSEventPointRules rule, string tooltipTitle, string tooltipText)
	{
		m_Rule = rule;
		// The tooltip is built for every rule but is only opened for hero, affinity, rarity and
		// race rules in OnButtonClick.
		m_Tooltip = new GSTooltip { localizedHeaderText = tooltipTitle, localizedInfoText = tooltipText };

		switch (rule.Rule)
		{
			case GSEventPointRules.RuleType.HeroSurvives:
			case GSEventPointRules.RuleType.HasHero:
				SetupAsCharacter();
				break;
			case GSEventPointRules.RuleType.HasAffinity:
				SetupAsAffinity();
				break;
			case GSEventPointRules.RuleType.HasRarity:
				SetupAsRarity();
				break;
			case GSEventPointRules.RuleType.HasRace:
				SetupAsRace();
				break;
			case GSEventPointRules.RuleType.TrophyCountExponential:
				SetupAsTrophyCountExponential();
				break;
			case GSEventPointRules.RuleType.EnemiesKilled:
			// EnemiesKilled and every other unlisted type, BrawlTier included, leave the images
			// unchanged and only log a warning.
			default:
				Debug.LogWarningFormat("Received invalid rule type for event bonus character: {0}", m_Rule.Rule);
				break;
		}
	}

	public void SetupAsBrawlTier(IEnumerable<GSEventPointRules> rules)
	{
		// Copies the rules, so the in-place sort in GetBrawlDetailsString reorders this list and
		// not the caller's collection.
		m_BrawlTierRules = new List<GSEventPointRules>(rules);
		// With an empty list m_Rule keeps whatever it held before. If nothing was ever set, a
		// click only logs a warning.
		if (m_BrawlTierRules.Count > 0)
		{
			m_Rule = m_BrawlTierRules[0];
		}
		m_MainImage.SetSprite(GSProperties.ByIdAsString("event rule brawl tier sprite"));
		m_RarityImage.gameObject.SetActive(false);
	}
	
	private void SetupAsCharacter()
	{
		GSCharacter character = GSCharacter.ByClassID(m_Rule.IntVariable);
		m_MainImage.SetSprite(character.image);
		m_RarityImage.gameObject.SetActive(true);
		m_RarityImage.SetSprite(character.rarityIcon);
	}

	private void SetupAsAffinity()
	{
		m_MainImage.SetSprite("Frame_" + m_Rule.StringVariable);
		m_RarityImage.gameObject.SetActive(false);
	}

	private void SetupAsRace()
	{
		string image = GSProperties.ByIdAsString("event rule has race sprite prefix");
		
		m_MainImage.SetSprite(image + m_Rule.StringVariable);
		m_RarityImage.gameObject.SetActive(false);
	}
	
	private void SetupAsRarity()
	{
		// The rarity number is padded to two digits: IntVariable 3 gives "Frame_Rarity03".
		m_MainImage.SetSprite("Frame_Rarity" + m_Rule.IntVariable.ToString("00"));
		m_RarityImage.gameObject.SetActive(false);
	}

	private void SetupAsTrophyCountExponential()
	{
		m_MainImage.SetSprite(GSProperties.ByIdAsString("event rule trophy multiplier sprite"));
		m_RarityImage.gameObject.SetActive(false);
	}
	
	private void OnButtonClick()
	{
		// Guards clicks that arrive before Setup or SetupAsBrawlTier has stored a rule.
		if (m_Rule == null)
		{
			Debug.LogWarningFormat("No rule found on BonusCharacterButton: {0}", gameObject.name);
			return;
		}
		switch (m_Rule.Rule)
		{
			case GSEventPointRules.RuleType.HeroSurvives:
			case GSEventPointRules.RuleType.HasHero:
			case GSEventPointRules.RuleType.HasAffinity:
			case GSEventPointRules.RuleType.HasRarity:
			case GSEventPointRules.RuleType.HasRace:
				Tooltip.Get().OpenTooltip(m_Tooltip);
				break;
			case GSEventPointRules.RuleType.TrophyCountExponential:
				OpenTrophyTooltip();
				break;
			case GSEventPointRules.RuleType.BrawlTier:
				OpenBrawlTierTooltip();
				break;
			case GSEventPointRules.RuleType.Invalid:
			case GSEventPointRules.RuleType.EnemiesKilled:
			default:
				Debug.LogWarningFormat("Unhandled RuleType when trying to display tooltip: {0}", m_Rule.Rule);
				break;
		}
	}

	private void OpenTrophyTooltip()
	{
		string title = LocUtil.Localize("TXT_UI_TrophyMultiplier");
		string header = LocUtil.Localize("TXT_UI_Tournament_YourTrophies") + ' ' + BlitzHelper.currentUser.pvpTrophies;
		string details = GetTrophyDetailsString();
		string icon = "Ico_Trophy02";

		EventPointRuleTooltip.Get().Open(title, header, details, icon);
	}

	private string GetTrophyDetailsString()
	{
		string jsonArray = GSProperties.ByIdAsString("trophy rule values");
		// The property holds a JSON array of trophy counts, one tooltip line per entry.
		int[] trophyArray = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(jsonArray);
		string lineFormat = LocUtil.Localize("TXT_UI_TrophyRuleFormat");
		
		for (int i = 0; i < trophyArray.Length; ++i)
		{
			// Each trophy count is raised to the rule's Value and rounded to one decimal. With
			// Value 0.5, 100 trophies gives 10.0.
			float modifier = Mathf.Pow(trophyArray[i], m_Rule.Value);
			double roundedModifier = Math.Round(modifier, 1);

			// Only the final entry goes through Add instead of AddLine, so the text does not end
			// on an extra line.
			if (i < trophyArray.Length - 1)
			{
				Str.AddLine(string.Format(lineFormat, trophyArray[i], roundedModifier));
			}
			else
			{
				Str.Add(string.Format(lineFormat, trophyArray[i], roundedModifier));
			}
		}
		return Str.Finish();
	}

	private void OpenBrawlTierTooltip()
	{
		int trophies = BlitzHelper.currentUser.pvpTrophies;
		// The player's current tier, found from their trophy count, supplies the header's league
		// name and the tooltip icon.
		DB.PvpDB.pvpTier tier = DB.PvpDB.GetPVPTierByTrophyCount(trophies);
		
		string title = LocUtil.Localize("TXT_UI_BrawlMultiplier");
		string header = LocUtil.Localize("TXT_UI_YourBrawlLeague", tier.localizedNameToLower);
		string details = GetBrawlDetailsString();
		string icon = tier.badge;

		EventPointRuleTooltip.Get().Open(title, header, details, icon);
	}

	private string GetBrawlDetailsString()
	{
		// Sorts by IntVariable, the tier index, so lines list tiers in ascending index order. The
		// stored list itself is reordered.
		m_BrawlTierRules.Sort((x, y) => x.IntVariable.CompareTo(y.IntVariable));
		string lineFormat = LocUtil.Localize("TXT_UI_BrawlTierRuleFormat");
		
		for (int i = 0; i < m_BrawlTierRules.Count; ++i)
		{
			int tierIndex = m_BrawlTierRules[i].IntVariable;
			DB.PvpDB.pvpTier tier = DB.PvpDB.GetPVPTier(tierIndex);
			
			if (i < m_BrawlTierRules.Count - 1)
			{
				// Every line uses that tier rule's own value, shown as a multiplier by
				// adding 1: Value 0.5 reads as 1.5.
				Str.AddLine(string.Format(lineFormat, tier.localizedNameToLower, m_BrawlTierRules[i].Value + 1));
			}
			else
			{
				Str.Add(string.Format(lineFormat, tier.localizedNameToLower, m_BrawlTierRules[i].Value + 1));
			}
		}
		
		return Str.Finish();
	}
}
