/*
 * Draws one tab in the gacha box tab bar and switches the open gacha menu to that tab's box when
 * tapped. The selected tab draws with its own sort order, full colour and its name visible; the
 * other tabs are greyed with the name hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_GachaTab : MonoBehaviour
{
	[SerializeField]
	private Canvas m_OverrideSortingCanvas;
	
	[SerializeField]
	private UITintable m_Tint;

	[SerializeField]
	private SpriteSwapper m_TabIcon;

	[SerializeField]
	private Text m_TabText;

	[SerializeField]
	private Button m_TabButton;

	private GSGachaBox m_GachaBox;
	private bool m_CurrentlySelected;

	public void Initialize(GSGachaBox gachaBox,  bool currentlySelected)
	{
		// A null box leaves the tab untouched and hidden state unchanged.
		if (gachaBox == null)
		{
			return;
		}
		s_SwitchingTabs = false;

		gameObject.SetActive(true);

		m_GachaBox = gachaBox;

		m_CurrentlySelected = currentlySelected;

		m_OverrideSortingCanvas.overrideSorting = m_CurrentlySelected;

		m_Tint.SetTint(m_CurrentlySelected ? Color.white : Color.gray);

		m_TabIcon.SetSprite(m_GachaBox.tabIcon);

		m_TabText.gameObject.SetActive(m_CurrentlySelected);

		LocUtil.LocalizeAndAssignText(m_TabText, m_GachaBox.tabName);
	}

	// flag to prevent spam clicking
	static private bool s_SwitchingTabs = false;

	public void ButtonTab()
	{
		if (m_CurrentlySelected || s_SwitchingTabs || m_GachaBox == null)
		{
			return;
		}

		// The box's store entry must exist before the flag is set and the menu opened; otherwise
		// the tap is ignored.
		var storeObject = DB.StoreDB.GetStoreItemFaster(m_GachaBox.StoreItem);
		
		if (storeObject == null)
		{
			return;
		}
		s_SwitchingTabs = true;

		VillageManager.Instance.OpenMenu<menu_GachaBox>(VillageManager.MenuType.Menu_EventGachaBox, (menu_GachaBox menu) =>
		{
			s_SwitchingTabs = false;
			menu.Setup(storeObject);
		});
	}

	/// <summary>
	/// Reapplies the stored selection's sorting override each time the tab is enabled again.
	/// </summary>
	void OnEnable()
	{
		m_OverrideSortingCanvas.overrideSorting = m_CurrentlySelected;
	}
}
