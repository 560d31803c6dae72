/*
 * Fills one event leaderboard row that stands for either a user or a guild, chosen by whether
 * EventRankedItemData.user is set. Setup switches between the user and guild sub-panels and writes
 * the name, points, rank and rank change. It also marks the top three and the viewer's own row.
 * When rewards are shown, it rebuilds the reward list through FillRewardList from the event ID and
 * rank. Setup also stores the data, user and guild ID in fields that ButtonShowPlayerProfile and
 * ButtonShowGuildPopup read later, so those handlers act on the last row data set up.
 */
using System;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class EventRankedItemData : ScrollBox2DataSource
{
    public LeaderboardUser user;
    public LeaderboardGuild guild;
    /// <summary>
    /// Used to look up the event's points image and tooltip, its rank rewards, and the event passed
    /// to the guild members menu.
    /// </summary>
    public string eventID = string.Empty;
    public bool showRewards = true;

    /// <summary>
    /// Returns the user's index when a user is set and the guild's otherwise, so at least one of
    /// the two must be non-null.
    /// </summary>
    public int index { get { return this.user != null ? this.user.index : this.guild.index; } }

    public Type ListItemType()
    {
        return typeof(listItem_EventLeaderboard);
    }
}


public class listItem_EventLeaderboard: MonoBehaviour, ScrollBox2ListItem<EventRankedItemData>
{
    [SerializeField]
    [FormerlySerializedAs("rankingText")]
    private Text m_RankingText;
    [SerializeField]
    [FormerlySerializedAs("txtRankingChange")]
    private Text m_RankingChangeText;
    [SerializeField]
    [FormerlySerializedAs("username")]
    private Text m_UsernameText;
    [SerializeField]
    private SpriteSwapper m_TrophyImage;
    [SerializeField]
    [FormerlySerializedAs("trophyCount")]
    private Text m_TrophyCountText;
    [SerializeField]
    private TooltipButton m_TrophyTooltip;
    [SerializeField]
    [FormerlySerializedAs("rowBackground")]
    private Image m_RowBackground;
    [SerializeField]
    [FormerlySerializedAs("rankIconGold")]
    private Image m_RankIconGold;
    [SerializeField]
    [FormerlySerializedAs("rankIconSilver")]
    private Image m_RankIconSilver;
    [SerializeField]
    [FormerlySerializedAs("rankIconBronze")]
    private Image m_RankIconBronze;
    [SerializeField]
    [FormerlySerializedAs("playerBackground")]
    private Image m_PlayerBackground;
    [SerializeField]
    [FormerlySerializedAs("rankChangeArrowUp")]
    private Image m_RankChangeArrowUp;
    [SerializeField]
    [FormerlySerializedAs("rankChangeArrowDown")]
    private Image m_RankChangeArrowDown;
    [SerializeField]
    [FormerlySerializedAs("rankNoChange")]
    private Image m_RankNoChange;
    [SerializeField]
    [FormerlySerializedAs("userPvpTierIcon")]
    private SpriteSwapper m_UserPvpTierIcon;
    [SerializeField]
    [FormerlySerializedAs("trophyDeltaImage")]
    private GameObject m_TrophyDeltaImage;
    [SerializeField]
    [FormerlySerializedAs("rewardList")]
    private Transform m_RewardList;
    [SerializeField]
    private SpriteSwapper m_GuildBanner;
    [SerializeField]
    private SpriteSwapper m_UserGuildBanner;
    [SerializeField]
    private Text m_GuildName;
    [SerializeField]
    private Text m_UserGuildName;
    [SerializeField]
    private Text m_GuildLevel;
    [SerializeField]
    private RectTransform m_PlayerAvatarParent;
    [SerializeField]
    [FormerlySerializedAs("userIcon")]
    private GameObject m_UserIcon;
    [SerializeField]
    [FormerlySerializedAs("userInfo")]
    private GameObject m_UserInfo;
    [SerializeField]
    [FormerlySerializedAs("guildIcon")]
    private GameObject m_GuildIcon;
    [SerializeField]
    [FormerlySerializedAs("guildInfo")]
    private GameObject m_GuildInfo;

