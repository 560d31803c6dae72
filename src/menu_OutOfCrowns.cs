/*
 * Tells the player how many crowns they lack and sends them to the shop. Setup computes the
 * shortfall as the requested amount minus crowns held and shows it in the message, and ButtonShop
 * closes this menu before opening the currency shop.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;


public class menu_OutOfCrowns : GameMenu, IGameMenu
{
    public Text m_MessageText;
    int m_MissingCrowns;

    public void Setup(int amount)
    {
        m_MissingCrowns = amount - (int)CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns);

        LocUtil.LocalizeAndAssignText(m_MessageText, "TXT_SCRIPTS_OutOfCurrency_CrownsMessage",
            ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources), GameUtil.FormatNumber(m_MissingCrowns));
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();
        // Crowns map to the gold resource type here, matching how menu_OutOfCoins checks its crown
        // price.
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.gold);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

       
}
