using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when a battle needs more stamina than the player has: shows the stamina and the time to
/// the next point, and leads to the shop's stamina refills.
/// </summary>
public class menu_OutOfPVEStamina : GameMenu, IGameMenu
{
    public Text m_StaminaText;
    public Text m_NextStaminaText;

    public void Setup()
    {
        StaminaManager stamina = Singleton<StaminaManager>.Instance;
        m_StaminaText.text = Mathf.FloorToInt(stamina.GetStamina()) + "/" + stamina.GetStaminaMax();
        UpdateTimer();
    }

    protected override void Update()
    {
        UpdateTimer();
    }

    void UpdateTimer()
    {
        int secs = Mathf.CeilToInt(Singleton<StaminaManager>.Instance.GetSecondsUntilStamIncrease());
        m_NextStaminaText.text = TimeStringConverter.SecToString(Mathf.Max(0, secs), TimeStringConverter.timeFormat.hourMinSec_Dashes);
    }

    public void ButtonShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        CloseMenu();
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.staminaPVE);
    }

    public void ChangeTopConfig()
    {
    }
}
