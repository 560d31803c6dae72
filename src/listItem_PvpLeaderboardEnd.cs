/*
 * Fills one row of the end-of-tournament leaderboard with name, trophies, rank, guild, a freshly
 * built avatar and the tournament prizes for the player's rank in the given tier.
 * LeaderboardUserDataEnd carries the user, row index and tier to the public Setup. That Setup
 * copies the index and runs the private Setup, which the static Instantiate also calls after
 * cloning the prefab. Packs are expanded without a hero callback, so no weekly hero is added here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DB;

/// <summary>
/// Data item for this row. ListItemType names listItem_PvpLeaderboardEnd as the component that
/// displays it.
/// </summary>
[Serializable]
public class LeaderboardUserDataEnd : ScrollBox2DataSource
{
    public BrawlUser user;
    public int index;
    public int tier;

    public Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboardEnd);
    }
}

public class listItem_PvpLeaderboardEnd : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataEnd>
{
    [SerializeField] Text rankingText;
    [SerializeField] Text username;
    [SerializeField] Text trophyCount;
    [SerializeField] Text m_GuildNameText;
    [SerializeField] SpriteSwapper m_GuildImage;
    [SerializeField] RectTransform m_PlayerAvatarContainer;
    [SerializeField] Image rowBackground;
    [SerializeField] Image rankIconGold;
    [SerializeField] Image rankIconSilver;
    [SerializeField] Image rankIconBronze;
    [SerializeField] Image playerBackground;
    [SerializeField] Transform rewardList;

    private PlayerAvatar m_PlayerAvatar;
    private int index;

    /// <summary>
    /// Sets index before Setup, because Setup reads it when it picks the background colour.
    /// </summary>
    public static listItem_PvpLeaderboardEnd Instantiate(BrawlUser user, int tier, int index = 0)
    {
        listItem_PvpLeaderboardEnd item = Instantiate(Resources.Load<listItem_PvpLeaderboardEnd>(ResourcePaths.LISTITEM_PVPLEADERBOARDEND_RESOURCES_PATH));
        item.index = index;
        item.Setup(user, tier);
        return item;
    }

    private void Setup(BrawlUser user, int tier)
    {
        // A null or empty name falls back to the localized unknown-user text. Otherwise the stored
        // name is decoded.
        username.text = string.IsNullOrEmpty(user.username) ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(user.username);

        // The user's own row then takes the name from the signed-in account instead.
        if (BlitzHelper.currentUser.ID == user.userID)
        {
            username.text = BlitzHelper.currentUser.GetUsername();
        }
        trophyCount.text = GameUtil.FormatNumber(user.trophies);
        rankingText.text = user.rank + ".";

        // The guild part runs only when both the text and the image are linked. The flag is used
        // whenever a guild name is present.
        if (m_GuildNameText != null && m_GuildImage != null)
        {
            if (string.IsNullOrEmpty(user.guildname) == false)
            {
                m_GuildNameText.text = user.guildname;
                m_GuildImage.SetSprite(VillageManager.Instance.GetGuildFlag(user.guildFlag));
            }
            else
            {
                m_GuildNameText.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
                m_GuildImage.SetSprite("No_Guild_Icon");
            }
        }

        // A new avatar is created in the container each time Setup runs. The previous avatar is
        // destroyed first.
        if (m_PlayerAvatar != null)
        {
            Destroy(m_PlayerAvatar.gameObject);
        }
        m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
        // PlayerAvatar.Instantiate can give null, in which case the avatar is skipped.
        if (m_PlayerAvatar != null)
        {
            if (user.userID == BlitzHelper.currentUser.ID)
            {
                m_PlayerAvatar.SetupForLocalUser();
            }
            else
            {
                // Other players are drawn from the avatarId and level sent with the entry.
                m_PlayerAvatar.SetupForRemoteUser(user.avatarId, user.level);
            }
        }

        //If id of the entry is the local user, highlight it differently!
        rankIconGold.gameObject.SetActive(user.rank == 1);
        // With the gold check above, at most one medal shows, for ranks 1 to 3.
        rankIconSilver.gameObject.SetActive(user.rank == 2);
        rankIconBronze.gameObject.SetActive(user.rank == 3);
        playerBackground.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);

        //If it's the local user, higlight it differently just like the other buttons.
        if (index % 2 == 0 && user.userID != BlitzHelper.currentUser.ID)
        {
            // An even index on another player's row is translucent. Odd rows, and the user's own
            // row, are white.
            rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        }
        else
        {
            rowBackground.color = Color.white;
        }

        // This row always shows tournament prizes for the tier, unlike the menu-driven choice in
        // the full leaderboard row.
        FillRewardList(user.rank, tier);
    }

    /// <summary>
    /// Entry point from ScrollBox2ListItem. It copies the index before the private Setup uses it.
    /// </summary>
    public void Setup(LeaderboardUserDataEnd data)
    {
        index = data.index;
        Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {
        // Destroy is deferred to the end of the frame, so childCount holds steady while each old
        // reward is queued for removal.
        for (int i = 0; i < rewardList.childCount; i++)
        {
            Destroy(rewardList.GetChild(i).gameObject);
        }

        List<PvpDB.pvpTournyReward> rewd = PvpDB.GetTournamentRewards(tier);

        if (rewd != null)
        {
            foreach (PvpDB.pvpTournyReward r in rewd)
            {
                // Every band containing the rank adds its items. For example, rank 2 matches a
                // band from 1 to 3.
                if (rank >= r.rankMin && rank <= r.rankMax)
                {
                    //number of rewards
                    foreach (PvpDB.pvpTournyRewardItem rewdItem in r.rewards)
                    {
                        GSItem item = DB.ItemDB.GetItem(rewdItem.itemID);
                        if (item.category == (int)ItemCategory.Pack)
                        {
                            // Pack contents are listed one by one with quantity 1.
                            foreach (GSItem packItem in DB.CraftingDB.FlattenPack(item.ID))
                            {
                                listItem_HorizontalReward rewItem = listItem_HorizontalReward.InstantiateAsItem(packItem, 1, -1);
                                rewItem.transform.SetParent(rewardList, false);
                                // Scale and rotation are reset after reparenting so the reward
                                // lines up with the list.
                                rewItem.transform.localScale = Vector3.one;
                                rewItem.transform.rotation = Quaternion.identity;
                            }
                        }
                        else
                        {
                            // Each non-pack reward is logged with its rank, ID, category and name
                            // before it is shown.
                            Debug.LogWarning("rank: " + rank + " rewItem: " + item.ID + " cat: " + item.category + " name: " + item.name);
                            listItem_HorizontalReward rewItem = listItem_HorizontalReward.InstantiateAsItem(item, rewdItem.quantity, -1);
                            rewItem.transform.SetParent(rewardList, false);
                            rewItem.transform.localScale = Vector3.one;
                            rewItem.transform.rotation = Quaternion.identity;
                        }
                    }         
                }
            }
        }
    }
}
