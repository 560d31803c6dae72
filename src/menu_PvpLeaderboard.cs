/*
 * Fills a scroll box with ranked players, either from the player's current bracket or from the
 * world ranking. Setup stores State and the season and clears the box. It then either requests the
 * world ranking or takes the bracket from the argument, the brawl cache or a fetch. Both paths end
 * in Fill, which orders the users by rank and adds one row each with its tier and position.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

/// <summary>
/// Full PvP ranking: State "brawl" lists the player's current tournament bracket, "world" the
/// season's overall ranking. Its rows read State and the season to show their prizes.
/// </summary>
public class menu_PvpLeaderboard : GameMenu, IGameMenu
{
    /// <summary>
    /// The world request asks for this many entries, starting at 1.
    /// </summary>
    const int WORLD_RANKINGS_SHOWN = 100;

    [SerializeField] ScrollBox2 m_ScrollBox;

    public string State { get; private set; }
    int m_SeasonID;

    public int GetLeaderboardSeasonID()
    {
        return m_SeasonID;
    }

    /// <summary>
    /// A null brawl uses the cached one, or fetches it.
    /// </summary>
    public void Setup(Brawl brawl, string state, int seasonID)
    {
        State = state;
        m_SeasonID = seasonID;
        m_ScrollBox.Clear();

        // Only the exact string world takes the server ranking; any other state shows the bracket.
        if (state == "world")
        {
            ServerManager.Instance.SendMSG_getBigBrawlRankings(seasonID, 1, WORLD_RANKINGS_SHOWN, OnWorldRankings);
            return;
        }

        if (brawl == null)
            brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
        if (brawl == null)
            Singleton<BrawlManager>.Instance.GetBrawl(b => Fill(b.users, b.tier));
        else
            Fill(brawl.users, brawl.tier);
    }

    void OnWorldRankings(ServerObj_Response resp)
    {
        // A reply that arrives after the menu switched to another state is dropped, so it cannot
        // overwrite the bracket rows.
        if (resp == null || !resp.success || resp.users == null || State != "world")
            return;
        Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
        // World entries are copied into BrawlUser objects so Fill and the rows handle both modes
        // the same way; the tier comes from the cached bracket, or is 0 without one.
        Fill(resp.users.Select(u => new BrawlUser { userID = u.userID, username = u.username, level = u.level, rank = u.rank, avatarId = u.avatarID, guildname = u.guildName, guildFlag = u.guildFlagID }).ToList(),
            brawl != null ? brawl.tier : 0);
    }

    void Fill(List<BrawlUser> users, int tier)
    {
        // An inactive menu adds no rows, so a reply that arrives after close does nothing.
        if (users == null || !gameObject.activeInHierarchy)
            return;
        List<LeaderboardUserDataFull> rows = new List<LeaderboardUserDataFull>();
        foreach (BrawlUser user in users.OrderBy(u => u.rank))
            rows.Add(new LeaderboardUserDataFull { user = user, tier = tier, index = rows.Count });
        m_ScrollBox.AddItems(rows, Resources.Load<GameObject>(ResourcePaths.LISTITEM_PVPLEADERBOARD_RESOURCES_PATH));
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false);
        }
    }
}
