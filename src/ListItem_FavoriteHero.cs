/*
 * Shows a favourite hero's portrait and power, rounded to a whole number, and opens the hero info
 * menu for that character when clicked; Setup must run before a click so the menu gets a
 * character.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class listItem_FavoriteHero : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField]
	private Text m_PowerText;
		
	private Character m_Character;
	private Button m_Button;

	private void Awake()
	{
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character)
	{
		m_Character = character;

		m_CharacterPortrait.InitializeStaticCharacter(m_Character, string.Empty);
		m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
	}

	private void OnButtonClicked()
	{
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
		{
			menu.Setup(m_Character);
		});
	}
}
