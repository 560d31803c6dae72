/*
 * Fills one row of the PvP leaderboard with a player's name, trophies, level, rank, tier badge,
 * avatar and guild, and lists the prizes for that rank. A row is built either by the static
 * Instantiate, which clones a prefab from Resources, or by the public Setup that takes a data
 * item. Both store the row index first and then run the private Setup. That Setup takes tournament
 * or season prizes depending on the enclosing menu's State. Tournament packs are expanded through
 * CraftingDB.FlattenPack with AddHeroReward as its callback, and that callback shares the
 * weeklyHeroRewardAdded flag and m_tier with FillRewardList.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

using DB;

public class listItem_PvpLeaderboard : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataFull>
{
	[SerializeField] Text rankingText;
    [SerializeField] Text txtRankingChange;
    [SerializeField] Text username;
    [SerializeField] Text trophyCount;
    [SerializeField] Text playerLevel;
    [SerializeField] Image rowBackground;
    [SerializeField] Image rankIconGold;
    [SerializeField] Image rankIconSilver;
    [SerializeField] Image rankIconBronze;
    [SerializeField] Image playerBackground;
    [SerializeField] Image rankChangeArrowUp;
    [SerializeField] Image rankChangeArrowDown;
    [SerializeField] SpriteSwapper userPvpTierIcon;
    [SerializeField] GameObject trophyDeltaImage;
    [SerializeField] Transform rewardList;

    /// <summary>
    /// Optional links: Setup checks each of these for null and leaves that part of the row alone
    /// when the prefab has none.
    /// </summary>
    [SerializeField] SpriteSwapper m_PlayerAvatar = null;
    [SerializeField] SpriteSwapper m_GuildIcon = null;
    [SerializeField] Text m_GuildName = null;

	/// <summary>
	/// Position of the row in the list. Setup uses its parity to stripe the background.
	/// </summary>
	private int index;
    private BrawlUser m_User;
    /// <summary>
    /// Tier passed in by the caller. AddHeroReward matches it against the keys of the weekly hero
    /// reward table.
    /// </summary>
    private int m_tier;
    /// <summary>
    /// Guards the weekly hero reward. FillRewardList clears it only for rank 1, and the first
    /// AddHeroReward call sets it again, so at most one hero is added per fill.
    /// </summary>
    private bool weeklyHeroRewardAdded;
    public static listItem_PvpLeaderboard Instantiate(BrawlUser user, int tier, int index = 0)
    {
        // Clones the prefab and sets index before Setup, because Setup reads index when it picks
        // the row background.
        listItem_PvpLeaderboard item = Instantiate(Resources.Load<listItem_PvpLeaderboard>(ResourcePaths.LISTITEM_PVPLEADERBOARD_RESOURCES_PATH));
		item.index = index;
        item.Setup(user, tier);
        return item;
    }

    private void Setup(BrawlUser user, int tier)
    {
        m_User = user;
        m_tier = tier;
        // A null or empty name falls back to the localized unknown-user text before it is decoded.
        string n = string.IsNullOrEmpty(m_User.username) ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : m_User.username;
        username.text = GameUtil.DecodeNonAsciiString(n);
        trophyCount.text = GameUtil.FormatNumber(m_User.trophies);
        trophyDeltaImage.SetActive(false);
        // Rank 7 is shown as "7.".
        rankingText.text = string.Format("{0}.", m_User.rank);
        playerLevel.text = m_User.level.ToString();
        // The badge is looked up from the trophy count, not from the tier argument. Tier only
        // drives the rewards.
        PvpDB.pvpTier pTier = PvpDB.GetPVPTierByTrophyCount(m_User.trophies);
        userPvpTierIcon.SetSprite(pTier.badge, true);

        // Both arrows and the change text start cleared, so the row shows no change unless
        // rankingChange is nonzero. A positive value shows green with the up arrow, and a negative
        // one shows red with the down arrow.
        rankChangeArrowDown.gameObject.SetActive(false);
        rankChangeArrowUp.gameObject.SetActive(false);
        txtRankingChange.text = string.Empty;
        int rankingChange = 0;
        if (rankingChange != 0)
        {
            txtRankingChange.text = rankingChange.ToString();
        }
        if (rankingChange > 0)
        {
            txtRankingChange.color = Color.green;
            rankChangeArrowUp.gameObject.SetActive(true);
        }
        else if (rankingChange < 0)
        {
            txtRankingChange.color = Color.red;
            rankChangeArrowDown.gameObject.SetActive(true);
        }

        //If id of the entry is the local user, highlight it differently!
        rankIconGold.gameObject.SetActive(m_User.rank == 1);
        // With the gold check above, at most one medal shows, for ranks 1 to 3. Any other rank
        // hides all three.
        rankIconSilver.gameObject.SetActive(m_User.rank == 2);
        rankIconBronze.gameObject.SetActive(m_User.rank == 3);

        // The highlight background shows only on the signed-in user's own row.
        playerBackground.gameObject.SetActive(m_User.userID == BlitzHelper.currentUser.ID);

        //If it's the local user, higlight it differently just like the other buttons.
        if (index % 2 == 0 && m_User.userID != BlitzHelper.currentUser.ID)
        {
            // An even index on another player's row gets the translucent colour. An odd index, or
            // the user's own row at any index, gets white. For example, index 4 of another player
            // is translucent and index 3 is white.
            rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
        }
        else
        {
            rowBackground.color = Color.white;
        }

        // The parent menu's State chooses the prize source: "brawl" shows tournament prizes for
        // the tier, "world" shows season prizes. Any other state leaves rewardList untouched. With
        // no menu_PvpLeaderboard above the row in the hierarchy, rewardList is also left untouched.
        menu_PvpLeaderboard parentMenu = GetComponentInParent<menu_PvpLeaderboard>();
        if (parentMenu != null && parentMenu.State == "brawl")
        {
            FillRewardList(m_User.rank, tier);
        }else if (parentMenu != null && parentMenu.State == "world")
        {
            // The season comes from the menu, not from this row's data.
            int seasonID = parentMenu.GetLeaderboardSeasonID();
            FillSeasonRewardList(m_User.rank, seasonID);
        }

        if (m_PlayerAvatar != null)
        {
            // The user's own row takes the signed-in player's avatar. Other rows use the avatarId
            // sent with the entry.
            if (m_User.userID == BlitzHelper.currentUser.ID) 
            {
                UI.Util.SetPlayerAvatarSprite(m_PlayerAvatar);
            }
            else 
            {
                UI.Util.SetAvatarSprite(m_PlayerAvatar, m_User.avatarId);
            }
        }

        if (m_GuildName != null)
        {
            if (!string.IsNullOrEmpty(m_User.guildname))
            {
                m_GuildName.text = m_User.guildname;
            }
            else 
            {
                m_GuildName.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
            }
        }

        if (m_GuildIcon != null)
        {
            // A negative guildFlag selects the no-guild icon instead of a flag.
            if (m_User.guildFlag >= 0)
            {
                m_GuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag));
            }
            else
            {
                m_GuildIcon.SetSprite("No_Guild_Icon");
            }
        }
    }

    /// <summary>
    /// Entry point from ScrollBox2ListItem. It copies the index before the private Setup reads it.
    /// </summary>
    public void Setup(LeaderboardUserDataFull data)
    {
        index = data.index;
        Setup(data.user, data.tier);
    }

    private void FillRewardList(int rank, int tier)
    {
        // Only rank 1 starts with the flag cleared, so only the top player can have a weekly hero
        // added in front of pack contents.
        weeklyHeroRewardAdded = (rank == 1) ? false : true;
        // Unity defers Destroy to the end of the frame, so childCount stays fixed during this loop
        // and every old child gets removed.
        for (int i = 0; i < rewardList.childCount; i++)
        {
            Destroy(rewardList.GetChild(i).gameObject);
        }

        // A null list adds nothing. Every band whose rankMin to rankMax range holds the rank adds
        // its items, so overlapping bands all add items. For example, rank 5 matches a band from 4
        // to 10.
        List<PvpDB.pvpTournyReward> rewd = PvpDB.GetTournamentRewards(tier);

        if (rewd != null)
        {
            foreach (PvpDB.pvpTournyReward r in rewd)
            {
                if (rank >= r.rankMin && rank <= r.rankMax)
                {
                    //number of rewards
                    foreach (PvpDB.pvpTournyRewardItem rewdItem in r.rewards)
                    {
                        GSItem item = ItemDB.GetItem(rewdItem.itemID);
                        // Pack contents are listed one by one with quantity 1. Other items show
                        // their configured quantity.
                        if (item.category == (int)ItemCategory.Pack)
                        {
                            foreach (GSItem packItem in CraftingDB.FlattenPack(item.ID, AddHeroReward))
                            {
                                listItem_HorizontalReward rewItem = listItem_HorizontalReward.InstantiateAsItem(packItem, 1, -1);
                                rewItem.transform.SetParent(rewardList, false);
                                // Scale and position are reset after reparenting so each reward
                                // sits at the layout's default spot.
                                rewItem.GetComponent<RectTransform>().localScale = Vector3.one;
                                rewItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                            }
                        }
                        else
                        {
                            listItem_HorizontalReward rewItem = listItem_HorizontalReward.InstantiateAsItem(item, rewdItem.quantity, -1);
                            rewItem.transform.SetParent(rewardList, false);
                            rewItem.GetComponent<RectTransform>().localScale = Vector3.one;
                            rewItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                        }
                    }
                }
            }
        }
    }

    private void FillSeasonRewardList(int rank, int seasonID)
    {
        for (int i = 0; i < rewardList.childCount; i++)
        {
            Destroy(rewardList.GetChild(i).gameObject);
        }

        GSBigTournamentWeekReward.SeasonRewards sRew = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);
        if (sRew != null)
        {
            int rewItemID = sRew.GetRewardIDForRank(rank);
            // An ID of zero or below means this rank earns no season reward, so the list stays
            // empty.
            if (rewItemID > 0)
            {
                GSItem item = ItemDB.GetItem(rewItemID);
                listItem_HorizontalReward.CreateRewardItems(item, 1, rewardList);
            }
        } 
    }

    /// <summary>
    /// Callback for FlattenPack. On its first call for a rank-1 row it returns the weekly hero item
    /// followed by itemToCheck, when the cached brawl has a non-empty hero entry for m_tier. Any
    /// other call returns a one-item list with itemToCheck.
    /// </summary>
    public List<GSItem> AddHeroReward(GSItem itemToCheck)
    {
        if (!weeklyHeroRewardAdded)
        {
            // The flag is set before the lookup, so even when no hero matches, later calls return
            // only the item.
            weeklyHeroRewardAdded = true;
            Brawl brawl = BrawlManager.Instance.GetBrawlCache();
            if (brawl != null && itemToCheck != null)
            {
                foreach (KeyValuePair<int, string> kvp in brawl.parentResponse.weekHeroRewardIDs)
                {
                    if (kvp.Value != string.Empty)
                    {
                        if (m_tier == kvp.Key)
                        {
                            List<GSItem> items = new List<GSItem>();
                            GSItem heroItem = ItemDB.GetItem(GSStaticData<GSCharacter>.ByID(kvp.Value).itemID);

                            // The hero goes in first and the checked item second.
                            items.Add(heroItem);
                            items.Add(itemToCheck);
                            return items;
                        }
                    }
                }
            }
        }

        List<GSItem> itemList = new List<GSItem>();
        itemList.Add(itemToCheck);
        return itemList;
    }

    public void ButtonShowPlayerProfile()
    {
        // Opens the profile for the user stored by the last Setup.
        VillageManager.Instance.OpenPlayerProfile(m_User.userID);
    }
}
