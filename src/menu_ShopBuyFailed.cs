/*
 * Popup shown after a failed shop purchase; Setup only activates it.
 */
using UnityEngine;

public class menu_ShopBuyFailed : GameMenu
{
	public void Setup()
	{
		gameObject.SetActive(true); 
	}

	
	public void ButtonRetryPurchase()
	{
		Debug.LogError("this button does nothing");
	}

	public void ButtonContactSupport()
	{
		Debug.LogError("this button does nothing");
	}

}
