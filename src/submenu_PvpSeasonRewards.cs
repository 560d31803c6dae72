/*
 * Builds the season rewards popup from the parent PvP menu's cached brawl. Setup stores the parent
 * and hides the popup. Each OpenMenu destroys the rows of the last opening, clones the hidden
 * template once per reward of the brawl's season, and zooms the popup in.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// PvP popup listing the rewards of the running season, one row per rank range.
/// </summary>
public class submenu_PvpSeasonRewards : SubMenu
{
    [SerializeField] listItem_PvpSeasonReward m_RowTemplate;
    [SerializeField] Transform m_RowParent;

    menu_Pvp m_Parent;
    List<listItem_PvpSeasonReward> m_Rows = new List<listItem_PvpSeasonReward>();

    public void Setup(menu_Pvp parent)
    {
        m_Parent = parent;
        gameObject.SetActive(false);
    }

    public void OpenMenu()
    {
        foreach (listItem_PvpSeasonReward row in m_Rows)
            Destroy(row.gameObject);
        m_Rows.Clear();
        m_RowTemplate.gameObject.SetActive(false);

        Brawl brawl = m_Parent.CachedBrawl;
        // With no cached brawl, no season, or no rewards found, the popup opens with no rows.
        GSBigTournamentWeekReward.SeasonRewards rewards = brawl != null && brawl.season != null ? GSBigTournamentWeekReward.GetRewardsForSeason(brawl.season.ID) : null;
        if (rewards != null)
        {
            foreach (GSBigTournamentWeekReward reward in rewards.rewards)
            {
                listItem_PvpSeasonReward row = Instantiate(m_RowTemplate, m_RowParent);
                row.gameObject.SetActive(true);
                row.Setup(reward);
                m_Rows.Add(row);
            }
        }
        ZoopAnimation.StartZoop(gameObject, true);
    }
}
