/*
 * Drives the main village HUD: username, level and experience bar, PvE and quick-loot stamina,
 * currencies, the player avatar and guild alerts. Start fills these once. The other public methods
 * take fresh values and redraw their part. The experience listener is added in OnEnable and
 * removed in OnDisable, so the pair stays balanced when the HUD is toggled.
 */
using System;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class menu_VillageMain : MonoBehaviour
{
    [SerializeField]
    private Text txtCrowns = null;
    [SerializeField]
    private Text txtCoins = null;
    [SerializeField]
    private Text txtUsername = null;
    [SerializeField]
    private Text txtUserLevel = null;
    [SerializeField]
    private Text txtStaminaPVE = null;
    [SerializeField]
    private Text txtQuicklootStamina = null;
    [SerializeField]
    private Image userLevelProgressBar = null;
    [SerializeField]
    private Text userEXPText = null;
    [SerializeField]
    private RectTransform m_PlayerAvatarParent = null;

    private PlayerAvatar m_PlayerAvatar = null;

    private void Start()
    {
        txtUsername.text = BlitzHelper.currentUser.GetUsername();

        LevelUpdated(BlitzHelper.currentUser.GetLevel(), DB.AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp));
        expUpdated(DB.AccountLevelDB.GetExpPctToNextLevel());
        txtQuicklootStamina.text = Mathf.Floor(Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina()).ToString();
        m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);

        GuildNotifCheck ();
    }

    private void OnEnable()
    {
        LevelManager.OnEXPUpdated += expUpdated;
        // On the first enable this does nothing, because Start, which creates the avatar, runs
        // after OnEnable. Later enables refresh it.
        AvatarUpdate();
    }

    public void UsernameChanged()
    {
        txtUsername.text = BlitzHelper.currentUser.GetUsername();
    }

    public void VillageLoadingDone()
    {
        LevelManager.AddExp(0);
    }

    public void CurrencyUpdated(long crown, long coin)
    {
        // Concatenating with an empty string turns each long into text; for example, 1500 becomes
        // "1500".
        txtCrowns.text = "" + crown;
        txtCoins.text = "" + coin;

        if (VillageManager.Instance != null)
            VillageManager.Instance.UpdateReadout();
    }

    public void AvatarUpdate()
    {
        if (m_PlayerAvatar != null)
            m_PlayerAvatar.SetupForLocalUser();
    }

    public void GuildNotifCheck ()
    {
        // Clears both guild chat alert types and the guild gift alert before the gift count is
        // fetched again.
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(19, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);

        int guildId = BlitzPlayerPrefs.GetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
        // A saved guild ID of zero or less also clears the guild-joined alert.
        if (guildId <= 0)
            AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildJoined);

        if (BlitzHelper.currentUser.guild != null)
        {
            // For a user in a guild, the gift alert is raised again with the fetched gift count,
            // only when at least one gift exists.
            Singleton<GuildManager>.Instance.GetLocalGuildInfo(false, false, true, true, (ServerObj_Response resp) =>
                {
                    if (resp.gGifts != null && resp.gGifts.Count > 0)
                        AlertManager.Notify(19, resp.gGifts.Count, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);

                }
            );
        }

    }

    public void LevelUpdated(int lvl, long exp)
    {
        // Reads the user's current level and progress rather than the lvl and exp arguments.
        txtUserLevel.text = LocUtil.Localize("Text_LVL_Abreviated", BlitzHelper.currentUser.GetLevel());

        var pos = userLevelProgressBar.rectTransform.anchorMax;
        // The bar's right anchor is the fraction of progress to the next level; for example, 0.25
        // puts it a quarter of the way across its parent.
        pos.x = DB.AccountLevelDB.GetExpPctToNextLevel();
        userLevelProgressBar.rectTransform.anchorMax = pos;
    }

    public void expUpdated(float expPercent)
    {
        var pos = userLevelProgressBar.rectTransform.anchorMax;
        pos.x = expPercent;
        userLevelProgressBar.rectTransform.anchorMax = pos;
        userEXPText.text = DB.AccountLevelDB.GetExpTextToNextLevel();
    }

    public void StaminaUpdated(float cur, float max)
    {
        // Both values are floored, so 12.7 and 30 show as "12/30".
        txtStaminaPVE.text = Mathf.Floor(cur) + "/" + Mathf.Floor(max);
    }

    public void QuicklootStaminaUpdated(float quickLootStamina, string source)
    {
        // The source argument isn't used.
        txtQuicklootStamina.text = Mathf.Floor(quickLootStamina).ToString();
    }

    public void OnDisable()
    {
        LevelManager.OnEXPUpdated -= expUpdated;
    }

    public void Button_OpenShop()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) =>
        {
            menu.Setup(menu_Shop.StoreCategory.deals, false, false, LocalUser.UserResoureType.none);
        });
    }

    public void Button_OpenPvp()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu_Pvp menu) =>
        {
            menu.Setup();
        });
    }

    public void Button_ShowPlayerProfile()
    {
        VillageManager.Instance.OpenPlayerProfile(BlitzHelper.currentUser.ID);
    }
}
