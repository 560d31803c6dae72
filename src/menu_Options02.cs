/*
 * Drives the options panel and its About, Support, language and account-linking sub-views. Each
 * time the menu is enabled, Setup reads the audio and guild-chat settings and colours each
 * toggle's icon, label and strike-through. It also fills the user ID, version and credits, builds
 * the language list once and hides the small loading indicator. The toggle buttons flip the stored
 * setting and repaint the same widgets. The Facebook flow logs in if needed and asks the server to
 * link the account, then sends conflict results to confirmation popups whose accept handlers ask
 * the server to override the link. Update loops the About credits scroll and shows the language
 * list's edge gradients, while ToggleOptions swaps this panel with the profile panel.
 */
using System;
using System.Collections.Generic;

using Facebook.Unity;
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ServerObjects;

// In the end this class is a mess..


/// <summary>
/// This menu controls the options logic of our main game.  It opens towards the right side of the screen
/// and has submenus, among them Account Linking, which involves
/// sending messages to our server
/// </summary>
public class menu_Options02 :  GameMenu, IGameMenu
{
    /// <summary>
    /// Set in the Inspector; ToggleOptions treats element 0 as the options tab and element 1 as the
    /// profile tab, so m_Tabs needs at least two entries.
    /// </summary>
    [Serializable]
    public class ProfileMenuTabs
    {
        public Button m_Button;
        public string m_Name;
        public Image m_Icon;
        public Text m_Txt;
        public Canvas m_Canvas;
        public Mask m_Mask;
    }
    [Header("Layouts")]
    [SerializeField] GameObject m_LayoutOptions;
    [SerializeField] GameObject m_LayoutAbout;
    [SerializeField] GameObject m_LayoutSupport;
    /// <summary>
    /// The profile parent and header are shown exactly when the options panel is hidden, and the
    /// reverse; ToggleOptions keeps them opposite.
    /// </summary>
    [SerializeField] GameObject m_ProfileParent;
    [SerializeField] GameObject m_ProfileHeader;
    [SerializeField] ProfileMenuTabs[] m_Tabs;
    [SerializeField] menu_PlayerProfile m_PlayerProfileMenu;

    [Header("Options")]
    //top
    [Header("Top UI")]
    [SerializeField] GameObject m_OptionsHeader;
    /// <summary>
    /// Music, sfx and guild chat each have an icon, a strike image and a label, and Setup and the
    /// matching Button_ handler repaint all three together: blue with no strike when on, grey with
    /// the strike when off.
    /// </summary>
    [SerializeField] Image musicIcon;
    [SerializeField] Image musicStrike;
    [SerializeField] Text musicText;
    [SerializeField] Image sfxIcon;
    [SerializeField] Image sfxStrike;
    [SerializeField] Text sfxText;
    [SerializeField] Image guildChatIcon;
    [SerializeField] Image guildChatStrike;
    [SerializeField] Text guildChatText;
    [SerializeField] Text m_NotificationIcon;
    [SerializeField] Text m_NotificationText;
    [SerializeField] Text m_SocialConnectText;
    [SerializeField] GameObject gameCenterButton;
    [SerializeField] GameObject googlePlayButton;
    [SerializeField] GameObject facebookButton;

    //bottom
    [Header("Bottom UI")]
    [SerializeField] Button languageSelect;    
    [SerializeField] Button aboutButton;
    [SerializeField] GameObject aboutButtonParent;    
    [SerializeField] Button supportButton;
    [SerializeField] GameObject supportButtonParent;
    [SerializeField] Button ToSButton;
    [SerializeField] GameObject ToSButtonParent;
    /// <summary>
    /// Button_CopyIDToClipboard copies this label's text, so it relies on Setup having filled it.
    /// </summary>
    [SerializeField] Text userID;
    [SerializeField] Button copyUserID;

