/*
 * Fills a compact leaderboard row with rank, medal, league icon, level, name and trophies. The
 * data item passes its user and tier through the interface Setup, and the static Instantiate
 * clones the prefab and calls the same public Setup.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Data item for the compact row. ListItemType names listItem_PvpLeaderboardMini as the component
/// that displays it.
/// </summary>
public class LeaderboardUserData : ScrollBox2DataSource
{
    public BrawlUser user;
    public int tier;

    public System.Type ListItemType()
    {
        return typeof(listItem_PvpLeaderboardMini);
    }
}

public class listItem_PvpLeaderboardMini : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserData>
{
    public Image currentPlayerGlow;
    public SpriteSwapper background;
    public SpriteSwapper rankBanner;
    public Text rank;
    public SpriteSwapper leagueIcon;
    public Text playerLevel;
    public Text playerName;
    public Text elo;

    private BrawlUser user;

    public void Setup(LeaderboardUserData data)
    {
        Setup(data.user, data.tier);
    }

    public static listItem_PvpLeaderboardMini Instantiate(BrawlUser user, int tier)
    {
        listItem_PvpLeaderboardMini item = Instantiate(Resources.Load<listItem_PvpLeaderboardMini>(ResourcePaths.LISTITEM_PVPLEADERBOARDMINI_RESOURCES_PATH));
        item.Setup(user, tier);
        return item;
    }

    public void Setup(BrawlUser user, int tier)
    {
        this.user = user;
        // The glow marks only the signed-in user's own row.
        currentPlayerGlow.gameObject.SetActive(user.userID == BlitzHelper.currentUser.ID);
        // Stripes by rank, not by list position: rank 1 is Dark and rank 2 is Light.
        background.SetSprite("Bg_RoundedPanel_" + (user.rank % 2 == 1 ? "Dark" : "Light"));
        // The banner shows only for ranks 1 to 3, and the switch picks the medal sprite for each.
        rankBanner.gameObject.SetActive(user.rank >= 1 && user.rank <= 3);
        switch (user.rank)
        {
            case 1:
                rankBanner.SetSprite("Medal_Gold-1");
                break;
            case 2:
                rankBanner.SetSprite("Medal_Silver-1");
                break;
            case 3:
                rankBanner.SetSprite("Medal_Bronze-1");
                break;
        }
        rank.text = user.rank + ".";
        // The league icon follows the tier argument, not the trophy count.
        leagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountIcon(tier));
        playerLevel.text = user.level.ToString();
        playerName.text = string.IsNullOrEmpty(user.username) ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(user.username);
        elo.text = GameUtil.FormatNumber(user.trophies);
    }

    /// <summary>
    /// Start and Update have no body, so the row changes only when Setup runs.
    /// </summary>
    private void Start()
    {
    }

    private void Update()
    {
    }
}
