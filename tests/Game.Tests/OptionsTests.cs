/*
 * Tests the village's account name, options and language menus. Open goes to the village, presses
 * a button on VillageManager and returns the menu it opened. OpenPopup fetches a GenericPopup so a
 * test can read its message and press its buttons. Tests that change a saved setting put it back
 * before they end.
 */
using I2.Loc;
using UnityEngine;
using Xunit;

public class OptionsTests
{
    /// <summary>
    /// The button is passed as a delegate, so one helper serves every menu type. The assert fails
    /// the test if the button opened no menu of type T.
    /// </summary>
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
        // Takes the last element of the found array, or null when no popup exists. Callers then
        // dereference it and fail on null.
        GenericPopup[] popups = Object.FindObjectsOfType<GenericPopup>();
        return popups.Length > 0 ? popups[popups.Length - 1] : null;
    }

    [Fact]
    public void NewAccountNameIsSavedOnTheServerAndShownInTheVillage()
    {
        menu_AccountName menu = Open<menu_AccountName>(v => v.ButtonChangeAccountName());
        // The field starts with the current name. It is saved here so the name can be restored at
        // the end, on both the client and the server record.
        string old = BlitzHelper.currentUser.GetUsername();
        Assert.Equal(old, menu.txtInputName.text);
        // Typing in the name field checks the name as it changes.
        menu.txtInputName.text = "abc";
        // "abc" is three characters; BadAccountNameIsRefusedWithItsReason shows that this is too
        // short.
        Assert.False(menu.buttSave.interactable);
        menu.txtInputName.text = "Renamed_1";
        Assert.True(menu.buttSave.interactable);
        menu.ButtonSave();
        Assert.True(World.Until(() => BlitzHelper.currentUser.GetUsername() == "Renamed_1"));
        Assert.Equal("Renamed_1", GameServer.Server.Record.username);
        // Passing true includes inactive Text objects, so the new name is found even on hidden
        // village labels.
        Assert.Contains(VillageManager.Instance.m_villageMain.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text == "Renamed_1");
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_AccountName));
        // The name is restored only when every assert above passes, because these lines are not in
        // a finally block.
        BlitzHelper.currentUser.SetUsername(old);
        GameServer.Server.Record.username = old;
    }

    [Theory]
    [InlineData("abc", "TXT_SCRIPTS_AccountName_NameTooShort")]
    [InlineData("abcdefghijklm", "TXT_SCRIPTS_AccountName_NameTooLong")]
    [InlineData("bad name!", "TXT_SCRIPTS_AccountName_NameHasInvalid")]
    [InlineData("xxShitxx", "TXT_SCRIPTS_AccountName_NameContainsProfanity")]
    public void BadAccountNameIsRefusedWithItsReason(string name, string reason)
    {
        menu_AccountName menu = Open<menu_AccountName>(v => v.ButtonChangeAccountName());
        // Leaving the field with a bad name refuses it.
        menu.txtInputName.text = name;
        // Ending the edit runs the check, which disables saving and opens a popup with the reason.
        menu.txtInputName.DeactivateInputField();
        Assert.False(menu.buttSave.interactable);
        GenericPopup popup = OpenPopup();
        // The popup's text must equal the localized string for the key in the test data, not the
        // key itself.
        Assert.Equal(LocalizationManager.GetTranslation(reason), popup.m_MessageText.text);
        // The right button dismisses the popup, and the menu is closed so the next test starts
        // from the village.
        popup.m_RightButton.onClick.Invoke();
        menu.CloseMenu();
    }

    [Fact]
    public void StartChecksForALinkedSocialAccountAndGoesOnWithTheLocalOne()
    {
        World.LogIn();
        // The check-in with the social service has finished without a successful sign-in. The
        // client is still logged in with the record's own user ID.
        Assert.True(SingletonWithoutMonoBehaviour<SocialManager>.Instance.userCheckinDone);
        Assert.False(SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful);
        Assert.Equal(GameServer.Server.Record.userID, BlitzHelper.currentUser.ID);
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
        menu_Options02 menu = Open<menu_Options02>(v => v.ButtonOptions02());
        bool sfx = Singleton<AudioManager>.Instance.IsSFXEnabled(), music = Singleton<AudioManager>.Instance.IsMusicEnabled();
        // A missing key reads as 1, the same default the flip check uses.
        int chat = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
        menu.Button_SFX();
        menu.Button_Music();
        menu.Button_GuildChat();
        Assert.Equal(!sfx, Singleton<AudioManager>.Instance.IsSFXEnabled());
        Assert.Equal(!music, Singleton<AudioManager>.Instance.IsMusicEnabled());
        // The value is stored as an int: any value above 0 flips to 0, and 0 flips to 1.
        Assert.Equal(chat > 0 ? 0 : 1, PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED"));
        // Pressing each switch a second time restores the audio settings. Only those two are
        // asserted afterwards.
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
        menu_Options02 menu = Open<menu_Options02>(v => v.ButtonOptions02());
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        menu.Button_LanguageSelect();
        LanguageItem french = null;
        // The item with ID 1 is the language that the later assert expects to be "French".
        foreach (LanguageItem item in Object.FindObjectsOfType<LanguageItem>())
            if (item.ID == 1)
                french = item;
        french.ButtonSelect();
        menu.Button_LanguageConfirm();
        // The right button declines, so the picked language is not applied.
        OpenPopup().m_RightButton.onClick.Invoke();
        Assert.Equal("English", LocalizationManager.CurrentLanguage);
        menu.Button_LanguageConfirm();
        // The left button confirms. The language changes and the client logs out, which the next
        // assert checks.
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
            // A limit of 3000 is passed, unlike most waits here, for the restart to run through
            // login.
            Assert.True(World.Until(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000));
            World.Village();
        }
    }
}