    EventRankedItemData m_EventRankedData;
    private LeaderboardUser m_User; // user for the row (for user profile opening)
    /// <summary>
    /// Sent to the server when the guild popup is requested. It is only updated when the data
    /// carries a guild.
    /// </summary>
    private int m_GuildID;

    /// <summary>
    /// Created on the first user row set up and reused by every later Setup call.
    /// </summary>
    PlayerAvatar m_PlayerAvatar;

    public void Setup(EventRankedItemData data)
    {
        // Data with neither a user nor a guild is logged and leaves the row unchanged.
        if (data.user == null && data.guild == null)
        {
            Debug.LogWarning("No user or guild found when setting up Event Leaderboard item.");
            return;
        }

        m_EventRankedData = data;

        // When both user and guild are set, the user wins for every value shown below.
        bool isUser = data.user != null;

        LeaderboardUser user = data.user;
        if(user != null)
        {
            m_User = data.user;
        }

        if(data.guild != null)
        {
            m_GuildID = data.guild.guildID;
        }

        LeaderboardGuild guild = data.guild;

        string displayName = isUser ? user.username : guild.name;

        if(string.IsNullOrEmpty(displayName))
        {
            displayName = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        }
        
        if(m_PlayerAvatar == null && isUser)
        {
            m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
        }

        m_UserIcon.SetActive(isUser);
        m_UserInfo.SetActive(isUser);
        m_GuildIcon.SetActive(!isUser);
        m_GuildInfo.SetActive(!isUser);

        // The user's guildFlagID or the guild's flag; a negative value means no flag.
        int flag = isUser ? user.guildFlagID : guild.flag;


        if (isUser)
        {
            m_UsernameText.text = GameUtil.DecodeNonAsciiString(displayName);

            if (user.userID == BlitzHelper.currentUser.ID)
            {
                m_PlayerAvatar.SetupForLocalUser(true, ButtonShowPlayerProfile);
            }
            else
            {
                m_PlayerAvatar.SetupForRemoteUser(user.avatarID, user.level, 86, ButtonShowPlayerProfile);
            }

            m_UserGuildName.text = string.IsNullOrEmpty(user.guildName) ? LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild") : user.guildName;

            // A user's banner needs both a guild name and a non-negative flag, otherwise the
            // no-guild sprite is shown. A guild row with a negative flag keeps whatever sprite its
            // banner already had.
            if (!string.IsNullOrEmpty(user.guildName) && flag >= 0)
            {
                m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(flag));
            }
            else
            {
                m_UserGuildBanner.SetSprite("No_Guild_Icon");
            }
        }
        else
        {            
            m_GuildName.text = displayName;

            if (flag >= 0)
            {
                m_GuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(flag));
            }
        }
        m_TrophyCountText.text = GameUtil.FormatNumber(isUser ? user.points : guild.points);

        // If the event lookup returns null, the points image and tooltip keep their current state.
        GSLeaderboardEvent leaderboard = GSStaticData<GSLeaderboardEvent>.ByID(data.eventID);
        if(m_TrophyImage != null && leaderboard != null)
        {
            m_TrophyImage.SetSprite(leaderboard.pointsImage);
        }

        if(m_TrophyTooltip != null && leaderboard != null)
        {
            m_TrophyTooltip.SetTooltip(leaderboard.pointsTooltip);
        }

        m_TrophyDeltaImage.SetActive(false);

        m_RankingText.text = string.Format("{0}", (isUser ? user.rank : guild.rank));

        if (!isUser)
        {
            LocUtil.LocalizeAndAssignText(m_GuildLevel, "TXT_SCRIPTS_Level_LevelAndNumber",guild.level.ToString());
        }
        
        // Every change indicator is reset first, so that only the one chosen below stays visible.
        m_RankChangeArrowUp.gameObject.SetActive(false);
        m_RankChangeArrowDown.gameObject.SetActive(false);

        m_RankNoChange.gameObject.SetActive(false);

        // The delta is negated so that a positive value means the row moved up. Example: rankDelta
        // -3 gives sdelta 3, shown as "3" in green with the up arrow. rankDelta 2 shows "2" in red
        // with the down arrow, and 0 hides the number and shows the no-change mark.
        int delta = isUser ? user.rankDelta : guild.rankDelta;
        int sdelta = delta * -1;

        if (sdelta != 0)
        {
            m_RankingChangeText.text = Math.Abs(sdelta).ToString();
            m_RankingChangeText.gameObject.SetActive(true);
        }
        else
        {
            m_RankingChangeText.gameObject.SetActive(false);
            m_RankNoChange.gameObject.SetActive(true);
        }

        if (sdelta > 0)
        {
            m_RankingChangeText.color = Color.green;
            m_RankChangeArrowUp.gameObject.SetActive(true);
        }
        else if (sdelta < 0)
        {
            m_RankingChangeText.color = Color.red;
            m_RankChangeArrowDown.gameObject.SetActive(true);
        }


        int rank = isUser ? user.rank : guild.rank;
        m_RankIconGold.gameObject.SetActive(rank == 1);
        m_RankIconSilver.gameObject.SetActive(rank == 2);
        m_RankIconBronze.gameObject.SetActive(rank == 3);

        // A user row is the viewer's own when the user IDs match. A guild row is the viewer's own
        // when its guild ID equals the viewer's guildId.
        bool isMyRow = isUser ? user.userID == BlitzHelper.currentUser.ID : guild.guildID == BlitzHelper.currentUser.guildId;
        m_PlayerBackground.gameObject.SetActive(isMyRow);

        int index = isUser ? user.index : guild.index;

        // Rows with an even index that are not the viewer's get the alpha-0.65 colour; odd rows
        // and the viewer's row are white.
        if (index % 2 == 0 && !isMyRow)
        {
            m_RowBackground.color = new UnityEngine.Color(255, 255, 255, .65f);
        }
        else
        {
           m_RowBackground.color = Color.white;
        }

        if(data.showRewards)
        {
            FillRewardList(rank, 1);
        }
    }

    /// <summary>
    /// Clears m_RewardList, then looks up the reward for this event and rank under the type
    /// "personal" or "guild", and builds its reward views there. A rank with no reward leaves the
    /// list empty. Unity's Destroy takes effect at the end of the frame, so childCount stays fixed
    /// while the loop runs.
    /// </summary>
    void FillRewardList(int rank, int tier)
    {
        for (int i = 0; i < m_RewardList.childCount; i++)
        {
            Destroy(m_RewardList.GetChild(i).gameObject);
        }

        string rankType = m_EventRankedData.user != null ? "personal" : "guild";

        GSLeaderboardEventReward reward = GSLeaderboardEventReward.ByEventIdTypeAndRank(m_EventRankedData.eventID, rankType, rank);

        if (reward != null)
        {
            GSItem rewardItem = DB.ItemDB.GetItem(reward.itemID);
            listItem_HorizontalReward.CreateRewardItems(rewardItem, 1, m_RewardList);
        }
    }

    /// <summary>
    /// Opens the profile of m_User. A guild row does not overwrite m_User, so it keeps any user
    /// stored by an earlier Setup.
    /// </summary>
    public void ButtonShowPlayerProfile()
    {
        if (m_User != null)
        {
            VillageManager.Instance.OpenPlayerProfile(m_User.userID);
        }
    }

    /// <summary>
    /// Inside the loading indicator's callback, it requests the stored guild's info from the
    /// server. On a response with guildInfo, it builds a Guild from it and opens the guild members
    /// menu, passing the event looked up from the stored eventID.
    /// </summary>
    public void ButtonShowGuildPopup()
    {
        Singleton<LoadingManager>.Instance.ShowSmallLoad(.6f, () =>
        {
            ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(m_GuildID, true, resp =>
            {
                if (resp != null && resp.guildInfo != null)
                {
                    Guild guild = new Guild();
                    guild.PopulateFromGuildInfo(resp.guildInfo);

                    GSLeaderboardEvent overrideEvent = GSStaticData<GSLeaderboardEvent>.ByID(m_EventRankedData.eventID);

                    VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, menu => { menu.Setup(guild, null, overrideEvent); });
                }
            });
        }, -1);
    }
}
