/*
 * Offers to buy the kitsune chips the player is short of. Setup works out the missing count and
 * its crown price from a property value and stores both. ButtonBuyChips checks the crowns and
 * sends the purchase; OnChipsPurchased then closes the menu and hides the loading indicator
 * whether the purchase succeeded or not. ButtonShop closes the menu and opens the currency shop
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when the player lacks kitsune chips (quick loot stamina): buys the missing chips for
/// crowns or goes to the shop.
/// </summary>
public class menu_OutOfKitsuneChips : GameMenu, IGameMenu
{
    /// <summary>
    /// Key of the property that gives the crown price of one chip.
    /// </summary>
    static readonly string EXCHANGE_RATE_PROPERTY_ID = "crowns per kitsune chip";

    public Text m_MessageText;
    public Text m_CrownCostText;
    int m_MissingChips;
    int m_CrownCost;

    public void Setup(int amount)
    {
        // At least one chip is bought: needing 5 with 3.7 stamina floors the stamina to 3, so 2
        // are missing; needing 3 with 3.7 gives 0, which becomes 1.
        m_MissingChips = Mathf.Max(1, amount - Mathf.FloorToInt(Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina()));
        LocUtil.LocalizeAndAssignText(m_MessageText, "TXT_SCRIPTS_OutOfCurrency_KitsuneMessage",
            ColorUtility.ToHtmlStringRGBA(ColorConstants.outOfResources), GameUtil.FormatNumber(m_MissingChips));

        // Rounded up so a fractional price is not undercharged: 2 chips at 1.5 crowns each cost 3,
        // and at 1.6 each they cost 4.
        m_CrownCost = Mathf.CeilToInt(m_MissingChips * GSProperties.ByIdAsFloat(EXCHANGE_RATE_PROPERTY_ID));
        m_CrownCostText.text = GameUtil.FormatNumber(m_CrownCost);
        // The price shows in white when the player can pay and in the out-of-resources colour when
        // not.
        m_CrownCostText.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost) ? Color.white : ColorConstants.outOfResources;
    }

    public void ButtonBuyChips()
    {
        // When the crowns are short, the menu just closes and no request is sent.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_CrownCost, true))
        {
            CloseMenu();
            return;
        }
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
        ServerManager.Instance.SendMSG_buyKitsuneChips(m_MissingChips, OnChipsPurchased);
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.kitsune);
    }

    void OnChipsPurchased(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success)
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_rewards_scoop");
        // The menu closes and the loader hides on failure too; only a successful reply plays the
        // reward sound.
        CloseMenu();
        Singleton<LoadingManager>.Instance.HideSmallLoad();
    }

    public void ChangeTopConfig()
    {
    }
}
