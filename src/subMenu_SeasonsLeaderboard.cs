/*
 * Shows the final ranking of the ended season from a server reply and lets the player claim the
 * reward once. Setup finds the player's rank, fills the scroll box in rank order, enables the
 * claim button and pops the panel in. ButtonClaim disables the button and sends the claim; the
 * reply shows the rewards and closes the popup.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// PvP popup once a season has ended: the season's final ranking with each place's reward, and
/// claiming the player's season reward.
/// </summary>
public class subMenu_SeasonsLeaderboard : SubMenu
{
    [SerializeField] ScrollBox2 m_ScrollBox;
    [SerializeField] GameObject m_ListItemPrefab;
    [SerializeField] Text m_TxtRank;
    [SerializeField] Button m_ButtonClaim;

    public void Setup(ServerObj_Response resp)
    {
        Brawl ended = resp.endedBrawl;
        // A reply without an ended bracket or a user list gives an empty list and a dash for the
        // rank.
        List<BrawlUser> users = ended != null && ended.users != null ? ended.users : new List<BrawlUser>();
        BrawlUser me = users.FirstOrDefault(u => u.userID == BlitzHelper.currentUser.ID);
        m_TxtRank.text = me != null ? me.rank.ToString() : "-";

        m_ScrollBox.Clear();
        m_ScrollBox.AddItems(users.OrderBy(u => u.rank).Select(u => new SeasonRankedItemData { user = u }).ToList(), m_ListItemPrefab);
        m_ButtonClaim.interactable = true;
        ZoopAnimation.StartZoop(gameObject, true);
    }

    public void ButtonClaim()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Disabled before the request, so a second press cannot send another claim while the first
        // is pending.
        m_ButtonClaim.interactable = false;
        ServerManager.Instance.SendMSG_claimBigBrawlRewards(resp =>
        {
            menu_ShowRewards.ShowRewards(resp);
            CloseMenu();
        });
    }
}
