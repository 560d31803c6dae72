/*
 * Stores the hero and item slot to upgrade and sends an upgrade request to the server on button
 * press. Closing notifies the hero collection menu and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class subMenu_ItemUpgrader : MonoBehaviour
{
	public menu_HeroCollections par;
	public Text txt_L_itemName;
	public Text txt_L_itemLvl;
	public Text txt_R_itemName;
	public Text txt_R_itemLvl;
	private int unitID = -10;
	private int itemSlot = -10;

	public void Setup(int uID, int iSlot)
	{
		unitID = uID;
		itemSlot = iSlot;
	}

	//actions
	public void CloseMe()
	{
		VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();
		gameObject.SetActive(false);

	}

	public void Button_UpgradeItem()
	{
		// Sends nothing while either value is still the -10 default or otherwise not positive.
		if (unitID > 0 && itemSlot > 0)
		{
			ServerManager.Instance.SendMSG_upgradeItemSlot(unitID, itemSlot);
		}
	}
}