    [Header("Langauge Select")]
    [SerializeField] GameObject m_LanguageSelect;
    [SerializeField] ScrollRect m_LanguageScrollRect;
    [SerializeField] GameObject m_LanguageItemPrefab;
    [SerializeField] Transform m_LanguageTransform;
    [SerializeField] Text m_CurrentLangaugeText;
    [SerializeField] GameObject m_LanguageTopGradient;
    [SerializeField] GameObject m_LanguageBottomGradient;
    /// <summary>
    /// Built once by LanguageSetup, one item per entry in VillageManager.Instance.languageFlags,
    /// and later indexed by that same count.
    /// </summary>
    private List<LanguageItem> flagItems = new List<LanguageItem>();

    [Header("About")]
    [SerializeField] Text credits;
    [SerializeField] Text gameVersion;    
    [SerializeField] Button m_ECGButton;
    [SerializeField] RectTransform scrollContent;
    [SerializeField] GameObject m_AboutHeader;
    /// <summary>
    /// The About scroll position is derived as scrollStartY + (seconds since scrollStartTime) *
    /// scrollSpeed, and scrollSpeed is in UI units per second.
    /// </summary>
    private float scrollStartTime;
    private float scrollStartY;
    private const float scrollSpeed = 25;

    [Header("Conflict")]
    [SerializeField] GameObject m_ConflictPopup;
    [SerializeField] GameObject m_AccountConflictPopup;
    [SerializeField] Text m_ConflictDesc;
    [SerializeField] GameObject m_IDConflictPopup;
    [SerializeField] GameObject m_SuccessPopup;

    [Header("Support")]
    //just a simple textbox with instructions and a player ID, send button that sends an email and closes the menu
    [SerializeField] Text m_PlayerID;

    private static Action<ServerObj_Response> bls;

    private void OnEnable()
    {
        // The base enable logic runs first, then Setup refreshes every displayed value each time
        // the menu becomes active.
        base.OnEnable();
        Setup();
    }

    /// <summary>
    /// function to setup the display showing various buttons (music, sound fx, etc) and their state (enabled/disabled)
    /// </summary>
    public void Setup()
    {
        bool sfxOn = Singleton<AudioManager>.Instance.IsSFXEnabled();
        if (sfxOn)
        {
            sfxIcon.color = ColorConstants.optionsBlue;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOn;
            sfxText.color = ColorConstants.optionsBlue;
        }
        else
        {
            sfxIcon.color = ColorConstants.optionsGrey;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOff;
            sfxText.color = ColorConstants.optionsGrey;
        }
        sfxStrike.gameObject.SetActive(!sfxOn);

        bool musicOn = Singleton<AudioManager>.Instance.IsMusicEnabled();
        if (musicOn)
        {
            musicIcon.color = ColorConstants.optionsBlue;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOn;
            musicText.color = ColorConstants.optionsBlue;
        }
        else
        {
            musicIcon.color = ColorConstants.optionsGrey;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOff;
            musicText.color = ColorConstants.optionsGrey;
        }
        musicStrike.gameObject.SetActive(!musicOn);

        // The default of 1 makes guild chat count as on until the player turns it off; any stored
        // value of 1 or more is treated as on.
        int chatPref = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
        if (chatPref >= 1)
        {
            guildChatIcon.color = ColorConstants.optionsBlue;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOn;
            guildChatText.color = ColorConstants.optionsBlue;
            guildChatStrike.gameObject.SetActive(false);
        }
        else
        {
            guildChatIcon.color = ColorConstants.optionsGrey;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOff;
            guildChatText.color = ColorConstants.optionsGrey;
            guildChatStrike.gameObject.SetActive(true);  
        }

        // No null check is made on currentUser here, so a current user must exist by the time the
        // menu is enabled.
        userID.text = BlitzHelper.currentUser.ID.ToString();
        m_PlayerID.text = BlitzHelper.currentUser.ID.ToString();

        gameVersion.text = Application.version;
        credits.text = GSProperties.ByIdAsString("credits");

        // The social connect label and both achievement buttons are hidden every time;
        // facebookButton keeps whatever state the scene gave it.
        m_SocialConnectText.gameObject.SetActive(false);
        gameCenterButton.SetActive(false);
        googlePlayButton.SetActive(false);
        
        // The list is built before the next line reads the static
        // LanguageItem.currentLanguageSelected, and that item must be non-null for the label to be
        // copied.
        LanguageSetup();
        m_CurrentLangaugeText.text = LanguageItem.currentLanguageSelected.languageText.text;


        // Setup ends by clearing the small loading indicator.
        Singleton<LoadingManager>.Instance.HideSmallLoad(null);
    }

