/*
 * Drives the guild screen: the guild header, a 3D titan drawn by a dedicated camera into a
 * RawImage, the titan's level and XP bars, a mixed feed of activity, chat and join requests,
 * donation progress toward the next chest, and a popup for acting on members. Setup hides the
 * data-driven widgets, fills them from any cached guild, then asks GuildManager for fresh data.
 * LoadGuildData and the titan load callback each set a flag, and Update waits for both before
 * fading the canvas in. PopulateChat walks GuildManager.ChatStack and hands each new entry to a
 * builder for its type, while Update polls for newer chat on a timer, keeps the feed scrolled down
 * and swaps the donation area for the chest button whenever a chest is pending. The rank, kick and
 * profile actions act on the static currentSelectedUserID, which is set when a feed item is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using Core;
using ServerObjects;
using System.Linq;
using static DB.CraftingDB;
using I2.Loc;
using Spine.Unity;

public class menu_Guild : GameMenu, IGameMenu
{
    /// <summary>
    /// Spawn is played by ActivateChestButton and despawn by PlayChestAnimation after a chest has
    /// been opened.
    /// </summary>
    public UIAnimationSequence gauntletChestDespawnAnimation;
    public UIAnimationSequence gauntletChestSpawnAnimation;
    public SkeletonGraphic chestSkeletonGraphic;
    public SkeletonGraphic buttonSkeletonGraphic;
    /// <summary>
    /// These burst graphics are enabled and restarted by DelayExplosion with an animation picked
    /// from the current titan.
    /// </summary>
    public SkeletonGraphic explosionGraphic;
    public SkeletonGraphic floorGraphic;

    public GuildMemberModify guildMemberModifyPrefab;
    /// <summary>
    /// The instance is created from guildMemberModifyPrefab in Setup under frameParent. Most click
    /// handlers close it with a zoop animation when it is showing.
    /// </summary>
    private GuildMemberModify guildMemberModify;

    /// <summary>
    /// Cached from the popup instance in Setup. The name text is overwritten in
    /// OnActivityLogClicked.
    /// </summary>
    private GameObject gmm_guildMemberModifyGO;
    private RectTransform gmm_guildMemberRect;
    private Text gmm_modifyNameText;

    /// <summary>
    /// Holds the activity rows built by PopulateActivityLogs, so that a later donation log can be
    /// merged into a matching row instead of adding a new one. Chat and join-request rows are not
    /// stored here.
    /// </summary>
    private List<GuildActivityLogItem> activityLogs = new List<GuildActivityLogItem>();

    public Transform frameParent;
    public Button gauntletChestButton;
    public GameObject donationArea;
    public GameObject titleBanner;
    public DonationsPopup donateTokenGO;

    public RectTransform rawImageRect;
    public RawImage rawImage;
    public CanvasGroup canvasGroup;

    public GuildActivityLogItem guildMessagePrefab;
    public GuildActivityLogItem guildJoinRequestPrefab;
    public GuildActivityLogItem guildChatMessagePrefab;
    public GuildActivityLogItem guildOwnChatMessagePrefab;
    public Transform activityLogTransform;
    public ScrollRect activityLogScrollRect;

    public Text titanName;
    public Text titanLevelText;
    public Text titanBonusText;
    public SpriteSwapper titanProperty;
    public Image titanBG;

    public GameObject leaderboardButton;
    public GameObject guildWarsButton;
    public GameObject borrowHeroesButton;

    /// <summary>
    /// Set from guildInfo.donationBonus in PopupateGuildInfo and handed to the donation popup in
    /// DonateTokenClick. It stays null until a guild with a bonus has been shown.
    /// </summary>
    private ServerObjects.DonationBonus m_DonationBonus;

    public SpriteSwapper guildFlag;
    public Text guildName;

    private TouchScreenKeyboard chatKeyboard;
    private string chatInput;
    /// <summary>
    /// Length cap applied each frame to the on-screen keyboard text: a 150-character entry is cut
    /// to its first 140 characters.
    /// </summary>
    private int chatCharacterLimit = 140;
    private float repeatTime = 5f;

    public GameObject titanChestCollectButton;
    /// <summary>
    /// Running donation XP shown on the progress bar. UpdatePointsBar either replaces it or adds to
    /// it.
    /// </summary>
    public int currentPoints;
    public Image progressBar;
    public Text progressText;
    public Text memberCountText;

    [SerializeField]
    private SpriteSwapper m_HeroImage;
    [SerializeField]
    private TooltipButton m_TT;

    #region Log Filter Vars
    /// <summary>
    /// The feed filter chosen by the filter buttons. New rows read it for their first visibility,
    /// and FilterActivityLog re-applies it to existing rows.
    /// </summary>
    private enum LogFilterState
    {
        ShowAll,
        OnlyChat,
        OnlyDonations
    }
    private LogFilterState filterState = LogFilterState.ShowAll;
    #endregion

    /// <summary>
    /// Normalized scroll value assigned whenever a row is added. Update then sets it to 0, which is
    /// the bottom of a Unity ScrollRect, once the content has grown.
    /// </summary>
    private float scrollBottomPosition = -0.2f;
    /// <summary>
    /// Highest chat msgNum shown so far. It is used both to skip messages already displayed and as
    /// the cursor passed to GetLatestChatMessages.
    /// </summary>
    private int lastChatMessageID = 0;
    /// <summary>
    /// Seconds since the last chat poll. Update resets it to 0 when it fires a poll, and
    /// SendChatMessage pushes it close to the threshold.
    /// </summary>
    private float chatUpdateTimer = 0f;
    public int lastEntryId;
    /// <summary>
    /// Raised by Setup and by every filter change, so that Update jumps to the bottom once the
    /// content is taller than the viewport.
    /// </summary>
    private bool needInitialScrollDown = true;

    /// <summary>
    /// Fill range for titanXPImage: progress from 0 to 1 within a level is remapped into 0.047 to
    /// 0.957 of the image fill, so an empty bar still shows startPoint.
    /// </summary>
    private float startPoint = 0.047f;
    private float endPoint = 0.957f;

    /// <summary>
    /// Flag for when we need still need to prep items for the preview/presentation part of the menu
    /// </summary>
    public bool m_RenderNotSetUp = true;

    public InputField input;
    public GameObject topGradient;
    public GameObject bottomGradient;
    #region GuildInfo
    /// <summary>
    /// Static, so every instance shares it. It holds the member the popup currently acts on and is
    /// read by the profile, promote, demote and kick handlers.
    /// </summary>
    public static int currentSelectedUserID;

    /// <summary>
    /// Compared against the donation count in PopulateActivityLogs. A log whose id equals the
    /// current user's ID is exempt from it.
    /// </summary>
    private static readonly int kMAX_DONATION_LOGS = 3;
    #endregion

    #region Titan Logic
    /// <summary>
    /// Background colour for each titan ID, applied in LoadTitan. An ID missing from this
    /// dictionary makes the lookup throw KeyNotFoundException.
    /// </summary>
    public Dictionary<int, string> titanBGColor = new Dictionary<int, string>
    {
        {295, "#2CB0FFFF" },
        {296, "#2A722AFF" },
        {297, "#633F00FF" },
        {298, "#3A2A79FF" },
        {299, "#974128FF" },
    };
    private int id = 295;
    /// <summary>
    /// ID of the titan model currently loaded. It is used to unload that model and to pick the
    /// level-up burst animation.
    /// </summary>
    public int currentTitanID;
    public Image titanXPImage;

    /// <summary>
    /// Together these mark the last ChatStack entry handled by PopulateChat, so that entries older
    /// than m_LastTimeStamp, or equal to m_LastID, are not built twice.
    /// </summary>
    private long m_LastTimeStamp = 0;
    private int m_LastID = 0;
    [Serializable]
    public class PositionData
    {
        public int id;
        public Vector3 pos;
        public Vector3 rot;
        public float size;

        public PositionData() { }
    }

    public PositionData[] titanValues;
    public PositionData[] cameraValues;

    /// <summary>
    /// Content height at the last auto-scroll. Any growth past it makes Update scroll to the bottom
    /// again.
    /// </summary>
    private float lastLogContentHeight = 0f;
    #endregion

    /// <summary>
    /// The loaded titan object, destroyed on reload and on close.
    /// </summary>
    private GameObject currentTitanGO;

    public int cachedDonationPoints;
    /// <summary>
    /// Flag to check if Guild Info (for data) of the menu has been loaded.
    /// </summary>
    private bool guildInfoLoaded = false;
    /// <summary>
    /// Flag to check if the 3D Model of the Titan in the menu has been loaded.
    /// </summary>
    private bool titanLoaded = false;
    /// <summary>
    /// Stored SOR of the Server when the player opens a new chest of XP. Used for when the player clicks on the new chest.
    /// </summary>
    private ServerObjects.ServerObj_Response currentResponse;

    /// <summary>
    /// Runs each time the menu opens, and its order matters. Alerts are cleared first and
    /// data-driven widgets are hidden so nothing stale shows. The member popup is built and its
    /// parts cached, cached guild data is shown, and only then is fresh data requested.
    /// m_RenderNotSetUp is raised so the next LateUpdate rebuilds the camera texture at the current
    /// layout size.
    /// </summary>
    public void Setup()
    {
        // When the menu is entered the guild gifts alert and the unread messages popup are no longer relavent
        AlertManager.Unnotify( (int)AlertManager.AlertType.NewGuildGift, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        AlertManager.Unnotify(
            AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE,
            AlertManager.AlertType.New,
            AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(
            AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE,
            AlertManager.AlertType.ActionAvailable,
            AlertManager.AlertCategory.GuildChatMessage);
        // Clear the guild chest alert in case the player goes here to donate tokens without opening the menu first
        AlertManager.Unnotify( (int)AlertManager.AlertType.GuildChestReady, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);

        m_RenderNotSetUp = true;

        // These widgets stay hidden until PopupateGuildInfo, SetGuildHeader and LoadTitan turn
        // them on with real values.
        input.gameObject.SetActive(false);
        gauntletChestButton.gameObject.SetActive(false);
        titanProperty.gameObject.SetActive(false);
        titanName.gameObject.SetActive(false);
        titanLevelText.gameObject.SetActive(false);
        titanBG.gameObject.SetActive(false);
        titanBonusText.gameObject.SetActive(false);
        guildName.gameObject.SetActive(false);
        guildFlag.gameObject.SetActive(false);
        progressBar.fillAmount = 0;
        progressText.text = string.Empty;

        // One popup instance is made per Setup call. Passing false to SetParent keeps its local
        // layout values instead of its world position.
        guildMemberModify = GameObject.Instantiate(guildMemberModifyPrefab);
        guildMemberModify.transform.SetParent(frameParent, false);
        guildMemberModify.gameObject.SetActive(false);

        gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
        gmm_guildMemberRect = guildMemberModify.m_RectTransform;
        gmm_modifyNameText = guildMemberModify.m_Playername;


        // Shows the last known data right away; LoadGuildData later overwrites it with the server
        // copy.
        if (BlitzHelper.currentUser.guild != null) {
            PopupateGuildInfo();
        }

        LoadGuildData();

        if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_EventTournament))
        {
            VillageManager.Instance.GetMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament).ReSetup();
        }

        UIDesaturater.SetDesaturated(guildWarsButton, true);
        UIDesaturater.SetDesaturated(borrowHeroesButton, true);

        needInitialScrollDown = true;
        // Don't unnoitfy the guild change alert until the guild menu is fully open.
        // Otherwise the short loading screen could clear the alert before the menu
        // opens which defeats the purpose.
        AlertManager.Get().ClearNotification(
            AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED,
            AlertManager.AlertType.New,
            AlertManager.AlertCategory.GuildJoined,
            true);
    }

    /// <summary>
    /// Runs after layout, so rawImageRect has its final size, and builds the texture once per
    /// m_RenderNotSetUp request. Example: a rect 600 units wide gives a 600x510 texture with a
    /// 24-bit depth buffer, since the height is 0.85 of the width.
    /// </summary>
    void LateUpdate()
    {
        if (m_RenderNotSetUp)
        {
            // Release it if it was already created, who cares about previous state of texture
            if (VillageManager.Instance.menuGuildCamera.targetTexture != null)
            {
                // Frees the previous texture's GPU memory before a new one replaces it on the
                // camera.
                VillageManager.Instance.menuGuildCamera.targetTexture.Release();
            }

            VillageManager.Instance.menuGuildCamera.targetTexture = new RenderTexture((int)rawImageRect.rect.width, (int)(rawImageRect.rect.width * 0.85f), 24);
            rawImage.texture = VillageManager.Instance.menuGuildCamera.targetTexture;

            VillageManager.Instance.SetGuildCamera(true);
            m_RenderNotSetUp = false;
        }
    }

    /// <summary>
    /// Expects the user to have a guild with guildInfo set. Passing true also rebuilds the titan
    /// level text, both XP bars and the model. The header and member count are refreshed in every
    /// case.
    /// </summary>
    public void RefreshGuildInfo(bool didTitanChange = false)
    {
        if (didTitanChange)
        {
            titanLevelText.text = "Lv " + BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl;
            UpdatePointsBar(BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl, BlitzHelper.currentUser.guild.guildInfo.currentTitanExp,false,true);
            SetTitanXPBar(BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl, BlitzHelper.currentUser.guild.guildInfo.currentTitanExp);
            LoadTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
        }

        SetGuildHeader(BlitzHelper.currentUser.guild.guildInfo.name, BlitzHelper.currentUser.guild.guildInfo.flag);
        SetMemberAndPointText(BlitzHelper.currentUser.guild.guildInfo.numMembers, GSProperties.ByIdAsInt("guild max members"), BlitzHelper.currentUser.guild.guildInfo.currentTitanExp);

    }

    #region Guild Info and API Response Handling
    /// <summary>
    /// Fills the menu from BlitzHelper.currentUser.guild. The caller must check that guild is
    /// non-null; a null guildInfo returns before anything changes.
    /// </summary>
    public void PopupateGuildInfo()
    {
        Guild guild = BlitzHelper.currentUser.guild;
        if (guild.guildInfo == null)
        {
            return;
        }
        SetGuildHeader(guild.guildInfo.name, guild.guildInfo.flag);
        SetMemberAndPointText(guild.guildInfo.numMembers, GSProperties.ByIdAsInt("guild max members"), guild.guildInfo.currentTitanExp);

        titanLevelText.text = "Lv " + guild.guildInfo.currentTitanLvl;

        // Absolute mode: currentTitanExp replaces currentPoints instead of being added to it.
        UpdatePointsBar(guild.guildInfo.currentTitanLvl, guild.guildInfo.currentTitanExp, false, true);
        
        SetTitanXPBar(guild.guildInfo.currentTitanLvl, guild.guildInfo.currentTitanExp);

        // Skips the unload and reload when the same titan is already shown, so refreshes do not
        // rebuild the model.
        if (currentTitanID != guild.guildInfo.guildTitanID)
        {
            LoadTitan(guild.guildInfo.guildTitanID);
        }

        // Also builds any ChatStack entries that have not been built yet.
        PopulateChat();

        if(guild.guildInfo.donationBonus != null) {
            m_DonationBonus = guild.guildInfo.donationBonus;
            GSCharacter character = GSCharacter.ByTokenID(m_DonationBonus.itemID);

            // When no character exists for the token, the hero image and tooltip keep their
            // previous content and an error is logged.
            if(character != null)
            {
                m_HeroImage.SetSprite(character.image);
                m_TT.SetCustomTooltipWithHeroToken(LocUtil.Localize("Text_ToolTip_Bonus_Title"), LocUtil.Localize("Text_ToolTip_Bonus_Desc", character.localizedName), character.id, null);
            } else{
                Debug.LogError($"Missing GSCharacter for itemID {m_DonationBonus.itemID}");
            }

        }
    }

    /// <summary>
    /// Requests guild info, members, chat, the activity log and gifts in one call. All the work
    /// happens in the callback, and a null response is ignored.
    /// </summary>
    public void LoadGuildData()
    {
        GuildManager.Instance.GetLocalGuildInfo(getActivityLog: true, getMembers: true, getChat: true, getGifts: true, (ServerObj_Response resp) =>
        {
            if (resp != null)
            {
                // Error code 6 is handled by dropping the local guild, switching to the guild hub
                // in Create mode and closing this menu.
                if (resp.errorCode == 6)
                {
                    BlitzHelper.currentUser.guild = null;
                    Debug.Log("Closing menu)Guild errorCode 6");
                    VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu_GuildHub menu) =>
                    {
                        menu.Setup(menu_GuildHub.GuildHubType.Create);
                    });
                    CloseMenu();
                }
                if (resp.success)
                {
                    Debug.Log("Received guild info response.\n"+resp.ToString());
                    if (resp.guildInfo != null)
                    {
                        // Guild info is applied before PopupateGuildInfo so that the UI reads the
                        // fresh values.
                        BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
                        // guildMembers is copied into a new list when the response carries one.
                        if (resp.guildMembers != null)
                        {
                            BlitzHelper.currentUser.guild.guildInfo.guildMembers = new System.Collections.Generic.List<GuildMemberEntry>(resp.guildMembers);
                        }
                        PopupateGuildInfo();
                    }
                    // The gifts alert is raised with the number of gifts in the response as its
                    // count.
                    if(resp.gGifts != null)
                    {
                        AlertManager.Notify((int)AlertManager.AlertType.NewGuildGift, resp.gGifts.Count, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
                    }
                    if (resp.guildMembers != null)
                    {
                        BlitzHelper.currentUser.guild.SetMembers(resp.guildMembers);
                    }

                    PopulateChat();

                    // A successful response with no guild info closes the menu. Otherwise the
                    // guild ID is stored under LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION.
                    if (resp.guildInfo == null)
                    {
                        CloseMenu();
                    }
                    else
                    {
                        BlitzPlayerPrefs.SetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, resp.guildInfo.guildID);
                    }

                    GuildManager.Instance.SetLeadershipTransfer(resp.leadershipTransferAvailable);
                    // This is one half of the condition Update waits on before revealing the menu;
                    // the other half is titanLoaded.
                    guildInfoLoaded = true;
                } else
                {
                    Debug.LogError("GetGuildInfo failed response false");
                }
            }
        });
    }
    #endregion

    /// <summary>
    /// Rebuilds the camera texture after the frame ends, using the rect's full height instead of
    /// the 0.85 ratio used in LateUpdate.
    /// </summary>
    private IEnumerator WaitAFrame()
    {
        yield return new WaitForEndOfFrame();

        // Release it if it was already created, who cares about previous state of texture
        if (VillageManager.Instance.menuGuildCamera.targetTexture != null)
        {
            VillageManager.Instance.menuGuildCamera.targetTexture.Release();
        }

        VillageManager.Instance.menuGuildCamera.targetTexture = new RenderTexture((int)rawImageRect.rect.width, (int)rawImageRect.rect.height, 24);
        rawImage.texture = VillageManager.Instance.menuGuildCamera.targetTexture;

        VillageManager.Instance.SetGuildCamera(true);
    }


    /// <summary>
    /// The old model is unloaded under the previous currentTitanID before that field is
    /// overwritten; swapping these steps would unload the new ID instead. The camera is placed from
    /// cameraValues, and the model is loaded at the titanValues local pose with scale 1. The loaded
    /// object is moved to the character layer for the guild camera. id must be a key of
    /// titanBGColor.
    /// </summary>
    public void LoadTitan(int id)
    {
        MenuModelLoader.Unload3DModel(currentTitanID);

        currentTitanID = id;

        if (currentTitanGO != null)
        {
            Destroy(currentTitanGO);
        }

        float scale = 1f;

        PositionData pos = titanValues.Where(x => x.id == id).FirstOrDefault();
        PositionData cameraPos = cameraValues.Where(x => x.id == id).FirstOrDefault();

        VillageManager.Instance.menuGuildCamera.transform.position = cameraPos.pos;
        VillageManager.Instance.menuGuildCamera.transform.rotation = Quaternion.Euler(cameraPos.rot);
        VillageManager.Instance.menuGuildCamera.orthographicSize = cameraPos.size;

        if (pos != null)
        {
            MenuModelLoader.Load3DModel(id // id
                                       , null // animations
                                       , pos.pos // localPos
                                       , Quaternion.Euler(pos.rot) // localRot
                                       , scale // scale
                                       , VillageManager.Instance.menuGuildCamera // destCamera
                                       , gameObject
                                       , go =>
                                       {
                                           // Set even when go is null, so a failed load still lets
                                           // Update reveal the menu.
                                           titanLoaded = true;

                                           if (go)
                                           {
                                               Util.SetLayer(go, LayerMask.NameToLayer("character layer"));
                                               currentTitanGO = go;
                                               go.transform.localScale = new Vector3(scale, scale, scale);
                                           }
                                       }, false);
        } else
        {
            Debug.LogError("LoadTitan position data not found!");
        }

        // The affinity icon, its tooltip, the name and the bonus text are filled only when the
        // guild resolves a Titan object.
        if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.Titan != null)
        {
            Debug.Log("Refreshing Titan Data on Menu_Guild");

            titanProperty.gameObject.SetActive(true);
            titanName.gameObject.SetActive(true);
            titanLevelText.gameObject.SetActive(true);
            titanBonusText.gameObject.SetActive(true);

            SetTitanBonusText(titanBonusText, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);
            
            if (titanProperty != null)
            {
                titanProperty.SetSprite(BlitzHelper.currentUser.guild.Titan.affinityImage);
                titanProperty.gameObject.AddComponent<TooltipButton>().SetTooltip(BlitzHelper.currentUser.guild.Titan.affinity);
            }

            if (titanName != null)
            {
                titanName.text = BlitzHelper.currentUser.guild.Titan.localizedDisplayName.ToUpper();
            }
        }
        titanBG.gameObject.SetActive(true);
        titanBG.color = ColorConstants.FromHex(titanBGColor[id]);

    }

    /// <summary>
    /// Each frame it handles the menu reveal, the native keyboard, chat polling, auto-scroll, the
    /// scroll gradients and the swap between chest and donation area.
    /// </summary>
    void Update()
    {
        // Once the titan is loaded, and the guild info is loaded, start showing the Menu's Canvas Group
        if (VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildGods))
        {
            // Kept transparent while the guild gods menu is open on top.
            canvasGroup.alpha = 0f;
        }
        else if (titanLoaded && guildInfoLoaded)
        {
            LoadingManager.Instance.HideSmallLoad();
            canvasGroup.alpha = 1f;
        }

        if (chatKeyboard != null)
        {
            // A finished, uncancelled keyboard sends its text once. Clearing chatKeyboard stops
            // the same text from being sent again on the next frame.
            if( chatKeyboard.done && !chatKeyboard.wasCanceled )
            {
                string chatText = TrimLineBreaks(chatKeyboard.text);
                SendChatMessage(chatText);
                chatKeyboard = null;
            } else if (chatKeyboard.active )
            {
                if( chatKeyboard.text.Length > chatCharacterLimit  ) {

                    chatKeyboard.text = chatKeyboard.text.Substring(0, chatCharacterLimit);
                }
            }
        }

        // Example: with guildChatUpdateTime at 10, a poll fires on the first frame past 10 seconds
        // and asks for messages after lastChatMessageID. Its reply is turned into rows by
        // PopulateChat.
        chatUpdateTimer += Time.deltaTime;
        if(chatUpdateTimer > BlitzHelper.currentUser.guildChatUpdateTime )
        {
            chatUpdateTimer = 0f;
            GuildManager.Instance.GetLatestChatMessages(lastChatMessageID, (ServerObj_Response resp) =>
            {
                PopulateChat();
            } );
        }

        // Scrolls to the bottom on the first fill, but only once the content overflows the
        // viewport, and again whenever the content has grown since the last scroll. The new height
        // becomes the baseline.
        if ((needInitialScrollDown && activityLogScrollRect.content.rect.height > activityLogScrollRect.viewport.rect.height) || activityLogScrollRect.content.rect.height > lastLogContentHeight)
        {
            activityLogScrollRect.verticalNormalizedPosition = 0;
            needInitialScrollDown = false;
            lastLogContentHeight = activityLogScrollRect.content.rect.height;
        }

        // A normalized value of 1 is the top. Near the top the top gradient hides, near the bottom
        // the bottom one hides, and in between both show.
        if (activityLogScrollRect.verticalNormalizedPosition > 0.95f)
        {
            topGradient.SetActive(false);
        }
        else if (activityLogScrollRect.verticalNormalizedPosition < 0.05f)
        {
            bottomGradient.SetActive(false);
        }
        else
        {
            topGradient.SetActive(true);
            bottomGradient.SetActive(true);
        }

        // While a chest is pending, the chest button is shown and the donation area hidden. Both
        // are checked every frame.
        if(GuildManager.Instance.NextChest != null)
        {
            SetChestReadyToOpen();
        }
        else
        {
            donationArea.SetActive(true);
        }
    }

    /// <summary>
    /// Removes only leading and trailing newline and carriage-return characters; line breaks inside
    /// the text stay.
    /// </summary>
    string TrimLineBreaks( string raw )
    {
        return raw.Trim( new char[] { '\n', '\r' } );
    }

    void SetChestReadyToOpen()
    {
        ActivateChestButton();
        donationArea.SetActive(false);
    }

    /// <summary>
    /// Each widget is shown and filled only if it is assigned. flagId is turned into a sprite by
    /// VillageManager.GetGuildFlag.
    /// </summary>
    public void SetGuildHeader( string name, int flagId )
    {
        if ( guildName != null )
        {
            guildName.gameObject.SetActive(true);
            guildName.text = name;
        }

        if ( guildFlag != null )
        {
            guildFlag.gameObject.SetActive(true);
            guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(flagId));
        }
    }

    #region Populate Chat
    /// <summary>
    /// Builds a feed row for each ChatStack entry not yet handled. An entry passes when its id
    /// differs from m_LastID and its timestamp is not older than m_LastTimeStamp, so a later call
    /// adds only entries that arrived since. Example: after handling id 40 at ts 1000, an entry
    /// with id 41 at ts 1000 is built, while id 40, or any entry at ts 999, is skipped.
    /// </summary>
    void PopulateChat()
    {
        foreach( var entry in GuildManager.Instance.ChatStack )
        {
            if ( m_LastID != entry.m_id && entry.m_ts >= m_LastTimeStamp)
            {
                switch ( entry.m_ChatType)
                {
                    case ChatType.activity:

                        PopulateActivityLogs( GuildManager.Instance.GetLog( entry.m_id) );
                        m_LastTimeStamp = entry.m_ts;
                        m_LastID = entry.m_id;

                        break;
                    case ChatType.join_request:

                        PopulateJoinRequests( GuildManager.Instance.GetRequests( entry.m_id) );
                        m_LastTimeStamp = entry.m_ts;
                        m_LastID = entry.m_id;
                        break;
                    case ChatType.message:

                        PopulateChatMessages(GuildManager.Instance.GetMessage( entry.m_id) );
                        m_LastTimeStamp = entry.m_ts;
                        m_LastID = entry.m_id;
                        break;
                }

                // Every time a chat message is populated, remember the latest timestamp.
                // Once the player opens this menu the message has been seen.
                BlitzPlayerPrefs.SetString("LastSeenChat", entry.m_ts.ToString());

            }
        }
    }

    /// <summary>
    /// A donation log that matches an existing row is merged into it and creates no new row.
    /// Otherwise a row is built under activityLogTransform. It is shown under ShowAll, or under
    /// OnlyDonations when it is a donation, and hidden under OnlyChat.
    /// </summary>
    void PopulateActivityLogs( GuildActivityLog log)
    {
        int numDonationLogs = 0;

        if ( CombineDonationLogs(log))
        {
            return;
        }

        if (log.activityType == (int)GuildActivityLog.ActivityLogType.Donate)
        {
            numDonationLogs++;
            
            if ( numDonationLogs > kMAX_DONATION_LOGS && log.id != BlitzHelper.currentUser.ID)
            {
                return;
            }
        }
        GuildActivityLogItem logItem = Instantiate(guildMessagePrefab);
        logItem.gameObject.transform.SetParent(activityLogTransform, false);
        logItem.gameObject.transform.localScale = Vector3.one;
        if (filterState == LogFilterState.ShowAll ||
            filterState == LogFilterState.OnlyDonations && log.activityType == (int)GuildActivityLog.ActivityLogType.Donate)
        {
            logItem.gameObject.SetActive(true);
        }
        else
        {
            logItem.gameObject.SetActive(false);
        }

        logItem.Initialize(log);
        logItem.clickCallback = OnActivityLogClicked;
        activityLogs.Add(logItem);
        lastEntryId = log.id;
        if (activityLogScrollRect != null)
        {
            activityLogScrollRect.verticalNormalizedPosition = scrollBottomPosition;
        }

        // For a titan level-up log, val1 holds the titan ID and val2 the level; a value that fails
        // to parse becomes 0. Only a higher level for the guild's current titan is applied, so an
        // older log cannot lower it. Example: at level 4, a log with "296" and "5" for titan 296
        // raises the level to 5 and refreshes the level text and bonus.
        if (log.activityType == (int)GuildActivityLog.ActivityLogType.LevelTitan)
        {

            Debug.Log("TITAN_LEVELUP");
            int lv = 0;
            int.TryParse(log.val2, out lv);
            int ti = 0;
            int.TryParse(log.val1, out ti);
            if (ti == BlitzHelper.currentUser.guild.guildInfo.guildTitanID)
            {
                Debug.Log("lev = " + lv + " titan_id = " + ti);
                if (lv > BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl)
                {
                    Debug.Log("The titan Levelled, update stats n shit");
                    BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl = lv;

                    titanLevelText.text = "Lv " + lv;

                    SetTitanBonusText(titanBonusText, ti, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);
                }
            }
        }
    }

    /// <summary>
    /// Asks each stored activity row, in creation order, whether the log matches. The first row
    /// that matches absorbs the log and true is returned.
    /// </summary>
    bool CombineDonationLogs(GuildActivityLog log)
    {

        foreach (var item in activityLogs)
        {
            if (item.IsDonationMatch(log))
            {
                item.CombineDonationLog(log);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Join requests show only under ShowAll. They are not added to activityLogs, so they take no
    /// part in donation merging.
    /// </summary>
    void PopulateJoinRequests( JoinRequest request )
    {
        GuildActivityLogItem logItem = Instantiate(guildJoinRequestPrefab);
        logItem.gameObject.transform.SetParent(activityLogTransform, false);
        logItem.gameObject.transform.localScale = Vector3.one;
        logItem.gameObject.SetActive(filterState == LogFilterState.ShowAll);
        logItem.Initialize(request);
        logItem.clickCallback = OnActivityLogClicked;

        if ( activityLogScrollRect != null)
        {
            activityLogScrollRect.verticalNormalizedPosition = scrollBottomPosition;
        }
    }

    /// <summary>
    /// A message is shown only when its msgNum is above lastChatMessageID, so a repeated or older
    /// message adds no row. The player's own messages use a separate prefab. The read marker is
    /// written even for skipped messages, and a negative msgNum is stored as 0.
    /// </summary>
    void PopulateChatMessages( GuildChatMessage message )
    {
        int lastMsgNum = 0;

        lastMsgNum = Math.Max( lastMsgNum, message.msgNum);
        if ( message.msgNum > lastChatMessageID )
        {
            GuildActivityLogItem logItem = null;

            if (message.userID == BlitzHelper.currentUser.ID)
            {
                logItem = Instantiate(guildOwnChatMessagePrefab);
            }
            else
            {
                logItem = Instantiate(guildChatMessagePrefab);
            }
            if (logItem != null)
            {
                logItem.gameObject.transform.SetParent(activityLogTransform, false);
                logItem.gameObject.transform.localScale = Vector3.one;
                logItem.Initialize(message);
                logItem.clickCallback = OnActivityLogClicked;
                lastChatMessageID = Mathf.Max(message.msgNum, lastChatMessageID);
                if (activityLogScrollRect != null)
                {
                    activityLogScrollRect.verticalNormalizedPosition = scrollBottomPosition;
                }
                // Chat rows stay visible under ShowAll and OnlyChat.
                logItem.gameObject.SetActive(filterState != LogFilterState.OnlyDonations);
            }
        }

        BlitzPlayerPrefs.SetInt("LastGuildMessageRead", lastMsgNum);
    }
    #endregion

    /// <summary>
    /// Raises again the alerts that Setup cleared when gifts or chests are still waiting. It then
    /// frees the render texture and the titan object before the base close runs.
    /// </summary>
    public override void CloseMenu()
    {
        //If you haven't opened gauntlet chest, the alert needs to be set again
        if(BlitzHelper.currentUser.GuildGiftsCount() > 0)
        {
            // Unnotify followed by Notify makes the alert carry the current gift count.
            AlertManager.Unnotify((int)AlertManager.AlertType.NewGuildGift, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
            AlertManager.Notify((int)AlertManager.AlertType.NewGuildGift, BlitzHelper.currentUser.GuildGiftsCount(), AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        }
        if( GuildManager.Instance.ChestCount > 0)
        {
            AlertManager.Notify((int)AlertManager.AlertType.GuildChestReady, GuildManager.Instance.ChestCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);
        }

        if (VillageManager.Instance.menuGuildCamera.targetTexture != null)
        {
            VillageManager.Instance.menuGuildCamera.targetTexture.Release();
        }

        if (currentTitanGO != null)
        {
            Destroy(currentTitanGO);
        }

        base.CloseMenu();
    }

    /// <summary>
    /// Like the other navigation handlers, it first closes the member popup if it is open.
    /// </summary>
    public void MembersClick()
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, (menu_GuildMembers menu) =>
        {
            menu.Setup(BlitzHelper.currentUser.guild);
        });
    }

    public void SearchClick()
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu_GuildHub menu) =>
        {
            menu.Setup(menu_GuildHub.GuildHubType.Search);
        });
    }

    /// <summary>
    /// The donation popup receives m_DonationBonus, which stays null until guild info carrying a
    /// bonus has been shown.
    /// </summary>
    public void DonateTokenClick()
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
        donateTokenGO.Init(m_DonationBonus);
    }

    public void DonateTokenClose()
    {
        donateTokenGO.Close();
    }

    /// <summary>
    /// Tears down the 3D side: the titan object is destroyed, its model is unloaded by
    /// currentTitanID and the guild camera is switched off.
    /// </summary>
    public override void OnMenuClose()
    {
        base.OnMenuClose();

        if (currentTitanGO != null)
        {
            Destroy(currentTitanGO);
        }

        MenuModelLoader.Unload3DModel(currentTitanID);
        VillageManager.Instance.SetGuildCamera(false);
    }

    /// <summary>
    /// Rewards are looked up for the current titan and level; nothing opens when the lookup returns
    /// null.
    /// </summary>
    public void OpenRewardToolTip()
    {
        List<QuantityChanceItem> qciList = GSGuildTitanReward.GetRewardQuantityChanceItemsForTitan( BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);

        if( qciList != null)
        {
            RewardTooltip.Get().OpenTooltip( qciList);
        }
    }

    /// <summary>
    /// Input is blocked while the chest request is in flight. On success the response is kept in
    /// currentResponse for the reward sequence, and the despawn animation and fade start. In both
    /// outcomes the donation area returns and the blocker is lifted.
    /// </summary>
    public void TitanChestCollectButton()
    {
        if ( GuildManager.Instance.NextChest != null)
		{
			LoadingManager.Instance.EnableInputBlocker ();
            GuildManager.Instance.OpenChest(GuildManager.Instance.NextChest.titanExp, GuildManager.Instance.NextChest.titanID, delegate (ServerObj_Response resp) {

                if ( resp.success )
                {
                    currentResponse = resp;
                    PlayChestAnimation();

                    AnalyticsManager.Instance.GuildRewardCollected( BlitzHelper.currentUser.guild.guildInfo);
                }
				else
				{
					Debug.LogError ("No Chest Items!");
				}

                donationArea.SetActive(true);
                LoadingManager.Instance.DisableInputBlocker ();
            });
        }
    }

    void PlayChestAnimation()
    {
        gauntletChestDespawnAnimation.Play();

        StartCoroutine(FadeOutChest());

    }
    /// <summary>
    /// Lowers the chest alpha by 0.15 every 0.1 seconds while keeping its RGB, going 1, 0.85 and so
    /// on down to about 0.1. It stops once alpha falls below 0, about 0.7 seconds in all. The
    /// reward sequence callback sets alpha back to 1.
    /// </summary>
    public IEnumerator FadeOutChest()
    {
        float alpha = 1f;
        float r = chestSkeletonGraphic.color.r;
        float g = chestSkeletonGraphic.color.g;
        float b = chestSkeletonGraphic.color.b;
        while ( alpha >= 0)
        {
            chestSkeletonGraphic.color = new Color(r, g, b, alpha);
            alpha -= 0.15f;
            yield return new WaitForSeconds(0.1f);
        }
        yield return null;
    }

    /// <summary>
    /// Opens the reward sequence with the response stored by TitanChestCollectButton. When the
    /// sequence finishes, the chest is consumed, the button is hidden and both chest skeletons go
    /// back to their setup pose, so the next chest starts from idle.
    /// </summary>
    public void InitializeRewardsSequenceEvent() // This is passed to event on the spine UI animation
    {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence ,(RewardSequenceScreen menu) =>
        {
            menu.Setup(currentResponse, RewardSequenceScreen.Skintype.Treasure, () =>
            {
                gauntletChestButton.gameObject.SetActive(false);
                GuildManager.Instance.ConsumeChest();
                currentResponse = null;
                chestSkeletonGraphic.Skeleton.SetToSetupPose();

                buttonSkeletonGraphic.startingAnimation = "Idle";
                buttonSkeletonGraphic.startingLoop = true;
                buttonSkeletonGraphic.Skeleton.SetToSetupPose();

                chestSkeletonGraphic.color = new Color(chestSkeletonGraphic.color.r, chestSkeletonGraphic.color.g, chestSkeletonGraphic.color.b, 1);          
            });
        });
    }

    /// <summary>
    /// Opens the native keyboard seeded with chatInput. Update reads the text and sends it once the
    /// keyboard closes.
    /// </summary>
    public void OnChatClicked()
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
        
        chatKeyboard = TouchScreenKeyboard.Open( chatInput, TouchScreenKeyboardType.Default );
    }

    #region Activity Log Handling
    /// <summary>
    /// With enable true, the popup opens at the clicked position for memberID: guild members get
    /// the profile, rank and kick callbacks, anyone else only the profile one. With enable false it
    /// only closes an open popup. The player's own name comes from the login data, decoded; other
    /// names are shown as passed.
    /// </summary>
    public void OnActivityLogClicked(Vector3 position, int memberID, string name, bool enable)
    {
        if (enable)
        {
            currentSelectedUserID = memberID;

            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(memberID);
            if (member != null)
            {
                guildMemberModify.InitializeGuildMember(member, OnProfileClicked, OnDemote, OnKick, OnPromote);
            }
            else
            {
                guildMemberModify.InitializeNonMember(OnProfileClicked);
            }

            guildMemberModify.SetPosition(position);

            ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);

            if (gmm_modifyNameText != null)
            {
                // If this is ur state => set up th name from runtime login    
                if ( memberID == BlitzHelper.currentUser.ID )
                {                    
                    gmm_modifyNameText.text = GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername());
                }
                else
                {
                    gmm_modifyNameText.text = name;
                }
            }
        }
        else
        {
            if (guildMemberModify.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Uses the user stored by the last OnActivityLogClicked.
    /// </summary>
    public void OnProfileClicked()
    {
        ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        VillageManager.Instance.OpenPlayerProfile(currentSelectedUserID);
    }

    /// <summary>
    /// Disables the confirm button while the request is pending. Ranks compare as enum values, and
    /// the chosen rank must be strictly lower than the acting player's; otherwise a popup explains
    /// why and the button is enabled again. On success the local member rank is updated, and the
    /// promote button stays only if the next higher rank would still be below the actor's. The
    /// member's chat rows then get the new rank label.
    /// </summary>
    public void OnPromote()
    {
        Button promoteConfirmButton = guildMemberModify.promoteButton.GetComponentInChildren<Button>();

        if (promoteConfirmButton != null)
        {
            promoteConfirmButton.interactable = false;
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember promotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && promotingMember != null)
        {
            GuildRank promotionRank = guildMemberModify.GetSelectedRank();
            if (promotionRank >= promotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank);

                if (promoteConfirmButton != null)
                {
                    promoteConfirmButton.interactable = true;
                }

                return;
            }

            guildMemberModify.CloseRankSelector();

            GuildManager.Instance.AdjustRank(member.PlayerID, (int)promotionRank, delegate (ServerObj_Response response)
            {
                if (response.success)
                {
                    if (promoteConfirmButton != null)
                    {
                        promoteConfirmButton.interactable = true;
                    }

                    GuildRank prevRank = member.MemberRank;
                    member.MemberRank = promotionRank;
                    promotionRank = Guild.GetNextHigherRank(member.MemberRank);
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive(promotionRank < promotingMember.MemberRank);

                    AnalyticsManager.Instance.GuildManagement(member.PlayerID, (int)prevRank, (int)member.MemberRank);

                    UpdateRankOnAllChatMessages(member.PlayerID);
                }

            });
        }
    }

    /// <summary>
    /// Follows the same flow as OnPromote, but checks the target's current rank: a target at or
    /// above the acting player's rank cannot be demoted. The new rank comes from the rank selector.
    /// Afterwards the demote button hides at Goblin and the promote button hides at GuildLeader.
    /// </summary>
    public void OnDemote()
    {
        Button demoteConfirmButton = guildMemberModify.demoteButton.GetComponentInChildren<Button>();

        if (demoteConfirmButton != null)
        {
            demoteConfirmButton.interactable = false;
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember promotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && promotingMember != null)
        {
            GuildRank demotionRank = guildMemberModify.GetSelectedRank();
            if (member.MemberRank >= promotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank);

                if (demoteConfirmButton != null)
                {
                    demoteConfirmButton.interactable = true;
                }

                return;
            }

            guildMemberModify.CloseRankSelector();

            GuildManager.Instance.AdjustRank(member.PlayerID, (int)demotionRank, delegate (ServerObj_Response response)
            {
                if (response.success)
                {
                    if (demoteConfirmButton != null)
                    {
                        demoteConfirmButton.interactable = true;
                    }
                    
                    GuildRank prevRank = member.MemberRank;
                    member.MemberRank = demotionRank;
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive(member.MemberRank != GuildRank.GuildLeader);

                    AnalyticsManager.Instance.GuildManagement(member.PlayerID, (int)prevRank, (int)member.MemberRank);

                    UpdateRankOnAllChatMessages(member.PlayerID);
                }

            });
        }
    }

    /// <summary>
    /// Kicking needs the target to rank below the acting player, plus a confirmation popup;
    /// cancelling enables the button again. On success all three action buttons hide and the member
    /// is removed from the local guild. Analytics record the change with 0 as the new rank.
    /// </summary>
    public void OnKick()
    {
        Button kickConfirmButton = guildMemberModify.kickButton.GetComponentInChildren<Button>();

        if (kickConfirmButton != null)
        {
            kickConfirmButton.interactable = false;
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember kickingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if (member != null && kickingMember != null)
        {
            // Computed before the confirmation and applied to the local member object after a
            // successful kick.
            GuildRank demotionRank = Guild.GetNextLowerRank(member.MemberRank);
            // Can't kick people higher or equal to your rank
            if (member.MemberRank >= kickingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKick, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKickHigherRank);

                if (kickConfirmButton != null)
                {
                    kickConfirmButton.interactable = true;
                }

                return;
            }

            PopupManager.Instance().NewConfirmationPopup(ScriptLocalization.TXT_UI_GuildMenu_KickMember.ToUpper(), string.Format(ScriptLocalization.TXT_UI_GuildMenu_KickMemberConfirmation, GetSafeName(member.Username)),
                ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(), ScriptLocalization.TXT_UI_Generic_OKAY.ToUpper(), () =>
                {
                    if (kickConfirmButton != null)
                    {
                        kickConfirmButton.interactable = true;
                    }
                }, () =>
                {
                    GuildManager.Instance.KickMember(member.PlayerID, delegate (ServerObj_Response response)
                    {
                        if (response.success)
                        {
                            if (kickConfirmButton != null)
                            {
                                guildMemberModify.kickButton.SetActive(false);
                            }
                            guildMemberModify.promoteButton.SetActive(false);
                            guildMemberModify.demoteButton.SetActive(false);

                            GuildRank prevRank = member.MemberRank;
                            member.MemberRank = demotionRank;

                            BlitzHelper.currentUser.guild.RemoveGuildMemberByID(member.PlayerID);

                            AnalyticsManager.Instance.GuildManagement(member.PlayerID, (int)prevRank, 0);
                        }

                    });
                }, ColorConstants.buttonRed, ColorConstants.buttonYellow);
        }
    }

    /// <summary>
    /// Gives every chat row from memberID, inactive rows included, the member's current rank label.
    /// The member must still be in the local guild list.
    /// </summary>
    void UpdateRankOnAllChatMessages(int memberID)
    {
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(memberID);
        string rankText = GetRankStringForRank(member.MemberRank);

        var existingMessages = GetComponentsInChildren<GuildActivityLogItem>(true);
        for (int i = 0; i < existingMessages.Length; i++)
        {
            if (existingMessages[i].Itemtype == GuildActivityLogItem.GuildLogItemType.Chat && existingMessages[i].GetUserID() == memberID)
            {
                existingMessages[i].messagePlayerRankText.text = rankText;
            }
        }
    }
    #endregion

    #region Chat Handling
    /// <summary>
    /// On success the poll timer is set one second short of the threshold, so the sent message
    /// comes back with a poll about a second later. Example: with a 10-second interval the timer
    /// becomes 9.
    /// </summary>
    public void SendChatMessage(string chatText)
    {
        GuildManager.Instance.SendChatMessage(chatText, delegate (ServerObj_Response resp)
        {
            if (resp.success)
            {
                chatUpdateTimer = BlitzHelper.currentUser.guildChatUpdateTime - 1f;
            }
        });

    }
    #endregion

    /// <summary>
    /// currentPoints is replaced in absolute mode, or increased otherwise, and then placed within
    /// its chest segment. Example, with exp_required 0 at level 1 and 200 points per chest: 650
    /// points gives a floor of 600 and a ceiling of 800, so the bar fills to 0.25 and reads
    /// "50/200". titanLevel and levelledUp do not affect the result.
    /// </summary>
    public void UpdatePointsBar(int titanLevel, int pointsToAdd,bool levelledUp=false, bool useAbsoluteValue = false )
    {
        if (useAbsoluteValue)
        {
            currentPoints = pointsToAdd;
        }
        else
        {
            currentPoints += (pointsToAdd);
        }


        float xpRequiredPerChest = GetDonationXPCeiling(currentPoints);
        float xpOfCurrentChest = GetDonationXPFloor(currentPoints);
        float percent = (currentPoints - xpOfCurrentChest) / (xpRequiredPerChest - xpOfCurrentChest);
        progressBar.fillAmount = percent;
        progressText.text = (currentPoints-xpOfCurrentChest).ToString() + "/" + (xpRequiredPerChest - xpOfCurrentChest).ToString();
    }

    /// <summary>
    /// Writes the member count wrapped in a rich-text color tag, then "/" and the maximum. For 12
    /// of 30, the 12 is coloured and "/30" follows. points does not change the text.
    /// </summary>
    public void SetMemberAndPointText(int memberCount , int memberMax, int points)
    {
        string memberString = "<color=#04e0b9>" + memberCount + "</color>" + "/" + memberMax;

        if (memberCountText != null)
            memberCountText.text = memberString;
    }

    #region Activity Filter
    public void ClickAllFilter()
    {
        FilterActivityLog(false, false);
    }

    public void ClickChatOnly()
    {
        FilterActivityLog(false, true);
    }

    public void ClickDonationsOnly()
    {
        FilterActivityLog(true, false);
    }

    /// <summary>
    /// Stores the new state for future rows and applies it again to every existing row, inactive
    /// ones included. References equal to the row prefabs are skipped. onlyDonations takes
    /// precedence when both flags are true. needInitialScrollDown is raised so Update scrolls to
    /// the bottom of the filtered list.
    /// </summary>
    void FilterActivityLog(bool onlyDonations, bool onlyChat)
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        if (onlyDonations)
        {
            filterState = LogFilterState.OnlyDonations;
        } else if (onlyChat)
        {
            filterState = LogFilterState.OnlyChat;
        } else
        {
            filterState = LogFilterState.ShowAll;
        }

        var existingLogItems = GetComponentsInChildren<GuildActivityLogItem>(true);
        if (existingLogItems != null)
        {
            for (int i = 0; i < existingLogItems.Length; i++)
            {
                if (existingLogItems[i] == guildMessagePrefab || existingLogItems[i] == guildJoinRequestPrefab || existingLogItems[i] == guildChatMessagePrefab || existingLogItems[i] == guildOwnChatMessagePrefab)
                {
                    continue;
                }
                if (onlyDonations)
                {
                    existingLogItems[i].gameObject.SetActive(existingLogItems[i].Itemtype == GuildActivityLogItem.GuildLogItemType.Donation);
                }
                else if (onlyChat)
                {
                    existingLogItems[i].gameObject.SetActive(existingLogItems[i].Itemtype == GuildActivityLogItem.GuildLogItemType.Chat);
                } else
                {
                    existingLogItems[i].gameObject.SetActive(true);
                }
            }
            needInitialScrollDown = true;
        }
    }

    /// <summary>
    /// Applies the same gradient rule as Update, run from the scroll view's drag event.
    /// </summary>
    public void OnScrollViewDragged(BaseEventData data)
    {
        if (activityLogScrollRect.verticalNormalizedPosition > 0.95f)
        {
            topGradient.SetActive(false);
        }
        else if (activityLogScrollRect.verticalNormalizedPosition < 0.05f)
        {
            bottomGradient.SetActive(false);
        }
        else
        {
            topGradient.SetActive(true);
            bottomGradient.SetActive(true);
        }
    }
    #endregion

    /// <summary>
    /// Shows progress within the current level: XP above this level's requirement, divided by the
    /// gap to the next level, remapped into startPoint to endPoint. At level 1 the XP is used
    /// without subtracting. Example: level 2 needs 1000 and level 3 needs 3000, so 2000 XP gives
    /// 0.5, stored as 0.5 × 0.91 + 0.047 = 0.502. At or past the last level the bar is left
    /// unchanged.
    /// </summary>
    public void SetTitanXPBar(int titanLevel, int currentXP)
    {
        int levelCount = GSGuildTitanLevels.data.Count;

        if (titanLevel < levelCount)
        {
            GSGuildTitanLevels levelData = GSGuildTitanLevels.ByLevel(titanLevel);
            GSGuildTitanLevels nextLevelData = GSGuildTitanLevels.ByLevel(titanLevel + 1);

            if (levelData != null)
            {
                if (titanLevel != 1)
                {
                    currentXP -= levelData.exp_required;
                }

                Debug.Log("titan currentXP = " + currentXP);

                float percent = (float)currentXP / ((float)nextLevelData.exp_required - (float)levelData.exp_required);


                percent = percent * (endPoint - startPoint) + startPoint;

                Debug.Log("percent = " + percent);

                titanXPImage.fillAmount = percent;
            }
            else
            {
                Debug.Log("titanXP fillamount = startpoint ");
                titanXPImage.fillAmount = startPoint;
            }
         }
    }

    /// <summary>
    /// Static, and takes the Text to fill. It looks up the passive bonus for the titan and level,
    /// then that bonus's skill list, and shows the first skill's description. If any step finds
    /// nothing, an error is logged and the text is left as it was.
    /// </summary>
    public static void SetTitanBonusText(Text bonusText, int titanID, int level)
    {
        GSGuildTitanPassiveBonus titanPassive = GSGuildTitanPassiveBonus.ByTitanIDLevel(titanID, level);
        if (titanPassive == null)
        {
            Debug.LogError("Missing Passive Bonus for TitanID: " + titanID + " level:" + level);
            return;
        }

        List<GSSkill> skill = GSSkill.BySkillID(titanPassive.skillID);
        if (skill == null)
        {
            Debug.LogError("Missing skillID: " + titanPassive.skillID + " for TitanID: " + titanID + " level:" + level);
            return;
        }

        
        if (skill.Count > 0)
        {
            GSSkill skillToUse = skill[0];

            if (skillToUse != null)
            {
                bonusText.text = skillToUse.localizedDescription;
            }
            else
            {
                Debug.LogError("SkillToUse is null!!");
            }
    }
        else
        {
            Debug.LogError("no skill found for level " + level);
        }


    }




    /// <summary>
    /// Any rank without its own case, including Goblin itself, gets the Goblin label.
    /// </summary>
    public static string GetRankStringForRank(GuildRank memberRank)
    {
        switch (memberRank)
        {
            case GuildRank.GuildLeader:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_GuildLeader;
            case GuildRank.ViceLeader:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_ViceLeader;
            case GuildRank.Officer:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Officer;
            case GuildRank.KeyMaster:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_KeyMaster;
            case GuildRank.Reaper:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Reaper;
            case GuildRank.Scaleguard:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scaleguard;
            case GuildRank.Mercenary:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Mercenary;
            case GuildRank.Lancer:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Lancer;
            case GuildRank.Scholar:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scholar;
            default:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Goblin;
        }
    }

    /// <summary>
    /// Sets the spawn animation's skin to the Treasure skin name and plays it. Update calls this
    /// every frame while a chest is pending.
    /// </summary>
    public void ActivateChestButton()
    {
        gauntletChestButton.gameObject.SetActive(true);
        gauntletChestSpawnAnimation.SetSpineSkin(0,RewardSequenceScreen.Skintype.Treasure.ToString());
        gauntletChestSpawnAnimation.Play();
    }

    public void PlayLevelUpExplosion()
    {
        StartCoroutine(DelayExplosion());
    }

    /// <summary>
    /// After 0.2 seconds it enables both burst graphics and picks their animations by titan ID; an
    /// ID outside 295 to 299 leaves the suffix empty. Initialize(true) rebuilds each graphic so
    /// that its new starting animation plays.
    /// </summary>
    private IEnumerator DelayExplosion()
    {
        yield return new WaitForSeconds(0.2f);
        Debug.Log("PlayLevelUpExplosion!!!");
        explosionGraphic.enabled = true;
        floorGraphic.enabled = true;

        string titanColor = string.Empty;
        if (currentTitanID == 295)
        {
            titanColor = "Green";
        } else if (currentTitanID == 296)
        {
            titanColor = "Green_Poison";
        } else if (currentTitanID == 297)
        {
            titanColor = "Yellow";
        } else if (currentTitanID == 298)
        {
            titanColor = "Purple";
        } else if (currentTitanID == 299)
        {
            titanColor = "Red";
        }

        explosionGraphic.startingAnimation = "Sphere_Burst_" + titanColor;
        floorGraphic.startingAnimation = "Floor_Burst_" + titanColor;


        explosionGraphic.Initialize(true);
        floorGraphic.Initialize(true);
    }

    /// <summary>
    /// First finds the highest level whose exp_required is at most currentXP, then steps up from
    /// that requirement in points_per_chest increments while the next step still fits. Without
    /// getCeiling it returns the last step reached; with getCeiling, one step more. Example: level
    /// 2 at 1000, level 3 above 1600, 250 points per chest and 1600 XP give a floor of 1500 and a
    /// ceiling of 1750.
    /// </summary>
    private int GetDonationXPFloor( int currentXP, bool getCeiling = false)
    {
        int previousXP = 0;
        int prevLevel = 0;
        // Levels are visited from 1 upward, and the scan stops at the first requirement above
        // currentXP.
        for ( int i = 1; i <= GSGuildTitanLevels.data.Count; ++i)
        {
            if (currentXP >= GSGuildTitanLevels.ByLevel(i).exp_required)
            {
                previousXP = GSGuildTitanLevels.ByLevel(i).exp_required;
                prevLevel = i;
            }
            else
            {
                break;
            }
        }

        // The chest step size comes from the level that was reached.
        GSGuildTitanLevels titanLevelData = GSGuildTitanLevels.ByLevel(prevLevel);
        bool done = false;
        while (!done)
        {
            if (currentXP >= previousXP + titanLevelData.points_per_chest)
            {
                previousXP += titanLevelData.points_per_chest;
            }
            else
            {
                if (getCeiling)
                {
                    previousXP += titanLevelData.points_per_chest;
                }
                done = true;
            }
        }

        return previousXP;
    }

    private int GetDonationXPCeiling(int currentXP)
    {
        return GetDonationXPFloor(currentXP, true);
    }

    /// <summary>
    /// Passes this menu's fixed set of visibility flags to VillageManager.SetTopVisible, guarded
    /// against a missing VillageManager.
    /// </summary>
    public void ChangeTopConfig()
    {
        if(VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible( false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }


    /// <summary>
    /// The gifts menu opens once the server answers, whatever the response holds.
    /// </summary>
    public void OpenGuildItemMenu()
    {
        ServerManager.Instance.SendMSG_getGuildItem( delegate (ServerObj_Response resp)
        {
            VillageManager.Instance.OpenMenu<menu_GuildGifts>(VillageManager.MenuType.Menu_GuildGifts, (menu_GuildGifts menu) =>
            {
                menu.Init();
            });
        });
    }

    /// <summary>
    /// Null or empty names become an empty string. Other names are decoded with
    /// GameUtil.DecodeNonAsciiString, as the member popup does for the player's own name.
    /// </summary>
    public static string GetSafeName(string rawName)
    {
        if (string.IsNullOrEmpty(rawName))
        {
            return string.Empty;
        }

        return GameUtil.DecodeNonAsciiString(rawName);
    }

}
