/*
 * Shows a PvP league banner with its title, trophy range and a countdown for the current brawl.
 * LeagueHeaderData wraps a Brawl for the ScrollBox2 list and returns this class as its item type.
 * The Setup overloads narrow from the data object, to the Brawl, to the brawl's tier number.
 * Update refreshes the countdown every frame directly from the brawl and picks the label by
 * whether the season's big brawl is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeagueHeaderData : ScrollBox2DataSource
{
    public Brawl brawl;

    public System.Type ListItemType()
    {
        return typeof(listItem_LeagueHeader);
    }
}

public class listItem_LeagueHeader : MonoBehaviour, ScrollBox2ListItem<LeagueHeaderData>
{
    public SpriteSwapper leagueHeader;
    public Text leagueTitle;
    public Text timeLeft;
    public Text trophyRange;

    /// <summary>
    /// Null until Setup(Brawl) runs; while it is null, the countdown stays hidden.
    /// </summary>
    private Brawl brawl = null;

    // Tournament Timing
    private long tournamentSecondsRemaining = long.MaxValue;

    #region Public Static Stuff

    public static listItem_LeagueHeader Instantiate(Brawl brawl)
    {
        listItem_LeagueHeader leagueHeader = GameObject.Instantiate<listItem_LeagueHeader>(Resources.Load<listItem_LeagueHeader>(ResourcePaths.LISTITEM_LEAGUEHEADER_RESOURCES_PATH));
        leagueHeader.Setup(brawl);
        return leagueHeader;
    }

    #endregion

    #region Public Instance Stuff

    public void Setup(LeagueHeaderData leagueHeaderData)
    {
        Setup(leagueHeaderData.brawl);
    }

    public void Setup(Brawl brawl)
    {
        this.brawl = brawl;

        // The tier comes from the brawl, so the banner and title match the brawl's league.
        Setup(this.brawl.tier);
        InitializeTournamentTimer();
    }

    public void Setup(int league)
    {
        leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(league));

        DB.PvpDB.pvpTier _league = DB.PvpDB.GetPVPTier(league);
        // An unknown tier number gives the no-league title and an empty trophy range.
        if (_league == null)
        {
            LocUtil.AssignText(leagueTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_League_NoLeague.ToUpper());
            if (trophyRange != null)
            {
                trophyRange.text = Core.Str.EMPTY;
            }
        }
        else
        {
            LocUtil.LocalizeAndAssignText(leagueTitle, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_League_TierLeague", _league.localizedName);

            if (trophyRange != null)
            {
                // The Master league has no upper bound, so only its minimum is shown: minTrophy
                // 3000 gives "3000+". Other leagues read as "min - max".
                if (_league.ID == (int)DB.PvpDB.PVPLeague.Master)
                {
                    trophyRange.text = _league.minTrophy + "+";
                }
                else
                {
                    trophyRange.text = _league.minTrophy + " - " + _league.maxTrophy;
                }
            }
        }
    }

    #endregion

    #region Update Methods
    private void Update()
    {
        UpdateTournamentTimer(Time.deltaTime);
    }

    public void InitializeTournamentTimer()
    {
        if (brawl != null)
        {
            // Seeds the remaining time, but UpdateTournamentTimer overwrites it from the brawl
            // every frame.
            tournamentSecondsRemaining = brawl.secondsUntilEnd;
        }
    }

    private void UpdateTournamentTimer(float deltaTime)
    {
        // Tier 0 is treated like having no brawl, so the countdown is hidden.
        if (brawl == null || brawl.tier == 0)
        {
            if (timeLeft != null) timeLeft.gameObject.SetActive(false);
            return;
        }

        timeLeft.gameObject.SetActive(true);

        tournamentSecondsRemaining = brawl.secondsUntilEnd;

        // Zero or more seconds shows a countdown; a negative value shows the ended text instead.
        if (tournamentSecondsRemaining >= 0)
        {
            // The label is chosen in this order: season end if the big brawl is active; brawl end
            // if the tier is known and users exist; otherwise, the start of the next brawl.
            if (brawl != null && brawl.season != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null && brawl.season.BigBrawlIsActive() == true)
            {
                timeLeft.text = string.Format("<color=#FFFFFFFF>"+LocUtil.Localize("TXT_UI_Pvp_SeasonEnds") +":</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
            else if (brawl != null && DB.PvpDB.GetPVPTier(brawl.tier) != null && brawl.users != null)
            { 
                timeLeft.text = string.Format("<color=#FFFFFFFF>" + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEndsIn + ":</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
            else
            {
                timeLeft.text = string.Format("<color=#FFFFFFFF>" + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_NextBrawlStartsIn + ":</color> {0}", TimeStringConverter.SecToString((int)tournamentSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
            }
        }
        else
        {
            timeLeft.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEndedDescription;
        }
    }
    #endregion
}
