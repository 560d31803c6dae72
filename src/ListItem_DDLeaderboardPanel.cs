/*
 * Fills one row of the draft dungeon leaderboard from a DraftDungeonPlayerRanking. Setup copies
 * the player, rank, click callback and leaderboard reference into the row's fields. It then writes
 * the texts, rebuilds the avatar and shows either the guild flag or the no-guild image. Finally it
 * calls setRankBanner and setUpItems, which both read m_Rank and treat a score of zero as
 * unranked. OnPointerClick uses the leaderboard reference and callback that Setup stored, so Setup
 * must run first.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class DraftDungeonPlayerRanking : ScrollBox2DataSource
{
    public DungeonPlayer user;
    public DraftDungeonManager.RankList rank;
    /// <summary>
    /// Copied into the row by Setup, and invoked on click with the row's modifyAnchor position and
    /// true; it may stay null.
    /// </summary>
    public Action<Vector3,bool> clickCallback = null;
    /// <summary>
    /// The leaderboard whose currentSelected the row sets to itself when it is clicked.
    /// </summary>
    public subMenu_DraftDungeonLeaderBoard DDBRef;

    public Type ListItemType()
    {
        return typeof(ListItem_DDLeaderboardPanel);
    }

}

public class ListItem_DDLeaderboardPanel : MonoBehaviour, ScrollBox2ListItem<DraftDungeonPlayerRanking>
{
    public Action<Vector3,bool> clickCallback = null;

    public Text m_RankText;
    public Text m_PlayerLevelText;
    public Text m_PlayerNameText;
    public Text m_GuildNameText;
    public Text m_BattlesWonText;
    public RectTransform m_PlayerAvatarContainer;
    public List<listItem_GenericItem> m_ItemRewards;
    public Image m_RankBanner;
    public List<Sprite> m_RankIcons;
    public SpriteSwapper m_GuildBanner;
    public GameObject m_NoGuildImage;
    public subMenu_DraftDungeonLeaderBoard m_Leaderboard;

    public Transform modifyAnchor;

    public DungeonPlayer m_Player;
    public DraftDungeonManager.RankList m_Rank;
    public Image m_SelectedBackground;
    
    public void Setup(DraftDungeonPlayerRanking playerranking)
    {
        m_Leaderboard = playerranking.DDBRef;
        m_Player = playerranking.user;
        m_Rank = playerranking.rank;
        clickCallback = playerranking.clickCallback;
        // A score of zero shows a dash instead of the rank number. The same zero test hides the
        // banner and the rewards further down.
        m_RankText.text = (m_Rank.m_Score == 0) ? "-" : m_Rank.m_Rank.ToString();
        setRankBanner();
        m_PlayerLevelText.text = m_Player.level.ToString();
        // A non-empty username goes through DecodeNonAsciiString; an empty one falls back to the
        // localized unknown-user text.
        if (m_Player.username != string.Empty)
        {
            m_PlayerNameText.text = GameUtil.DecodeNonAsciiString(m_Player.username);
        }
        else
        {
            m_PlayerNameText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        }
        m_GuildNameText.text = m_Player.guildname;
        m_BattlesWonText.text = m_Rank.m_Score.ToString();

        //Setup PlayerIcon here
        foreach (Transform child in m_PlayerAvatarContainer)
        {
            Destroy(child.gameObject);
        }
        PlayerAvatar myPlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
        if (m_Player.userID == BlitzHelper.currentUser.ID)
        {
            myPlayerAvatar.SetupForLocalUser(false, null);
        }
        else
        {
            myPlayerAvatar.SetupForRemoteUser(m_Player.avatarClassID, null, 86);
        }
        myPlayerAvatar.SetOutlineActive(false);

        // A negative guildFlag means the player has no guild, so the banner is hidden and the
        // no-guild image is shown instead.
        if (m_Player.guildFlag >= 0)
        {
            m_GuildBanner.gameObject.SetActive(true);
            m_GuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(m_Player.guildFlag));
            m_NoGuildImage.SetActive(false);
        }
        else
        {
            m_GuildBanner.gameObject.SetActive(false);
            m_NoGuildImage.SetActive(true);
        }

        m_SelectedBackground.gameObject.SetActive(m_Player.userID == BlitzHelper.currentUser.ID);

        setUpItems();

    }

    /// <summary>
    /// Only a nonzero score with rank 1, 2 or 3 shows a banner, taken from m_RankIcons[0], [1] or
    /// [2], so the list needs at least three sprites. Rank 4 or lower hides it.
    /// </summary>
    private void setRankBanner()
    {
        if(m_Rank.m_Score == 0)
        {
            m_RankBanner.gameObject.SetActive(false);
            return;
        }

        m_RankBanner.gameObject.SetActive(true);

        if (m_Rank.m_Rank == 1)
        {
            m_RankBanner.sprite = m_RankIcons[0];
        }
        else if (m_Rank.m_Rank == 2)
        {
            m_RankBanner.sprite = m_RankIcons[1];
        }
        else if (m_Rank.m_Rank == 3)
        {
            m_RankBanner.sprite = m_RankIcons[2];
        }
        else
        {
            m_RankBanner.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the reward slots in order: coins if positive, then crowns if positive, then the
    /// flattened items of weekly.itemID. Example: coins 500, crowns 0, two flattened items and four
    /// slots gives slot 0 coins, slots 1 and 2 items, and slot 3 hidden.
    /// </summary>
    private void setUpItems()
    {
        if (m_Rank.m_Score == 0)
        {
            for (int i = 0; i < m_ItemRewards.Count; ++i)
            {
                m_ItemRewards[i].gameObject.SetActive(false);
            }
            return;
        }

        if (m_Rank.m_Reward == null)
        {
            return;
        }
        GSDraftDungeonWeeklyReward weekly = m_Rank.m_Reward;
        int slot = 0;
        if(m_ItemRewards[slot] != null && weekly.coins > 0)
        {
            m_ItemRewards[slot].SetupCurrency((int)CurrencyManager.CurrencyType.coins,weekly.coins,weekly.coins);
            slot++;
        }
        if (m_ItemRewards[slot] != null && weekly.crowns > 0)
        {
            m_ItemRewards[slot].SetupCurrency((int)CurrencyManager.CurrencyType.crowns, weekly.crowns, weekly.crowns);
            slot++;
        }

        List<DB.CraftingDB.QuantityChanceItem> flattenedItems = DB.CraftingDB.FlattenItemQC(weekly.itemID);

        // The index i - slot points into flattenedItems, because the first slot entries went to
        // currencies. Slots beyond the end of the item list are hidden.
        for(int i = slot;i<m_ItemRewards.Count;++i)
        {
            if(i-slot >= flattenedItems.Count)
            {
                m_ItemRewards[i].gameObject.SetActive(false);
                continue;
            }
            DB.CraftingDB.QuantityChanceItem item = flattenedItems[i-slot];
            m_ItemRewards[i].gameObject.SetActive(true);
            m_ItemRewards[i].Setup(item.item,item.minQuantity,item.maxQuantity);
        }
    }

    public void OnPointerClick()
    {
        if(m_Leaderboard != null)
        {
            m_Leaderboard.currentSelected = this;
        }
        if(clickCallback != null)
        {
            clickCallback(modifyAnchor.position,true);
        }
    }
}
