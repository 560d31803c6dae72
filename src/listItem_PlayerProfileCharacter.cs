/*
 * A clickable hero portrait with its rounded power value that opens the hero info menu for the
 * stored character.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class listItem_PlayerProfileCharacter : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortrait;

	[SerializeField]
	private Text m_PowerText;

	private Button m_Button;

	private Character m_Character;

	/// <summary>
	/// The listener is added once here, so Setup can run again to swap the character without
	/// stacking click handlers.
	/// </summary>
	private void Awake()
	{
		this.m_Button = base.GetComponent<Button>();
		this.m_Button.onClick.AddListener(new UnityAction(this.OnButtonClicked));
	}

	public void Setup(Character character)
	{
		this.m_Character = character;
		this.m_CharacterPortrait.InitializeStaticCharacter(this.m_Character, string.Empty);
		// Power is rounded to an integer before formatting, so 1234.6 shows as 1235.
		this.m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(this.m_Character.displayPower));
	}

	private void OnButtonClicked()
	{
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.Setup(this.m_Character, false);
		});
	}
}