    private void Update()
    {
        // I'm used the if statement inside the method due to there being so much contorl over the navigation
        if (m_LayoutAbout.activeSelf)
        {
            Vector2 temp = scrollContent.anchoredPosition;
            float timeSinceStart = Time.time - scrollStartTime;
            // Example: starting at -300, after 8 seconds y = -300 + 8 * 25 = -100.
            temp.y = scrollStartY + (timeSinceStart * scrollSpeed);

            float scrollContentHeight = scrollContent.parent.GetComponent<RectTransform>().rect.size.y;
            float contentHeight = scrollContent.rect.size.y;

            // When y passes the content height plus this menu's own height, the loop restarts 0.9
            // of the viewport height below, e.g. -360 for a 400-tall viewport. temp was already
            // computed, so this frame still applies the overshot y and the restart shows on the
            // next frame.
            if (temp.y > contentHeight + GetComponent<RectTransform>().rect.size.y)
            {
                scrollStartTime = Time.time;
                scrollStartY = -scrollContentHeight * 0.9f;
            }

            scrollContent.anchoredPosition = temp;
        }

        // If the whole list fits in the viewport, neither gradient is needed. Otherwise
        // normalizedPosition.y runs from 0 at the bottom to 1 at the top: the bottom gradient
        // shows unless scrolled to the bottom, and the top one shows unless scrolled to the top.
        if(m_LanguageScrollRect.viewport.rect.height > m_LanguageScrollRect.content.rect.height)
        {
            m_LanguageBottomGradient.gameObject.SetActive(false);
            m_LanguageTopGradient.gameObject.SetActive(false);
        }
        else
        {
            m_LanguageBottomGradient.gameObject.SetActive(m_LanguageScrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
            m_LanguageTopGradient.gameObject.SetActive(m_LanguageScrollRect.normalizedPosition.y < 1 - Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }
    }

    public void Button_ChangeLanguage(int index)
    {
        // Restarts the game at once, with no confirmation popup, unlike Button_LanguageConfirm.
        StartSceneManager.RestartGame();
    }

    public void Button_Facebook()
    {
        // When already logged in, the callback is invoked with null, which is fine because
        // FacebookAuthCallback reads only FB.IsLoggedIn and the current access token, never the
        // result.
        if (!FB.IsLoggedIn)
        {
            // The callback runs however the login dialog ends; a cancelled or failed login leaves
            // IsLoggedIn false and nothing happens.
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email" }, FacebookAuthCallback);
        }
        else
        {
            FacebookAuthCallback(null);
        }
    }

    private void FacebookAuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            var aToken = AccessToken.CurrentAccessToken;
            Debug.Log("fb userid: " + aToken.UserId);

            // Response handling: if success is false, nothing is shown. If there is no conflict,
            // the success popup opens. Conflict type 0 carries an existingUser, and if that is the
            // current user it counts as success; otherwise the switch-account popup is offered.
            // Conflict type 1 opens the ID-conflict popup.
            ServerManager.Instance.SendMSG_LinkFB(aToken.UserId, (response) =>
            {
                if (response.success)
                {
                    if (response.conflict)
                    {
                        if (response.conflictType == 0)
                        {
                            if (response.existingUser.id == BlitzHelper.currentUser.ID)
                            {
                                m_SuccessPopup.SetActive(true);
                                return;
                            }
                            else
                            {
                                // Example: another account "Ann" at level 12 holds the link, so
                                // the popup offers to switch to Ann's account.
                                DisplayConflict(response.existingUser.username, response.existingUser.level);
                            }
                        }
                        else if (response.conflictType == 1)
                        {
                            DisplayIdConflict();
                        }
                        /// There should only be two conflict types, 0 and 1
                        /// I see no possible way to flow down to this
                        /// with existing logic.
                        /// Unless the server is sending back
                        /// a non-existent conflictType.
                        else
                        {
                            // Any other conflict type is only logged as a warning, and the player
                            // sees no popup.
                            Debug.LogWarning(
                                "UNKNOWN FACEBOOK LINKING WARNING:"
                                + response.conflictType.ToString());
                        }
                    }
                    else
                    {
                        m_SuccessPopup.SetActive(true);
                    }
                }
            });
        }
    }

