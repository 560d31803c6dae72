/*
 * Shows the ended bracket from a server reply and keeps that reply so its rewards can be shown
 * when the popup closes. Setup fills the rank, the league badge and the rows in rank order;
 * OnMenuClose passes the stored reply to the rewards popup.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PvP popup once the week's tournament has ended: its final standings and the player's place;
/// closing it shows what the player won.
/// </summary>
public class subMenu_TournamentEnd : SubMenu
{
    [SerializeField] ScrollBox2 m_ScrollBox;
    [SerializeField] Text m_TxtRank;
    [SerializeField] SpriteSwapper m_LeagueBadge;

    ServerObj_Response m_Response;

    public void Setup(ServerObj_Response resp)
    {
        m_Response = resp;
        Brawl ended = resp.endedBrawl;
        BrawlUser me = ended.UserByID(BlitzHelper.currentUser.ID);
        m_TxtRank.text = me != null ? me.rank.ToString() : "-";
        m_LeagueBadge.SetSprite(DB.PvpDB.GetLeagueAccountBadge(ended.tier));

        m_ScrollBox.Clear();
        List<LeaderboardUserDataEnd> rows = new List<LeaderboardUserDataEnd>();
        // A missing user list gives no rows; index counts from 0 in rank order.
        foreach (BrawlUser user in (ended.users ?? new List<BrawlUser>()).OrderBy(u => u.rank))
            rows.Add(new LeaderboardUserDataEnd { user = user, tier = ended.tier, index = rows.Count });
        m_ScrollBox.AddItems(rows, Resources.Load<GameObject>(ResourcePaths.LISTITEM_PVPLEADERBOARDEND_RESOURCES_PATH));
        ZoopAnimation.StartZoop(gameObject, true);
    }

    public override void OnMenuClose()
    {
        ServerObj_Response resp = m_Response;
        // The reply is cleared before it is shown, so closing a second time does not show the
        // rewards again.
        m_Response = null;
        if (resp != null)
            menu_ShowRewards.ShowRewards(resp);
    }
}
