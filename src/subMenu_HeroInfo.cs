/*
 * Fills a hero info panel's text fields from a Character, turning fractional stats such as
 * defense, crit chance and crit damage into whole percentages, and tells the hero collection menu
 * when the panel closes so it can react.
 */
using UnityEngine;
using UnityEngine.UI;

public class subMenu_HeroInfo : GameMenu
{
	[SerializeField]
	public Text m_txtHp;

	[SerializeField]
	public Text m_txtDef;

	[SerializeField]
	public Text m_txtCrit;

	[SerializeField]
	public Text m_txtPen;

	[SerializeField]
	public Text m_txtAtt;

	[SerializeField]
	public Text m_txtSpd;

	[SerializeField]
	public Text m_txtCritDmg;

	[SerializeField]
	public Text m_txtSpecial;

	[SerializeField]
	public Text m_txtStory;

	public void Setup(Character c)
	{
		// Crit values are fractions: 0.155 times 100 is 15.5, which Mathf.RoundToInt rounds to the
		// even neighbour, 16.
		int crit = Mathf.RoundToInt(c.Crit * 100);
		int critDmg = Mathf.RoundToInt(c.CritDamage * 100);

		m_txtHp.text = string.Empty + Mathf.RoundToInt(c.maxHP);
		m_txtAtt.text = string.Empty + Mathf.RoundToInt(c.attackDamageBasic);
		m_txtDef.text = string.Empty + Mathf.RoundToInt(c.Defense * 100).ToString();
		m_txtCrit.text = string.Empty + crit;
		m_txtPen.text = string.Empty + 0;
		m_txtSpd.text = string.Empty + c.Speed;
		m_txtCritDmg.text = string.Empty + critDmg;
		m_txtSpecial.text = string.Empty + 0;
	}

	//actions
	public override void OnMenuClose()
	{
		//Notify menu_HeroCollections that this menu is being closed:
		if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
			VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
	}
}