    public void Button_GooglePlay()
    {
        // Both platform buttons open the same achievements view through SocialManager.
        SocialManager.Instance.ShowAchievements();
    }

    public void Button_GameCenter()
    {
        SocialManager.Instance.ShowAchievements();
    }

    /// <summary>
    /// Opening About hides the options layout and header and restarts the credits scroll. The y = 0
    /// assignment lasts only until the next Update, which recomputes y from scrollStartY, so the
    /// scroll starts half the viewport height below. Example: a 600-tall viewport starts at -300
    /// and reaches 0 after 12 seconds at 25 units per second.
    /// </summary>
    public void Button_About()
    {
        // Layouts
        m_LayoutOptions.SetActive(false);
        m_LayoutAbout.SetActive(true);
        
        // Headers
        m_OptionsHeader.SetActive(false);
        m_AboutHeader.SetActive(true);

        Vector2 temp = scrollContent.anchoredPosition;
        temp.y = 0;
        scrollContent.anchoredPosition = temp;
        scrollStartTime = Time.time;

        float scrollContentHeight = scrollContent.parent.GetComponent<RectTransform>().rect.size.y;
        scrollStartY = -scrollContentHeight * 0.5f;
    }

    /// <summary>
    /// this function is called when the user presses the button that indicates they would
    /// like to enable/ disable sound effects.  Hides and displays different text and also
    /// tells the Audio Manager to update its sound effects setting.
    /// </summary>
    public void Button_SFX()
    {
        bool sfxOn = Singleton<AudioManager>.Instance.IsSFXEnabled();
        // The setting is inverted and written to AudioManager before repainting, so the widgets
        // show the new state, using the same colours as Setup.
        sfxOn = !sfxOn;
        Singleton<AudioManager>.Instance.SetSFXEnabled(sfxOn);
        if (sfxOn)
        {
            sfxIcon.color = ColorConstants.optionsBlue;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOn;
            sfxText.color = ColorConstants.optionsBlue;
        }
        else
        {
            sfxIcon.color = ColorConstants.optionsGrey;
            sfxText.text = ScriptLocalization.TXT_SCRIPTS_Options_SFXOff;
            sfxText.color = ColorConstants.optionsGrey;
        }
        sfxStrike.gameObject.SetActive(!sfxOn);  
    }

    /// <summary>
    /// this function is called when the user toggles the music option.  It hides and displays various
    /// text and also tell the Audio Manager to update its settings.
    /// </summary>
    public void  Button_Music()
    {
        bool musicOn = Singleton<AudioManager>.Instance.IsMusicEnabled();
        // The same read, invert, store and repaint order as Button_SFX, applied to music.
        musicOn = !musicOn;
        Singleton<AudioManager>.Instance.SetMusicEnabled(musicOn);
        if (musicOn)
        {
            musicIcon.color = ColorConstants.optionsBlue;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOn;
            musicText.color = ColorConstants.optionsBlue;
        }
        else
        {
            musicIcon.color = ColorConstants.optionsGrey;
            musicText.text = ScriptLocalization.TXT_SCRIPTS_Options_MusicOff;
            musicText.color = ColorConstants.optionsGrey;
        }
        musicStrike.gameObject.SetActive(!musicOn);
    }

