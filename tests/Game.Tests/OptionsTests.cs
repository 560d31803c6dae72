using System.Reflection;
using I2.Loc;
using UnityEngine;
using Xunit;

public class OptionsTests
{
    static T Open<T>(System.Action<VillageManager> button) where T : GameMenu
    {
        World.Village();
        button(VillageManager.Instance);
        T menu = VillageManager.Instance.GetMenu<T>();
        Assert.NotNull(menu);
        return menu;
    }

    static GenericPopup OpenPopup()
    {
        GenericPopup[] popups = Object.FindObjectsOfType<GenericPopup>();
        return popups.Length > 0 ? popups[popups.Length - 1] : null;
    }

    [Fact]
    public void NewAccountNameIsSavedOnTheServerAndShownInTheVillage()
    {
        menu_AccountName menu = Open<menu_AccountName>(v => v.ButtonChangeAccountName());
        string old = BlitzHelper.currentUser.GetUsername();
        Assert.Equal(old, menu.txtInputName.text);
        menu.txtInputName.text = "Renamed_1";
        menu.InputChanged();
        Assert.True(menu.buttSave.interactable);
        menu.ButtonSave();
        Assert.True(World.Until(() => BlitzHelper.currentUser.GetUsername() == "Renamed_1"));
        Assert.Equal("Renamed_1", GameServer.Server.Record.username);
        UnityEngine.UI.Text shown = (UnityEngine.UI.Text)typeof(menu_VillageMain).GetField("txtUsername", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(VillageManager.Instance.m_villageMain);
        Assert.Equal("Renamed_1", shown.text);
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_AccountName));
        BlitzHelper.currentUser.SetUsername(old);
        GameServer.Server.Record.username = old;
    }

    [Theory]
    [InlineData("", "TXT_SCRIPTS_AccountName_NameTooShort")]
    [InlineData("abc", "TXT_SCRIPTS_AccountName_NameTooShort")]
    [InlineData("abcdefghijklm", "TXT_SCRIPTS_AccountName_NameTooLong")]
    [InlineData("bad name!", "TXT_SCRIPTS_AccountName_NameHasInvalid")]
    [InlineData("xxShitxx", "TXT_SCRIPTS_AccountName_NameContainsProfanity")]
    public void BadAccountNameIsRefusedWithItsReason(string name, string reason)
    {
        menu_AccountName menu = Open<menu_AccountName>(v => v.ButtonChangeAccountName());
        menu.txtInputName.text = name;
        menu.InputDone();
        Assert.False(menu.buttSave.interactable);
        GenericPopup popup = OpenPopup();
        Assert.Equal(LocalizationManager.GetTranslation(reason), popup.m_MessageText.text);
        popup.m_RightButton.onClick.Invoke();
        menu.CloseMenu();
    }

    [Fact]
    public void StartChecksForALinkedSocialAccountAndGoesOnWithTheLocalOne()
    {
        World.LogIn();
        Assert.True(SingletonWithoutMonoBehaviour<SocialManager>.Instance.userCheckinDone);
        Assert.False(SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful);
        Assert.Equal(GameServer.Server.Record.userID, BlitzHelper.currentUser.ID);
    }

    [Fact]
    public void AccountConflictDescribesBothAccounts()
    {
        World.Village();
        menu_AccountConflict menu = new GameObject("menu_AccountConflict").AddComponent<menu_AccountConflict>();
        Engine.FillPlaceholders(menu);
        menu.Setup(new ServerObjects.AccountConflictObj { username = GameUtil.EncodeNonAsciiString("Zoë"), level = 7 });
        LocalUser user = BlitzHelper.currentUser;
        Assert.Equal("This device is linked to Zoë (level 7). Your current account is " + user.GetUsername() + " (level " + user.GetLevel() + ").", menu.m_TxtDesc.text);
        Object.Destroy(menu.gameObject);
    }

    /// <summary>Opened from the village, its language item prefab (scene content not written) given first.</summary>
    static menu_Options02 Options()
    {
        World.Village();
        GameObject item = new GameObject("LanguageItem");
        item.SetActive(false);
        Engine.FillPlaceholders(item.AddComponent<LanguageItem>());
        item.AddComponent<SetLanguage>();
        typeof(menu_Options02).GetField("m_LanguageItemPrefab", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(MenuManager.GetMenu<menu_Options02>(VillageManager.MenuType.Menu_Options02), item);
        return Open<menu_Options02>(v => v.ButtonOptions02());
    }

    [Fact]
    public void OptionsButtonOpensTheOptionsMenuAndItCloses()
    {
        dmUI.menu_Options menu = Open<dmUI.menu_Options>(v => v.ButtonOptions());
        Assert.True(menu.gameObject.activeInHierarchy);
        menu.CloseMenu();
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Options));
    }

    [Fact]
    public void OptionsSwitchesFlipTheSavedSettings()
    {
        menu_Options02 menu = Options();
        bool sfx = Singleton<AudioManager>.Instance.IsSFXEnabled(), music = Singleton<AudioManager>.Instance.IsMusicEnabled();
        int chat = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
        menu.Button_SFX();
        menu.Button_Music();
        menu.Button_GuildChat();
        Assert.Equal(!sfx, Singleton<AudioManager>.Instance.IsSFXEnabled());
        Assert.Equal(!music, Singleton<AudioManager>.Instance.IsMusicEnabled());
        Assert.Equal(chat > 0 ? 0 : 1, PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED"));
        menu.Button_SFX();
        menu.Button_Music();
        menu.Button_GuildChat();
        Assert.Equal(sfx, Singleton<AudioManager>.Instance.IsSFXEnabled());
        Assert.Equal(music, Singleton<AudioManager>.Instance.IsMusicEnabled());
        menu.CloseMenu();
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Options02));
    }

    [Fact]
    public void LanguagePickedInOptionsIsAppliedOnlyWhenConfirmed()
    {
        menu_Options02 menu = Options();
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        menu.Button_LanguageSelect();
        LanguageItem french = null;
        foreach (LanguageItem item in Object.FindObjectsOfType<LanguageItem>())
            if (item.ID == 1)
                french = item;
        french.ButtonSelect();
        menu.Button_LanguageConfirm();
        OpenPopup().m_RightButton.onClick.Invoke();
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        menu.Button_LanguageConfirm();
        OpenPopup().m_LeftButton.onClick.Invoke();
        try
        {
            Assert.Equal("French", LocalizationManager.CurrentLanguage);
            Assert.False(LoginManager.loggedIn);
        }
        finally
        {
            // The game restarts itself (StartSceneReloadHelper); it is run on to the village.
            LocalizationManager.CurrentLanguage = "English";
            Assert.True(World.Until(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000));
            World.Village();
        }
    }
}
