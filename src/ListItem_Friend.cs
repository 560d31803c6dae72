/*
 * Lists one friend-level entry: a unit's static portrait, its friend level and an experience bar
 * filled from the given progress. The static Instantiate fills these in directly, without a Setup
 * method. Clicking opens hero info only when the current user owns a unit of that class.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_Friend : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField]
	private Text m_TxtFriendLvl;
	[SerializeField]
	private ProgressBarBehaviour m_ExpBar;
	[SerializeField]
	private Button m_Button;

	private int m_Level;
	private GSCharacter m_StaticCharacter;
	private void Awake()
	{
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public static listItem_Friend Instantiate(Unit unitInfo, int friendLvl, float fProgress)
	{
		// The click listener is added in Awake, which runs while the prefab is instantiated here.
		listItem_Friend friendList = Instantiate(Resources.Load<listItem_Friend>("UI/ListItems/listItem_Friend"));
		friendList.m_TxtFriendLvl.text = friendLvl.ToString();
		
		friendList.m_StaticCharacter = GSCharacter.ByClassID(unitInfo.classID);
		friendList.m_CharacterPortrait.InitializeStaticCharacter(friendList.m_StaticCharacter, string.Empty);

		friendList.m_ExpBar.SetCurrentFill(fProgress);

		friendList.m_Level = friendLvl;

		return friendList;
	}

	public int FriendLvl
	{
		get { return m_Level; }
	}

	private void OnButtonClicked()
	{
		// The owned character is found by class ID; when the user has none, the click does
		// nothing.
		Character character = BlitzHelper.currentUser.GetUnitByClassID(m_StaticCharacter.classID);
		if (character != null)
		{
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
			{
				menu.Setup(character);
			});
		}
	}
}