    /// <summary>
    /// this function is called when the toggles the village guild chat option.  It will hide
    /// and display various text, store the setting and also tell the village that it has changed its state.
    /// </summary>
    public void Button_GuildChat()
    {
        int chatPref = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
        bool chatOn = chatPref > 0;
        chatOn = !chatOn;
        // The flag is stored as 0 or 1 under the same key Setup reads, so the choice survives the
        // next Setup.
        PlayerPrefs.SetInt("VILLAGEGUILDCHATENABLED", chatOn ? 1 : 0);

        if (chatOn)
        {
            guildChatIcon.color = ColorConstants.optionsBlue;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOn;
            guildChatText.color = ColorConstants.optionsBlue;
        }
        else
        {
            guildChatIcon.color = ColorConstants.optionsGrey;
            guildChatText.text = ScriptLocalization.TXT_SCRIPTS_Options_GuildChatOff;
            guildChatText.color = ColorConstants.optionsGrey;
        }
        guildChatStrike.gameObject.SetActive(!chatOn);

        // The preference is saved even when no VillageManager exists; only the live chat update is
        // skipped.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetChatActive(chatOn);
        }
    }

    /// <summary>
    /// this function is called when the user presses the button that says they would like to contact
    /// us.  It shows the support layout.
    /// </summary>
    public void Button_ContactCustomerSupport()
    {
        // ToggleOptions hides this layout again whenever the panel is switched.
        m_LayoutSupport.SetActive(true);
    }

    /// <summary>
    /// Called by UNITY button events for each of the familiar subject headers
    /// </summary>
    /// <param name="subject">
    /// subject
    /// </param>
    public void ButtonCSEmail(string subject)
    {
        // The subject gets a fixed feedback prefix plus the chosen subject, and the current user's
        // ID, name and level go into the body, so currentUser must be non-null.
        CSEmail("Dark Moon Feedback - " + subject,
            BlitzHelper.currentUser.ID,
            BlitzHelper.currentUser.GetUsername(),
            BlitzHelper.currentUser.GetLevel());
    }

    /// <summary>
    /// Create new email draft for Customer Support
    /// </summary>
    /// <param name="subject">
    /// subject
    /// </param>
    /// <param name="userID">
    /// playerID
    /// </param>
    /// <param name="username">
    /// username
    /// </param>
    /// <param name="level">
    /// level
    /// </param>
    public static void CSEmail(
        string subject, int userID, string username, int level)
    {
        string emailAddress = "contact@studio.example";
        // The body lists the user and device details, each ending in a line break, followed by an
        // empty Message section for the player to fill in.
        string message =
            "userID: " + userID +
            " \n\rname: " + username +
            " \n\rlevel: " + level +
            " \n\rversion: v." + Application.version +
            " \n\rplatform: " + Application.platform.ToString() +
            " \n\rmodel: " + SystemInfo.deviceModel +
            " \n\rgpu model: " + SystemInfo.graphicsDeviceName +
            " \n\ros: " + SystemInfo.operatingSystem +
            " \n\r\n\rMessage: \n\r\n\r";
        // Each part is escaped with Uri.EscapeDataString, so spaces, line breaks, & and ? in the
        // subject or body become percent codes and cannot split the query; for example a space
        // becomes %20 and a newline %0A.
        string URI = "mailto:" + Uri.EscapeDataString(emailAddress) +
            "?subject=" + Uri.EscapeDataString(subject)+
            "&body=" + Uri.EscapeDataString(message);
        Application.OpenURL(URI);
        Debug.Log("Customer Support\n" + URI);
    }

    public void Button_CancelFeedback()
    {
       
    }

    public void Button_SendFeedback()
    {
        string platform = Application.platform.ToString();
        string deviceModel = SystemInfo.deviceModel;
        string platformInfo = SystemInfo.operatingSystem;
    }

    public void Button_MelvaRio()
    {
        Application.OpenURL("https://www.studio.example/");
    }

    private void DisplayIdConflict()
    {
        // Yes calls AcceptIDConflict and No calls DeclineConflict, on yellow and red buttons.
        PopupManager.Instance().NewConfirmationPopup(
            ScriptLocalization.Text_Facebook_Id_Conflict_Title,
            ScriptLocalization.Text_Facebook_Id_Conflict_Desc,
            ScriptLocalization.TXT_UI_Generic_Yes,
            ScriptLocalization.TXT_UI_Generic_No, 
            new UnityAction(AcceptIDConflict),
            new UnityAction(DeclineConflict),
            ColorConstants.buttonYellow, ColorConstants.buttonRed);

        // The dialog comes from PopupManager, so the scene's account-conflict object is kept
        // hidden.
        m_AccountConflictPopup.SetActive(false);
    }
    
    private void DisplayConflict(string username, int level)
    {
        // With no current user, the message falls back to level 0 and a single-space name.
        int yourLevel = (BlitzHelper.currentUser == null) ? 0
            : BlitzHelper.currentUser.GetLevel();
        string yourUserName = (BlitzHelper.currentUser == null) ? " "
            : BlitzHelper.currentUser.GetUsername();
        // The server-supplied name is passed through GameUtil.DecodeNonAsciiString before display.
        string usernameConflict = GameUtil.DecodeNonAsciiString(username);
        // The format arguments run: other name, other level, own name, own level; for example
        // "Ann", 12, "Bo", 3.
        string messageString = string.Format(ScriptLocalization.TXT_SCRIPTS_AccountConflict_Description, usernameConflict, level, yourUserName, yourLevel);

        PopupManager.Instance().NewConfirmationPopup(
            ScriptLocalization.TXT_UI_AccountConflict_AccountFound,
            messageString,
            ScriptLocalization.TXT_UI_Generic_Yes,
            ScriptLocalization.TXT_UI_Generic_Cancel,
            new UnityAction(AcceptConflict),
            new UnityAction(DeclineConflict),
            ColorConstants.buttonYellow, ColorConstants.buttonRed);

        m_IDConflictPopup.SetActive(false);
    }

    public void AcceptConflict()
    {
        m_ConflictPopup.SetActive(false);
        // The override request uses the Facebook token still held from linking. Its callback
        // stores the returned account ID both in BlitzPlayerPrefs and in memory, then restarts the
        // game so that account loads.
        ServerManager.Instance.SendMSG_OverrideFB(
            AccessToken.CurrentAccessToken.UserId, (response) =>
        {
            BlitzPlayerPrefs.SetInt("userID", response.existingUser.id);
            BlitzHelper.currentUser.ID = response.existingUser.id;
            StartSceneManager.RestartGame();
        });
    }

    public void AcceptIDConflict()
    {
        m_ConflictPopup.SetActive(false);
        // Sends the same override request as AcceptConflict but keeps the current account, and
        // only shows the success popup when the reply arrives.
        ServerManager.Instance.SendMSG_OverrideFB(
            AccessToken.CurrentAccessToken.UserId, (response) =>
        {
            m_SuccessPopup.SetActive(true);
        });
    }

    public void DeclineConflict()
    {
        // No server message is sent, so the link is left as it was.
        m_ConflictPopup.SetActive(false);
    }

    public void CloseSuccess()
    {
        m_SuccessPopup.SetActive(false);
    }


    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null) {
        }
    }

    public void ToggleOptions(bool optionsOn)
    {
        // Activating this object while it is inactive triggers OnEnable and so Setup, refreshing
        // every widget.
        gameObject.SetActive(optionsOn);
        m_ProfileParent.SetActive(!optionsOn);
        m_ProfileHeader.SetActive(!optionsOn);

        // Dims the inactive tab's icon and text to 70% opacity, white at alpha 0.7.
        const float reducedAlpha = 0.7f;

        m_LayoutOptions.SetActive(optionsOn);
        m_OptionsHeader.SetActive(optionsOn);

        // About and Support are hidden on every switch, so reopening lands on the main options
        // view.
        m_LayoutAbout.SetActive(false);
        m_AboutHeader.SetActive(false);

        m_LayoutSupport.SetActive(false);
        
        if (optionsOn)
        {
            // The active tab overrides sorting at order 1 so it draws above the other tab, is
            // fully white and has its mask off. The inactive tab goes to order 0, is dimmed and
            // masked, and both icon scales are reset to 1.
            m_Tabs[0].m_Canvas.overrideSorting = true;
            m_Tabs[0].m_Canvas.sortingOrder = 1;
            m_Tabs[0].m_Icon.color = Color.white;
            m_Tabs[0].m_Txt.color = Color.white;
            m_Tabs[0].m_Mask.enabled = false;
            m_Tabs[1].m_Icon.rectTransform.localScale = new Vector3(1, 1, 1);

            m_Tabs[1].m_Canvas.overrideSorting = false;
            m_Tabs[1].m_Canvas.sortingOrder = 0;
            m_Tabs[1].m_Icon.color = new Color(1, 1, 1, reducedAlpha);
            m_Tabs[1].m_Txt.color = new Color(1, 1, 1, reducedAlpha);
            m_Tabs[1].m_Mask.enabled = true;
        }
        else
        {
            m_Tabs[1].m_Canvas.overrideSorting = true;
            m_Tabs[1].m_Canvas.sortingOrder = 1;
            m_Tabs[1].m_Icon.color = Color.white;
            m_Tabs[1].m_Txt.color = Color.white;
            m_Tabs[1].m_Mask.enabled = false;
            m_Tabs[0].m_Icon.rectTransform.localScale = new Vector3(1, 1, 1);

            m_Tabs[0].m_Canvas.overrideSorting = false;
            m_Tabs[0].m_Canvas.sortingOrder = 0;
            m_Tabs[0].m_Icon.color = new Color(1, 1, 1, reducedAlpha); 
            m_Tabs[0].m_Txt.color = new Color(1, 1, 1, reducedAlpha);
            m_Tabs[0].m_Mask.enabled = true;
        }
    }

    public void Button_LanguageSelect()
    {
        // The picker zooms open and each item is re-initialised with its index, which relies on
        // flagItems already holding one item per flag from LanguageSetup.
        ZoopAnimation.StartZoop(m_LanguageSelect, true, null);
        for (int i=0; i<VillageManager.Instance.languageFlags.Count; i++)
        {
            flagItems[i].Initialize(i);
        }
    }

    private void LanguageSetup()
    {
        // Builds only when the list is empty, so re-enabling the menu does not duplicate items.
        if (flagItems.Count < 1)
        {
            //Populate
            for (int i = 0; i < VillageManager.Instance.languageFlags.Count; i++)
            {
                GameObject item = Instantiate(m_LanguageItemPrefab);
                item.SetActive(true);
                // Passing false keeps local layout values rather than world position, so each item
                // lines up inside the list container.
                item.transform.SetParent(m_LanguageTransform, false);
                item.transform.localScale = Vector3.one;

                LanguageItem li = item.GetComponent<LanguageItem>();
                li.Initialize(i);
                // The label comes from languages[i], so languages needs at least as many entries
                // as languageFlags.
                li.languageText.text = VillageManager.Instance.languages[i];
                flagItems.Add(li);
            }
        }
    }

    public void Button_LanguageConfirm()
    {
        // The item ID indexes the localization language list, so its order must match the order of
        // VillageManager's lists. Choosing the current language just closes the picker; otherwise
        // a restart warning showing the chosen label is raised.
        if (LocalizationManager.GetAllLanguages(true)[LanguageItem.currentLanguageSelected.ID] == LocalizationManager.CurrentLanguage)
        {
            CancelLanguageChange();
        }
        else {
            PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_RestartRequired_Title,
                string.Format(ScriptLocalization.TXT_SCRIPTS_Options_LanguageChangeConfirm, LanguageItem.currentLanguageSelected.languageText.text),
                DoLanguageChange, CancelLanguageChange);
        }
    }

    void DoLanguageChange()
    {
        // The language is applied only if the chosen item carries a SetLanguage component, but the
        // game restarts either way so all text reloads.
        SetLanguage setLanguage = LanguageItem.currentLanguageSelected.GetComponent<SetLanguage>();
        if (setLanguage != null)
        {
            setLanguage._Language = LocalizationManager.GetAllLanguages(true)[LanguageItem.currentLanguageSelected.ID];
            setLanguage.ApplyLanguage();            
        }
        StartSceneManager.RestartGame();
    }

    public void CancelLanguageChange()
    {
        // Closes the picker with the reverse zoop animation and makes no language change.
        ZoopAnimation.StartZoop(m_LanguageSelect, false, null);
    }

    /// <summary>
    /// copy the users userID to the clipboard
    /// </summary>
    public void Button_CopyIDToClipboard()
    {        
        UniPasteBoard.SetClipBoardString(userID.text);
    }

    public void Button_PrivacyPolicy()
    {
        Application.OpenURL("https://www.studio.example/dark-moon-privacy-policy");
    }
}
