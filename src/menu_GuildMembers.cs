/*
 * Shows one guild's header details and member list, and lets the current user join, request to
 * join, leave or edit the guild, and promote, demote or kick members. Setup creates a per-menu
 * modify popup, hides every header widget and loads the saved pending-request IDs. It then builds
 * the rows from members already on the Guild, or fetches guild info first, before SetDataForGuild
 * fills the header; the canvas group stays at alpha 0 until then. PopulateMembers derives the edit
 * privilege that SetButtons reads, so rows are built before the header on both paths. With an
 * override leaderboard event, per-member points are fetched separately and applied once
 * m_MembersPopulated is true; promote, demote, kick and profile all act on the static
 * currentSelected row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using I2.Loc;
using Newtonsoft.Json;

public class menu_GuildMembers : GameMenu, IGameMenu
{

    /// <summary>
    /// IDs of guilds the user has asked to join. Setup loads them from the "PendingGuildIds" pref
    /// as a JSON int list, OnMenuClose writes them back, and SetButtons greys out the request
    /// button when the shown guild is listed.
    /// </summary>
    public List<int> pendingGuildApprovalIds = new List<int>();
    /// <summary>
    /// Assigned only while PopulateMembers handles the GuildLeader row: true when that row's
    /// PlayerID is the current user's ID.
    /// </summary>
    private bool isLeader;
    /// <summary>
    /// Only ever set to true, in PopulateMembers, when the current user's own row has a rank value
    /// above 800; SetButtons requires it before showing the edit button.
    /// </summary>
    private bool hasEditPrivilege;
    public GameObject guildMemberPrefab;
    public Transform guildMemberTransform;
    public GameObject joinButton;
    public GameObject requestJoinButton;
    public GameObject leaveButton;
    public GameObject editButton;
    public GuildMemberModify guildMemberModifyPrefab;
    public Text guildNameText;
    public Text guildLevelText;
    public Text guildTitanLevelText;
    public Text guildRankText;
    public Text guildMembersText;
    public Text guildType;
    public Text tagText;
    public Text languageText;
    public Text guildDescription;
    public SpriteSwapper guildProperty;
    public SpriteSwapper guildFlag;
    public SpriteSwapper guildTitanImage;
    public ScrollRect scrollRect;

    public List<GuildMemberItem> guildMembers = new List<GuildMemberItem>();
    /// <summary>
    /// Maps a titan affinity string to the sprite name for guildTitanImage. An affinity that is not
    /// a key here leaves that image hidden.
    /// </summary>
    public Dictionary<string, string> titanSprites = new Dictionary<string, string>()
    {
        { "Mirror", "guildgod_mirror" },
        { "Dark", "guildgod_dark" },
        { "Gaea", "guildgod_gaea" },
        { "Elemental", "guildgod_elemental" },
        { "Wyld", "guildgod_wyld" }
    };

    private Canvas canvas;
    /// <summary>
    /// True once a join request for the shown guild is pending, either from the saved list in
    /// SetButtons or from a request just sent; OnJoinClicked then only shows a tooltip.
    /// </summary>
    private bool waitingForApproval;

    public CanvasGroup canvasGroup;
    public Transform m_FrameParent;

    /// <summary>
    /// A non-null overrideEvent switches member scoring and ordering to that event's points and
    /// triggers a separate points fetch at the end of Setup.
    /// </summary>
    public void Setup(Guild guild, Action onCloseCallback = null, GSLeaderboardEvent overrideEvent = null)
    {
        // Must be set before PopulateMembers runs, since it decides which score the rows are
        // sorted and ranked by.
        m_OverrideEvent = overrideEvent;
        // Reset so that event points arriving before the rows exist are held back by the coroutine
        // in OnMemberPointsReceived.
        m_MembersPopulated = false;
        // Each Setup creates its own popup, parented with worldPositionStays false so it keeps its
        // prefab layout under m_FrameParent, and hidden until a member row is clicked.
        guildMemberModify = Instantiate(guildMemberModifyPrefab);

        guildMemberModify.transform.SetParent(m_FrameParent, false);
        guildMemberModify.gameObject.SetActive(false);

        // Cached popup parts: Update hit-tests clicks against the rect, and OnMemberClicked copies
        // the selected name into the text.
        gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
        gmm_guildMemberRect = guildMemberModify.m_RectTransform;
        gmm_modifyNameText = guildMemberModify.m_Playername;


        // Every header field and button starts hidden; SetDataForGuild and SetButtons turn them on
        // once data is available.
        guildNameText.gameObject.SetActive(false);
        guildLevelText.gameObject.SetActive(false);
        guildTitanLevelText.gameObject.SetActive(false);
        guildType.gameObject.SetActive(false);
        guildMembersText.gameObject.SetActive(false);
        guildProperty.gameObject.SetActive(false);
        guildTitanImage.gameObject.SetActive(false);
        guildDescription.gameObject.SetActive(false);
        guildFlag.gameObject.SetActive(false);
        joinButton.SetActive(false);
        requestJoinButton.SetActive(false);
        leaveButton.SetActive(false);
        editButton.SetActive(false);
        gmm_guildMemberModifyGO.SetActive(true);


        guildRankInfo.Initialize();
        guildRankInfo.gameObject.SetActive(false);

        // The whole menu stays invisible until one of the two data paths below sets alpha back to
        // 1.
        canvasGroup.alpha = 0f;
        // The canvas's worldCamera is what Update passes to the screen-point test against the
        // popup rect.
        canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
        if (canvas == null)
        {
            Debug.LogError("Canvas is null!");
        }

        // On a null guild the menu returns here with everything hidden and alpha still 0.
        if (guild == null)
        {
            Debug.LogError("Guild is null!");
            return;
        }

        // A user who already belongs to a guild can't have pending join requests, so any loaded
        // IDs are discarded in that case.
        string pendingIds = BlitzPlayerPrefs.GetString("PendingGuildIds");
        if (!string.IsNullOrEmpty(pendingIds))
        {
            pendingGuildApprovalIds = JsonConvert.DeserializeObject<List<int>>(pendingIds);
        }
        if (BlitzHelper.currentUser.guild != null)
        {
            pendingGuildApprovalIds.Clear();
        }

        this.guild = guild;

        // Members already on the Guild are shown at once. Otherwise GetGuildInfo is asked for
        // them, and the callback copies members and info into the guild before showing it. If that
        // response has no member list, no rows are built and m_MembersPopulated stays false.
        if (guild.Members != null)
        {
            PopulateMembers(guild.Members);
            SetDataForGuild();
            Singleton<LoadingManager>.Instance.HideSmallLoad();
            canvasGroup.alpha = 1f;
        }
        else
        {
            Singleton<GuildManager>.Instance.GetGuildInfo(guild.guildInfo.guildID, true, (resp) =>
            {
                if (resp.guildMembers != null)
                {
                    guild.SetMembers(resp.guildMembers);
                    PopulateMembers(guild.Members);
                }
                if (resp.guildInfo != null)
                {
                    guild.PopulateFromGuildInfo(resp.guildInfo);
                }
                SetDataForGuild();
                Singleton<LoadingManager>.Instance.HideSmallLoad();
                canvasGroup.alpha = 1f;
            });
        }

        // Runs right after the fetch is started, so its reply can arrive before the rows exist;
        // OnMemberPointsReceived handles that order.
        GetLeaderboardPoints();
    }

    /// <summary>
    /// Reloads the current user's own guild through GetLocalGuildInfo and copies the info and a new
    /// list of member entries into it. The menu's guild field is then pointed at that guild, so the
    /// header afterwards shows the user's guild. Rows are not rebuilt here. The leadership-transfer
    /// flag is passed to GuildManager on any successful response, even one without guildInfo.
    /// </summary>
    public void RefreshGuildData()
    {

        Singleton<GuildManager>.Instance.GetLocalGuildInfo(false, true, false, false, delegate (ServerObjects.ServerObj_Response resp)
        {
            if (resp != null && resp.success)
            {
                Debug.Log("Received guild info response.\n" + resp.ToString());
                if (resp.guildInfo != null)
                {
                    BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
                    BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<ServerObjects.GuildMemberEntry>(resp.guildMembers);
                    guild = BlitzHelper.currentUser.guild;
                    SetDataForGuild();
                }
                Singleton<GuildManager>.Instance.SetLeadershipTransfer(resp.leadershipTransferAvailable);
            }
        }
            );
    }

    /// <summary>
    /// Each widget is null-checked on its own, so a missing reference only leaves that field out.
    /// Fields that depend on a Titan or a known affinity stay hidden when those are absent.
    /// </summary>
    private void SetDataForGuild()
    {
        if (guildNameText != null)
        {
            guildNameText.gameObject.SetActive(true);
            guildNameText.text = guild.guildInfo.name;
        }

        if (guildTitanLevelText != null)
        {
            guildTitanLevelText.gameObject.SetActive(true);
            // For example, titan level 7 shows as "Lv 7".
            guildTitanLevelText.text = "Lv " + guild.guildInfo.currentTitanLvl;
        }

        if (guildLevelText != null)
        {
            guildLevelText.gameObject.SetActive(true);
            guildLevelText.text = guild.guildInfo.level.ToString();
        }

        if (guildType != null)
        {
            guildType.gameObject.SetActive(true);
            // guildType 0 is labelled public and any other value private; SetButtons uses 0 and 1
            // to choose between the join and request buttons.
            guildType.text = guild.guildInfo.guildType == 0 ?
            ScriptLocalization.TXT_SCRIPTS_GuildMembers_Public : ScriptLocalization.TXT_SCRIPTS_GuildMembers_Private;
        }

        if (guildMembersText != null)
        {
            guildMembersText.gameObject.SetActive(true);
            // Current member count over the configured maximum, for example 12 members and "guild
            // max members" of 30 gives "12/30"; with no member list the count reads 0.
            guildMembersText.text = string.Format("{0}/{1}",
                guild.Members != null ? guild.Members.Count : 0,
                GSProperties.ByIdAsInt("guild max members"));
        }
        if (guildProperty != null && guild.Titan != null)
        {
            guildProperty.gameObject.SetActive(true);
            guildProperty.SetSprite(guild.Titan.affinityImage);
        }

        if (guildTitanImage != null && guild.Titan != null && titanSprites.ContainsKey(guild.Titan.affinity))
        {
            guildTitanImage.gameObject.SetActive(true);
            guildTitanImage.SetSprite(titanSprites[guild.Titan.affinity]);
        }

        if (guildDescription != null)
        {
            guildDescription.gameObject.SetActive(true);
            guildDescription.text = guild.guildInfo.description;
        }

        if (guildFlag != null)
        {
            guildFlag.gameObject.SetActive(true);
            guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(guild.guildInfo.flag));
        }

        if (languageText != null)
        {
            languageText.gameObject.SetActive(true);
            // The guild's language value is used as a key into VillageManager's languages
            // collection.
            languageText.text = VillageManager.Instance.languages[guild.guildInfo.language];
        }

        // Buttons are set last because they depend on the loaded guild info and on
        // hasEditPrivilege from PopulateMembers.
        SetButtons();
    }
    private void SetButtons()
    {
        // Join is offered for a type-0 guild and request-to-join for a type-1 guild, and only when
        // the user has no guild. Leave and edit appear only when the shown guild is the user's
        // own, and edit also needs hasEditPrivilege.
        bool isJoined = BlitzHelper.currentUser.guild != null;
        joinButton.SetActive(!isJoined && guild.guildInfo.guildType == 0);
        requestJoinButton.SetActive(!isJoined && guild.guildInfo.guildType == 1);

        // A guild in the pending list gets a greyed request button, and later clicks show the
        // pending tooltip.
        if (pendingGuildApprovalIds.Contains(guild.guildInfo.guildID))
        {
            UIDesaturater.SetDesaturated(requestJoinButton, true);
            waitingForApproval = true;
        }

        leaveButton.SetActive(isJoined && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID);
        editButton.SetActive(isJoined && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID && hasEditPrivilege);
    }

    /// <summary>
    /// Builds one row per member and assigns display ranks. LINQ OrderByDescending is stable, so
    /// the second sort leaves equal scores in the rank order from the first sort. The result runs
    /// by score from high to low, with higher rank values first on ties.
    /// </summary>
    private void PopulateMembers(List<GuildMember> members)
    {
        // With an override event, each member's eventScore is refreshed from the cached
        // LeaderboardEvent points before sorting.
        if (m_OverrideEvent != null)
        {
            foreach (GuildMember member in members)
            {
                member.eventScore = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, member.PlayerID);
            }
        }
        var newList = members.OrderByDescending(o => (int)o.MemberRank).ToList();
        if (m_OverrideEvent != null || TournamentEvent.currentEvent != null)
        {
            newList = newList.OrderByDescending(o => o.eventScore).ToList();
        }
        else
        {
            newList = newList.OrderByDescending(o => o.guildPointsDonated).ToList();
        }


        // Dense ranking over the sorted list: the counter rises only when the rank value or the
        // points drop from the previous row. Starting both at int.MaxValue makes the first row
        // rank 1. Example with points 500 at rank 900, 500 at rank 900, and 300 at rank 1000: the
        // rows get ranks 1, 1, 2. The third row rises because 300 < 500, even though 1000 is not
        // below 900.
        int rank = 0;
        int lastMemberRank = int.MaxValue;
        int lastPoints = int.MaxValue;

        foreach (GuildMember member in newList)
        {
            // Each row is named after the member, keeps its prefab layout under the list, and
            // routes clicks to OnMemberClicked.
            var go = Instantiate(guildMemberPrefab);
            go.name = member.Username;
            go.transform.SetParent(guildMemberTransform, false);
            go.transform.localScale = Vector3.one;
            GuildMemberItem gguildMemberItem = go.GetComponent<GuildMemberItem>();
            gguildMemberItem.clickCallback = OnMemberClicked;
            gguildMemberItem.Initialize(member, m_OverrideEvent);

            // Uses the same score source as the sort above, event score or donated points, so ties
            // in the ranking line up with ties in the ordering.
            int points = 0;
            if (m_OverrideEvent != null || TournamentEvent.currentEvent != null)
            {
                points = member.eventScore;
            }
            else
            {
                points = member.guildPointsDonated;
            }

            if ((int)member.MemberRank < lastMemberRank || points < lastPoints)
            {
                rank++;
            }
            lastMemberRank = (int)member.MemberRank;
            lastPoints = points;
            gguildMemberItem.SetRanking(rank);
            guildMembers.Add(gguildMemberItem);

            if (member.MemberRank == GuildRank.GuildLeader)
            {
                isLeader = member.PlayerID == BlitzHelper.currentUser.ID;
            }

            // The rank comparison uses GuildRank's numeric value.
            if (BlitzHelper.currentUser.ID == member.PlayerID && (int)member.MemberRank > 800)
            {
                hasEditPrivilege = true;
            }
        }

        // Releases UpdateMemberPointsCoroutine if event points arrived before the rows were built.
        m_MembersPopulated = true;
    }

    /// <summary>
    /// Removes rows from the end of the list, hiding each one, and then rebuilds every row from
    /// guild.Members with PopulateMembers.
    /// </summary>
    public void RefreshMembers()
    {
        while (guildMembers.Count > 0)
        {
            GuildMemberItem curItem = guildMembers.Last();
            curItem.gameObject.SetActive(false);
            guildMembers.Remove(curItem);
            Destroy(curItem);
        }
        PopulateMembers(guild.Members);
    }

    private enum SortType
    {
        Rank,
        Donations,
        Trophies,
        Event
    }

    /// <summary>
    /// Static, so it is shared by every instance of this menu. Update clears it on a click outside
    /// the rows and the popup, and the popup actions read the member from it.
    /// </summary>
    public static GuildMemberItem currentSelected = null;

    /// <summary>
    /// With enable true, the popup opens at the click position. It shows full rank and kick
    /// controls when the selected member is in the current user's guild, and only the profile
    /// action otherwise. With enable false it just closes.
    /// </summary>
    public void OnMemberClicked(Vector3 position, bool enable)
    {
        if (enable)
        {
            if (BlitzHelper.currentUser.guild != null &&
                BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelected.GetMember().PlayerID) != null)
            {
                guildMemberModify.InitializeGuildMember(currentSelected.GetMember(), OnProfileClicked,
                    OnDemote, OnKick, OnPromote);
            }
            else
            {
                guildMemberModify.InitializeNonMember(OnProfileClicked);
            }

            guildMemberModify.SetPosition(position);
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);
            if (gmm_modifyNameText != null)
            {
                gmm_modifyNameText.text = currentSelected.nameText.text;
            }
        }
        else
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// Closes the popup when the list is dragged, because its position was taken from the original
    /// click.
    /// </summary>
    public void OnScrollViewDragged(BaseEventData data)
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// While a request is pending, it only shows a tooltip. A type-0 guild is joined directly. Any
    /// other type sends a join request and marks it pending.
    /// </summary>
    public void OnJoinClicked()
    {
        if (waitingForApproval)
        {
            Tooltip.Get().OpenTooltip("GuildPendingJoin");
            return;
        }
        if (guild.guildInfo.guildType == 0)
        {
            Singleton<GuildManager>.Instance.GuildJoinOpen(guild.guildInfo.guildID, (resp) =>
            {
                if (resp.success)
                {
                    // On success the shown Guild object becomes the user's guild, with the
                    // response's guildInfo and joinedGuildID. The hub closes, the main guild menu
                    // opens and runs its Setup, quests are told, and this menu closes.
                    BlitzHelper.currentUser.guild = guild;
                    BlitzHelper.currentUser.guild.guildInfo = resp.guildInfo;
                    BlitzHelper.currentUser.guildId = resp.joinedGuildID;

                    Singleton<AnalyticsManager>.Instance.GuildJoined(false);

                    VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_GuildHub);
                    VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, (menu_Guild menu) =>
                    {
                        menu.Setup();
                    }
                    );
                    QuestManager.Instance.OnGuildJoinedOrCreated();
                    CloseMenu();
                }
            }
            );
        }
        else
        {
            // The request is marked pending before the server replies, so repeated clicks only
            // show the tooltip. The guild ID is added to the saved list only on success, and never
            // twice.
            waitingForApproval = true;
            UIDesaturater.SetDesaturated(requestJoinButton, true);
            Singleton<GuildManager>.Instance.GuildJoinRequest(guild.guildInfo.guildID, (resp) =>
            {
                if (resp.success)
                {
                    Tooltip.Get().OpenTooltip("JoinRequestConfirmed");
                    if (!pendingGuildApprovalIds.Contains(guild.guildInfo.guildID))
                        pendingGuildApprovalIds.Add(guild.guildInfo.guildID);
                }
            }
            );
        }
    }

    public void OnLeaveClicked()
    {
        // OnLeaveConfirmed receives the popup's yes or no answer.
        PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_LeaveGuild,
            ScriptLocalization.TXT_SCRIPTS_GuildMembers_SureWantToLeave, OnLeaveConfirmed);
    }

    private void OnLeaveConfirmed(bool confirmed)
    {
        if (confirmed)
        {
            // On a successful leave both guild menus close. The user's guild, guild ID and
            // join-notification pref are zeroed, gifts are emptied, and tracking badges are
            // updated.
            Singleton<GuildManager>.Instance.Leave((resp) =>
            {
                if (resp.success)
                {
                    CloseMenu();
                    VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);

                    Singleton<AnalyticsManager>.Instance.GuildLeft();

                    BlitzHelper.currentUser.guild = null;
                    BlitzHelper.currentUser.guildId = 0;
                    BlitzPlayerPrefs.SetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
                    BlitzHelper.currentUser.SetGuildGifts(new List<ServerObjects.GuildGift>());
                    VillageManager.Instance.m_TrackingBadgeList.UpdateBadges();
                }
            }
            );
        }
    }

    public void OnRankInfoClicked()
    {
        // The rank info panel is only animated open when it is not already showing.
        if (!guildRankInfo.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildRankInfo.gameObject, true);
        }
    }
    public GuildRankInfo guildRankInfo;

    private bool leadershipTransferAvailable;

    /// <summary>
    /// On a left-button press, clicks inside the popup rect are ignored. So are clicks that hit an
    /// object named "GuildMemberItem" or any object whose name contains "Rank", leaving those to
    /// their own handlers. Any other press clears the selection and closes the popup and the rank
    /// info panel.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (Input.GetMouseButtonDown(0))
        {
            Debug.Log("GetMouseButtonDown(0)");

            // Tested first, so presses on the popup's own controls never close it.
            if (RectTransformUtility.RectangleContainsScreenPoint(gmm_guildMemberRect, Input.mousePosition,
                    canvas.worldCamera))
            {
                return;
            }

            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    if (result.gameObject.name == "GuildMemberItem")
                    {
                        return;
                    }
                    if (result.gameObject.name.Contains("Rank"))
                    {
                        return;
                    }
                }
            }

            currentSelected = null;
            if (guildMemberModify.gameObject.activeSelf)
            {
                // When the popup was open, GuildMemberItem is told to ignore the mouse-up that
                // follows this press.
                GuildMemberItem.IgnoreNextMouseUp(true);
            }
            if (guildMemberModify.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
            }
            if (guildRankInfo.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildRankInfo.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Opens the guild hub in Edit mode behind a short loading overlay, and closes this menu inside
    /// the same callback.
    /// </summary>
    public void EditClicked()
    {
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, delegate
        {
            VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, delegate (menu_GuildHub menu)
            {
                menu.Setup(menu_GuildHub.GuildHubType.Edit);
            });
            CloseMenu();
        }, -1f);
    }

    /// <summary>
    /// The promote button stays non-interactable while the request is outstanding. The chosen rank
    /// must be below the promoter's own rank, or a popup explains why and the button is re-enabled.
    /// On success the member's rank, row text and popup buttons are updated, analytics record old
    /// and new rank, and the selected row is reinitialised.
    /// </summary>
    public void OnPromote()
    {
        Button promoteButton = guildMemberModify.promoteButton.GetComponentInChildren<Button>();

        if (promoteButton != null)
        {
            promoteButton.interactable = false;
        }

        GuildMember member = currentSelected.GetMember();
        GuildMember promotingMember = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && promotingMember != null)
        {
            GuildRank promotionRank = guildMemberModify.GetSelectedRank();

            if (promotionRank >= promotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(
                    ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromote,
                    ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank);
                if (promoteButton != null)
                {
                    promoteButton.interactable = true;
                }
                return;
            }

            guildMemberModify.CloseRankSelector();

            Singleton<GuildManager>.Instance.AdjustRank(member.PlayerID, (int)promotionRank, (resp) =>
            {
                if (resp.success)
                {
                    if (promoteButton != null)
                    {
                        promoteButton.interactable = true;
                    }

                    var oldRank = member.MemberRank;
                    member.MemberRank = promotionRank;
                    // promotionRank is reused to hold the next rank above the new one. The promote
                    // button stays visible only if that next rank is still below the promoter's
                    // rank.
                    promotionRank = Guild.GetNextHigherRank(member.MemberRank);

                    GuildMemberItem memberItem = guildMembers.FirstOrDefault(x => x.GetMember().PlayerID == member.PlayerID);
                    if (memberItem != null)
                    {
                        memberItem.rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
                    }
                    // The demote button is hidden once the member is at Goblin.
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive(promotionRank < promotingMember.MemberRank);

                    Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)oldRank, (int)member.MemberRank);
                    currentSelected.Initialize(member, m_OverrideEvent);
                }
            });
        }
    }

    /// <summary>
    /// Mirrors OnPromote, but the check compares the target's current rank with the demoter's rank.
    /// The rank sent to the server is the one picked in the popup's selector.
    /// </summary>
    public void OnDemote()
    {
        Button demoteButton = guildMemberModify.demoteButton.GetComponentInChildren<Button>();

        if (demoteButton != null)
        {
            demoteButton.interactable = false;
        }

        GuildMember member = currentSelected.GetMember();
        GuildMember demotingMember = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && demotingMember != null)
        {
            GuildRank demotionRank = guildMemberModify.GetSelectedRank();

            if (member.MemberRank >= demotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(
                    ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemote,
                    ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank);
                if (demoteButton != null)
                {
                    demoteButton.interactable = true;
                }
                return;
            }

            guildMemberModify.CloseRankSelector();

            Singleton<GuildManager>.Instance.AdjustRank(member.PlayerID, (int)demotionRank, (resp) =>
            {
                if (resp.success)
                {
                    if (demoteButton != null)
                    {
                        demoteButton.interactable = true;
                    }

                    var oldRank = member.MemberRank;
                    member.MemberRank = demotionRank;

                    GuildMemberItem memberItem = guildMembers.FirstOrDefault(x => x.GetMember().PlayerID == member.PlayerID);
                    if (memberItem != null)
                    {
                        memberItem.rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
                    }
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    // The promote button is hidden once the member reaches GuildLeader.
                    guildMemberModify.promoteButton.SetActive(member.MemberRank != GuildRank.GuildLeader);

                    Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)oldRank, (int)member.MemberRank);
                    currentSelected.Initialize(member, m_OverrideEvent);
                }
            });
        }
    }

    /// <summary>
    /// kickInProgress blocks repeat kicks. It is cleared when the rank check fails, when the
    /// confirmation is cancelled, or when the server answers.
    /// </summary>
    public void OnKick()
    {
        if (kickInProgress)
        {
            return;
        }

        Button kickButton = guildMemberModify.kickButton.GetComponentInChildren<Button>();

        if (kickButton != null)
        {
            kickButton.interactable = false;
        }

        kickInProgress = true;

        GuildMember member = currentSelected.GetMember();
        GuildMember kickingMember = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && kickingMember != null)
        {
            if (member.MemberRank >= kickingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(
                    ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKick,
                    ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKickHigherRank);
                kickInProgress = false;
                if (kickButton != null)
                {
                    kickButton.interactable = true;
                }
                return;
            }

            // The first callback only resets the guard and re-enables the button. The second sends
            // KickMember and, on success, removes the row.
            GenericPopup popup = PopupManager.Instance().NewConfirmationPopup(ScriptLocalization.TXT_UI_GuildMenu_KickMember.ToUpper(),
                string.Format(ScriptLocalization.TXT_UI_GuildMenu_KickMemberConfirmation, member.Username),
                ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(), ScriptLocalization.TXT_UI_Generic_OKAY.ToUpper(),
                delegate
                {
                    kickInProgress = false;
                    if (kickButton != null)
                    {
                        kickButton.interactable = true;
                    }
                }, delegate ()
                {
                    Singleton<GuildManager>.Instance.KickMember(member.PlayerID, delegate (ServerObjects.ServerObj_Response response)
                    {
                        kickInProgress = false;
                        if (response.success)
                        {
                            if (kickButton != null)
                            {
                                kickButton.interactable = true;
                            }

                            // Analytics record the kicked member's rank moving to 0.
                            Singleton<AnalyticsManager>.Instance.GuildManagement(member.PlayerID, (int)member.MemberRank, 0);

                            GuildMemberItem memberItem = guildMembers.FirstOrDefault(x => x.GetMember().PlayerID == member.PlayerID);
                            // The row is destroyed and dropped from the list, and the member is
                            // removed from the current user's own guild member list.
                            if (memberItem != null && memberItem.gameObject != null)
                            {
                                Destroy(memberItem.gameObject);
                                guildMembers.Remove(memberItem);
                                BlitzHelper.currentUser.guild.Members.Remove(member);

                                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
                            }
                        }
                    });
                }, ColorConstants.buttonRed, ColorConstants.buttonYellow);
        }
    }

    public void OnProfileClicked()
    {
        VillageManager.Instance.OpenPlayerProfile(currentSelected.GetMember().PlayerID);
    }

    public void OnPropertyClicked()
    {
        Tooltip.Get().OpenTooltip(guild.Titan.affinity);
    }

    public override void OnMenuClose()
    {
        // Saved as JSON under the key Setup reads, so pending requests survive reopening the menu.
        var ids = JsonConvert.SerializeObject(pendingGuildApprovalIds);
        BlitzPlayerPrefs.SetString("PendingGuildIds", ids);

        base.OnMenuClose();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
    private GSLeaderboardEvent m_OverrideEvent;
    private Guild guild;
    private bool kickInProgress;

    GuildMemberModify guildMemberModify;
    GameObject gmm_guildMemberModifyGO;
    RectTransform gmm_guildMemberRect;
    Text gmm_modifyNameText;

    /// <summary>
    /// Event points are fetched only with an override event; the reply goes to
    /// OnMemberPointsReceived.
    /// </summary>
    private void GetLeaderboardPoints()
    {
        if (m_OverrideEvent != null)
        {
            ServerManager.Instance.SendMSG_GetEventPointsForGuildUsers(m_OverrideEvent.id, guild.guildInfo.guildID, OnMemberPointsReceived);
        }
    }

    /// <summary>
    /// The leaderboard cache is updated first. Rows are updated directly if they exist; otherwise a
    /// coroutine waits for PopulateMembers to finish.
    /// </summary>
    private void OnMemberPointsReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success)
        {
            LeaderboardEvent.UpdateEntries(m_OverrideEvent.id, response);
            if (response.users != null)
            {
                if (m_MembersPopulated)
                {
                    UpdateMemberPoints(response.users);
                }
                else
                {
                    StartCoroutine(UpdateMemberPointsCoroutine(response.users));
                }

            }
        }
    }

    private IEnumerator UpdateMemberPointsCoroutine(List<ServerObjects.LeaderboardUser> users)
    {
        yield return new WaitUntil(() => m_MembersPopulated);
        UpdateMemberPoints(users);
    }

    /// <summary>
    /// Matches each returned user to a row by user ID. Users without a row are skipped.
    /// </summary>
    private void UpdateMemberPoints(List<ServerObjects.LeaderboardUser> users)
    {
        for (int i = 0; i < users.Count; ++i)
        {
            GuildMemberItem item = guildMembers.Find(member => member.GetUserID() == users[i].userID);
            if (item != null)
            {
                item.UpdatePointsText(users[i].points);
            }
        }
    }

    private bool m_MembersPopulated = false;

    /// <summary>
    /// The four enum values each pick a single descending key. The default branch sorts by
    /// donations and then, by a stable rank sort, orders by rank with donations breaking ties; it
    /// is reached only by values outside the enum.
    /// </summary>
    private List<GuildMember> SortByType(SortType sortType, List<GuildMember> members)
    {
        List<GuildMember> sortedMembers = members;
        switch (sortType)
        {
            case SortType.Donations:
                sortedMembers = members.OrderByDescending(o => o.guildPointsDonated).ToList();
                break;

            case SortType.Event:
                sortedMembers = members.OrderByDescending(o => o.eventScore).ToList();
                break;

            case SortType.Rank:
                sortedMembers = members.OrderByDescending(o => (int)o.MemberRank).ToList();
                break;

            case SortType.Trophies:
                sortedMembers = members.OrderByDescending(o => o.trophies).ToList();
                break;

            default:
                sortedMembers = members.OrderByDescending(o => o.guildPointsDonated).ToList();
                sortedMembers = sortedMembers.OrderByDescending(o => (int)o.MemberRank).ToList();
                break;
        }

        return sortedMembers;
    }
}
