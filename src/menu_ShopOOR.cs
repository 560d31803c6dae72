/*
 * Shows the "not enough currency" popup for a shop item whose crafting cost the user cannot pay.
 * Setup looks up the craft costs by the item's crafting ID and turns the first currency cost into
 * a label and a missing amount. From these it fills the header, the button headers and the
 * localized description, then sets the item image. ButtonGotoShop switches the parent shop to its
 * currencies category and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DB;
using I2.Loc;

public class menu_ShopOOR : SubMenu, IGameMenu
{
	[SerializeField] Text txtDesc;
	[SerializeField] Text txtHeader;

	// Button texts & info
	[SerializeField] Text TxtButtonLCost;
	[SerializeField] Text TxtButtonR;
	[SerializeField] Text TxtButtonLHeader;
	[SerializeField] Text TxtButtonRHeader;
	[SerializeField] GameObject buttLeft;
	[SerializeField] SpriteSwapper imgButtonLCurrency;
	[SerializeField] SpriteSwapper itemAvatar;
	

	private menu_Shop shopParent;
	private GSStoreItems leftButtonStoreItem;

	// Setup
	public void Setup(listItem_Shop selectedItem, menu_Shop myParent)
	{
		ZoopAnimation.StartZoop(gameObject, true);
		CraftingDB.CraftCosts craftCosts = StoreDB.CalculateCraftCosts (selectedItem.m_StoreObj.craftingID);
		shopParent = myParent;
		buttLeft.gameObject.SetActive(true);

		int missingCurrencyAmount = 0;
		string currency = string.Empty;


		switch (craftCosts.firstCurrencyCost.type)
		{
		case (int)LocalUser.UserResoureType.coins:
			currency = "Coins";
			// Missing amount is cost minus the current balance. For example, a 500 coin cost with
			// 320 coins held gives 180.
			missingCurrencyAmount = craftCosts.firstCurrencyCost.amount -  (int)CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins);
			break;
		case (int)LocalUser.UserResoureType.gold:
			currency = "Crowns";
			missingCurrencyAmount = craftCosts.firstCurrencyCost.amount - (int)CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns);
			break;
		// A type of -1 marks a cost that is not a currency. In this case and the default case, the
		// missing amount stays 0 and the label is an error text.
		case -1:
			currency = "Not a Currency Cost";
			Debug.LogError("menu_ShopOOR.Setup: Cost of craft with id " + selectedItem.m_StoreObj.craftingID + " is in an unsupported NON-currency type.");
			break;
		default:
			// Default empty
			currency = "Unsupported Currency Cost";
			Debug.LogError("menu_ShopOOR.Setup: Cost of craft with id " + selectedItem.m_StoreObj.craftingID + " is in an unsupported currency type.");
			break;
		}
		txtHeader.text = ScriptLocalization.TXT_SCRIPTS_Shop_NotEnough.ToUpper() + " " + currency.ToUpper();

		TxtButtonLHeader.text = ScriptLocalization.TXT_SCRIPTS_Shop_Buys + " " + missingCurrencyAmount + " " + currency + "!";
		TxtButtonRHeader.text = ScriptLocalization.TXT_SCRIPTS_Shop_GoToShop + " " + currency;
		TxtButtonR.text = currency;

		//currently always will be the rightmost button
		LocUtil.LocalizeAndAssignText(txtDesc, "TXT_SCRIPTS_Shop_Description", craftCosts.firstCurrencyCost.amount, currency, missingCurrencyAmount, currency);
		gameObject.SetActive(true);

		UI.Util.SetShopItemImage(itemAvatar, selectedItem.m_StoreObj);

		bool leftButtonIsCurrencyStoreItem = false;
		//the INactive case
		if (!leftButtonIsCurrencyStoreItem) {
			buttLeft.gameObject.SetActive (false);
		} 
	}

	// Button actions
	public void ButtonBuyMissing()
	{
		if (leftButtonStoreItem != null)
		{
			//buy the 1 needed currency
			shopParent.BuyItem(leftButtonStoreItem);
		}
		CloseMenu(); //leaving the pipeline process to shop to end up at orig menu later.
	}

	public void ButtonGotoShop()
	{
		// Opens the currencies category with no specific resource type selected.
		shopParent.SetMenuState(menu_Shop.StoreCategory.currencies, false, LocalUser.UserResoureType.none);
		CloseMenu();
	}

	// Top bar
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}

}
