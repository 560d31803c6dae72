/*
 * Fills a hero stats panel from a Character, formatting each stat as a number or percentage. When
 * the hero has an active pet, each value is split into the hero's part plus the pet's bonus, shown
 * in yellow rich text. It also sets the hero's quote, starts a tutorial story only if it hasn't
 * been shown, and tells the hero collection menu when the panel closes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_HeroStats : GameMenu, IGameMenu
{
	[SerializeField]
	public Text m_txtHp;

	[SerializeField]
	public Text m_txtDef;

	[SerializeField]
	public Text m_txtCrit;


	[SerializeField]
	public Text m_txtAtt;

	[SerializeField]
	public Text m_txtSpd;

	[SerializeField]
	public Text m_txtCritDmg;

	[SerializeField]
	public Text m_txtQuote;

	[SerializeField]
	public Text m_txtSkill;

	public void Setup(Character c)
	{
		if (c.activePet != null)
		{
			var stats = c.activePet.stats;
			// FirstOrDefault gives null when the pet lacks that stat type, and the matching text
			// then shows the base value with no bonus suffix.
			Pet.Stat health = stats.FirstOrDefault(x => x.type == PetStatType.Health);
			Pet.Stat defense = stats.FirstOrDefault(x => x.type == PetStatType.Defense);
			Pet.Stat crit = stats.FirstOrDefault(x => x.type == PetStatType.Crit);
			Pet.Stat critDamage = stats.FirstOrDefault(x => x.type == PetStatType.CritDamage);
			Pet.Stat attack = stats.FirstOrDefault(x => x.type == PetStatType.Attack);
			Pet.Stat speed = stats.FirstOrDefault(x => x.type == PetStatType.Speed);
			Pet.Stat skill = stats.FirstOrDefault(x => x.type == PetStatType.Skill);

			// The colour becomes an RRGGBBAA hex string for the <color=#...> rich text tag.
			string colorHTML = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);

			// the pet's bonus to each stat is appended in yellow after the hero's own value
			m_txtHp.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.maxHP)) + (health != null ? "<color=#" + colorHTML + ">+" + (Mathf.RoundToInt(health.amount)) + "</color>" : Core.Str.EMPTY);
			m_txtDef.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.defense * 100)) + "%" + (defense != null ? "<color=#" + colorHTML + ">+" + GameUtil.FormatNumber(Mathf.RoundToInt(defense.amount * 100)) + "%</color>" : Core.Str.EMPTY);
			// Crit, attack, speed and skill subtract the pet bonus from the character's value, so
			// base plus bonus adds up to the character's figure. For example, crit 0.25 with a pet
			// crit of 0.05 shows 20% followed by a yellow +5%. HP, defense and crit damage show
			// the character's value as read.
			m_txtCrit.text = GameUtil.FormatNumber(Mathf.RoundToInt(crit != null ? (c.Crit - crit.amount) * 100 : c.Crit * 100)) + "%" + (crit != null ? "<color=#" + colorHTML + ">+" + Mathf.RoundToInt(crit.amount * 100) + "%</color>" : Core.Str.EMPTY);
			m_txtCritDmg.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.critDamage * 100)) + "%" + (critDamage != null ? "<color=#" + colorHTML + ">+" + Mathf.RoundToInt(critDamage.amount * 100) + "%</color>" : Core.Str.EMPTY);
			m_txtAtt.text = GameUtil.FormatNumber(Mathf.RoundToInt(attack != null ? c.attackDamageBasic - attack.amount : c.attackDamageBasic)) + (attack != null ? "<color=#" + colorHTML + ">+" + (Mathf.RoundToInt(attack.amount)) + "</color>" : Core.Str.EMPTY);
			m_txtSpd.text = GameUtil.FormatNumber(Mathf.RoundToInt(speed != null ? c.Speed - speed.amount : c.Speed)) + (speed != null ? "<color=#" + colorHTML + ">+" + (Mathf.RoundToInt(speed.amount)) + "</color>" : Core.Str.EMPTY);
			m_txtSkill.text = GameUtil.FormatNumber(Mathf.RoundToInt(skill != null ? c.skillPower - skill.amount : c.skillPower)) + (skill != null ? "<color=#" + colorHTML + ">+" + (Mathf.RoundToInt(skill.amount)) + "</color>" : Core.Str.EMPTY);
		}
		else
		{
			// Without a pet, each stat is the character's value alone, with fractions shown as
			// whole percentages.
			m_txtHp.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.maxHP));
			m_txtDef.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.defense * 100)) + "%";
			m_txtCrit.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.Crit * 100)) + "%";
			m_txtCritDmg.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.CritDamage * 100)) + "%";
			m_txtAtt.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.attackDamageBasic));
			m_txtSpd.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.Speed));
			m_txtSkill.text = GameUtil.FormatNumber(Mathf.RoundToInt(c.skillPower));
		}
		m_txtQuote.text = c.localizedQuote;

		// Passing null means no follow-up runs after the story.
		DB.StoryDB.DoTutorialStoryIfNotDone("Hero Stats", null);
	}

	public override void OnMenuClose()
	{
		//Notify menu_HeroCollections that this menu is being closed:
		if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
			VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
