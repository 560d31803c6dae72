/*
 * Shows how many coins the player is short and offers to buy them with crowns or to open the shop.
 * Setup must run first, because it stores the shortfall and the crown price that ButtonBuyCoins
 * uses. OnCoinsPurchased closes the menu and hides the loader whatever the server replies.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This menu called when the player is missing coins for a transaction.
/// it contains logic for buying coins or discareding the alert.
/// </summary>
public class menu_OutOfCoins : GameMenu, IGameMenu
{
    static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per coin";

    public Text m_MessageText;
    public Text m_CrownCostText;
    int m_MissingCoins;
    int m_CrownCost;

    public void Setup (int amount)
    {
        // The shortfall is the requested amount minus coins held: 500 requested with 320 held
        // gives 180. It is not clamped, so it can be negative.
        m_MissingCoins = amount - (int)CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins);

        LocUtil.LocalizeAndAssignText(m_MessageText, "TXT_SCRIPTS_OutOfCurrency_CoinsMessage",
            ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources), GameUtil.FormatNumber(m_MissingCoins));

        // The price is rounded up: 180 coins at 0.06 crowns each is 10.8, which becomes 11. The
        // label turns the out-of-resources colour when the player cannot afford it.
        m_CrownCost = Mathf.CeilToInt(m_MissingCoins * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
        
        m_CrownCostText.text = GameUtil.FormatNumber(m_CrownCost);
        m_CrownCostText.color = (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost)) ? Color.white : ColorConstants.outOfResources;
    }

    public void ButtonBuyCoins()
    {
        // Without enough crowns the menu just closes and no server request is sent.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost, true))
        {
            CloseMenu();
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The loader shown here is hidden in OnCoinsPurchased.
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);       

        ServerManager.Instance.SendMSG_buyCoins(m_MissingCoins, OnCoinsPurchased);
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();        
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.coins);
    }

    void OnCoinsPurchased(ServerObjects.ServerObj_Response response)
    {       
        // The reward sound plays only for a non-null, successful response.
        if (response != null && response.success)
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_rewards_scoop");              
        }  

        CloseMenu();
        Singleton<LoadingManager>.Instance.HideSmallLoad();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
       
}
