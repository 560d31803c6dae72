/*
 * Draws one row of a season ranking list for a ScrollBox2 list. SeasonRankedItemData wraps a
 * BrawlUser, uses that user's rank as the list index and names listItem_SeasonsLeaderboard as the
 * row type. Setup copies the user into the row: name, avatar, guild name and banner, trophies,
 * rank number, top-three medals, and a background that marks the local player and alternates by
 * rank. The avatar is created on the first Setup and reconfigured on later calls. Clicking the
 * avatar calls ButtonShowPlayerProfile for the user from the last successful Setup. FillRewardList
 * rebuilds the reward container for a given rank and season.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class SeasonRankedItemData : ScrollBox2DataSource
{
    public BrawlUser user;
    public bool showRewards = true;

    /// <summary>
    /// The index reads user.rank, so user must be non-null whenever the list asks for it.
    /// </summary>
    public int index { get { return user.rank; } }
    public Type ListItemType() { return typeof(listItem_SeasonsLeaderboard); }
}

public class listItem_SeasonsLeaderboard : MonoBehaviour, ScrollBox2ListItem<SeasonRankedItemData>
{
    [SerializeField]
    [FormerlySerializedAs("rankingText")]
    Text m_RankingText;

    [SerializeField]
    [FormerlySerializedAs("txtRankingChange")]
    Text m_RankingChangeText; // "delta" change text

    [SerializeField]
    [FormerlySerializedAs("username")]
    Text m_UsernameText;

    [SerializeField]
    private SpriteSwapper m_TrophyImage;

    [SerializeField]
    [FormerlySerializedAs("trophyCount")]
    Text m_TrophyCountText;

    [SerializeField]
    TooltipButton m_TrophyTooltip;

    [SerializeField]
    [FormerlySerializedAs("rowBackground")]
    Image m_RowBackground;

    [SerializeField]
    [FormerlySerializedAs("rankIconGold")]
    Image m_RankIconGold;

    [SerializeField]
    [FormerlySerializedAs("rankIconSilver")]
    Image m_RankIconSilver;

    [SerializeField]
    [FormerlySerializedAs("rankIconBronze")]
    Image m_RankIconBronze;

    [SerializeField]
    [FormerlySerializedAs("playerBackground")]
    Image m_PlayerBackground;

    [SerializeField]
    [FormerlySerializedAs("rankChangeArrowUp")]
    Image m_RankChangeArrowUp;

    [SerializeField]
    [FormerlySerializedAs("rankChangeArrowDown")]
    Image m_RankChangeArrowDown;

    [SerializeField]
    [FormerlySerializedAs("rankNoChange")]
    Image m_RankNoChange;

    [SerializeField]
    [FormerlySerializedAs("userPvpTierIcon")]
    SpriteSwapper m_UserPvpTierIcon;

    [SerializeField]
    [FormerlySerializedAs("trophyDeltaImage")]
    GameObject m_TrophyDeltaImage;

    [SerializeField]
    [FormerlySerializedAs("rewardList")]
    Transform m_RewardList;

    [SerializeField]
    SpriteSwapper m_GuildBanner;

    [SerializeField]
    SpriteSwapper m_UserGuildBanner;

    [SerializeField]
    Text m_GuildName;

    [SerializeField]
    Text m_UserGuildName;

    [SerializeField]
    Text m_GuildLevel;

    [SerializeField]
    RectTransform m_PlayerAvatarParent;

    [SerializeField]
    [FormerlySerializedAs("userIcon")]
    GameObject m_UserIcon;

    [SerializeField]
    [FormerlySerializedAs("userInfo")]
    GameObject m_UserInfo;

    [SerializeField]
    [FormerlySerializedAs("guildIcon")]
    GameObject m_GuildIcon;

    [SerializeField]
    [FormerlySerializedAs("guildInfo")]
    GameObject m_GuildInfo;

    SeasonRankedItemData m_SeasonRankedData;
    BrawlUser m_User;
    PlayerAvatar m_PlayerAvatar;

    public void Setup(SeasonRankedItemData data)
    {
        // A null user logs a warning and returns early, leaving the row's previous contents and
        // stored user as they were.
        if (data.user == null)
        {
            Debug.LogWarning("No user found when setting up Season Leaderboard item.");
            return;
        }

        m_SeasonRankedData = data;
        m_User = data.user;

        var username = m_User.username;
        // A null or empty name falls back to the localized unknown-user text before it is decoded
        // for display.
        if (string.IsNullOrEmpty(username))
        {
            username = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        }

        // The avatar is created only once, under m_PlayerAvatarParent, so calling Setup again on
        // the same row reuses it.
        if (m_PlayerAvatar == null)
        {
            m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
        }

        m_UserIcon.SetActive(true);
        m_UserInfo.SetActive(true);

        m_UsernameText.text = GameUtil.DecodeNonAsciiString(username);


        // The local player's avatar uses the local setup. Anyone else is built from their avatarId
        // and level. Both variants open the profile through ButtonShowPlayerProfile.
        if (m_User.userID == BlitzHelper.currentUser.ID)
        {
            m_PlayerAvatar.SetupForLocalUser(true, ButtonShowPlayerProfile);
        }
        else
        {
            m_PlayerAvatar.SetupForRemoteUser(m_User.avatarId, m_User.level, 86, ButtonShowPlayerProfile);
        }

        // The guild name and the banner use the same empty check. With a guild, the flag comes
        // from VillageManager by guildFlag. Without one, the row shows the localized no-guild text
        // and the "No_Guild_Icon" sprite.
        m_UserGuildName.text = !string.IsNullOrEmpty(m_User.guildname) ? m_User.guildname : LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
        if (!string.IsNullOrEmpty(m_User.guildname))
        {
            m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag));
        }
        else
        {
            m_UserGuildBanner.SetSprite("No_Guild_Icon");
        }

        m_TrophyCountText.text = GameUtil.FormatNumber(m_User.trophies);
        // The trophy delta image is hidden on every Setup.
        m_TrophyDeltaImage.SetActive(false);

        m_RankingText.text = string.Format("{0}", m_User.rank);

        int rank = m_User.rank;

        // Each medal is set explicitly, so ranks other than 1, 2 and 3 hide all three, even on a
        // reused row.
        m_RankIconGold.gameObject.SetActive(rank == 1);
        m_RankIconSilver.gameObject.SetActive(rank == 2);
        m_RankIconBronze.gameObject.SetActive(rank == 3);

        bool isPlayer = m_User.userID == BlitzHelper.currentUser.ID;
        m_PlayerBackground.gameObject.SetActive(isPlayer);

        int index = m_User.rank;
        // Other players on even ranks get the colour with 0.65 alpha. Odd ranks and the local
        // player's row get opaque white. For example, rank 4 held by another user is translucent,
        // while rank 4 held by the local player is white.
        Color evenColor = new Color(255, 255, 255, 0.65f);
        if (index % 2 == 0 && !isPlayer)
        {
            m_RowBackground.color = evenColor;
        }
        else
        {
            m_RowBackground.color = Color.white;
        }

        // The LayoutElement found by GetComponent sits on this same object, so this activates the
        // row itself. The row must carry a LayoutElement.
        GetComponent<LayoutElement>().gameObject.SetActive(true);
    }

    /// <summary>
    /// Destroy is deferred until the end of the frame, so childCount stays fixed during the loop
    /// and indexing by i visits every child.
    /// </summary>
    void FillRewardList(int rank, int seasonID)
    {
        // first dispose of the contents of the list so there's no reward items leftover
        for (int i = 0; i < m_RewardList.childCount; i++)
        {
            Destroy(m_RewardList.GetChild(i).gameObject);
        }

        // next swap the props for the new rewards

        GSBigTournamentWeekReward.SeasonRewards rewards = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);
        // A season with no rewards leaves the list empty. A reward ID of 0 or below means no
        // reward for that rank. Otherwise the item is looked up and added once.
        if (rewards != null)
        {            
            int propID = rewards.GetRewardIDForRank(rank);
            if (propID > 0)
            {
                GSItem propItem = DB.ItemDB.GetItem(propID);
                listItem_HorizontalReward.CreateRewardItems(propItem, 1, m_RewardList);
            }
        }
    }

    //**********************
    // Events
    //**********************
    public void ButtonShowPlayerProfile()
    {
        // m_User stays null until a Setup succeeds, so clicks before that do nothing.
        if (m_User != null)
        {
            VillageManager.Instance.OpenPlayerProfile(m_User.userID);
        }
    }
}
