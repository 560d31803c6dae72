/*
 * Shows a tournament event and what the player can do in its current schedule phase. OpenMenu
 * passes the event to Setup, which fills the fixed texts, hides the team select and calls ReSetup.
 * ReSetup draws the standing from TournamentEvent.currentState and then draws it again when the
 * server answers. The fight button is usable only in the main phase, and the reward buttons are
 * shown only in the post phase. m_Event is set to null on close, and the fight and info replies
 * check it before touching the menu.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A PvP tournament event: its rules and time left, the player's trophies and rank, fighting the
/// next opponent while it runs, and collecting the rewards once it is over.
/// </summary>
public class menu_EventTournament : GameMenu, IGameMenu
{
    [SerializeField] Text m_TxtTitle;
    [SerializeField] Text m_TxtDesc;
    [SerializeField] Text m_TxtTimeLeft;
    [SerializeField] SpriteSwapper m_Background;
    [SerializeField] Text m_TxtTrophies;
    [SerializeField] Text m_TxtRank;
    [SerializeField] Button m_ButtonFight;
    [SerializeField] GameObject m_RewardButtons;
    [SerializeField] SubMenu_PvpTeamSelect m_TeamSelect;

    TournamentEvent m_Event;

    public static void OpenMenu(TournamentEvent tournament)
    {
        // A null tournament is refused here, since Setup and ShowState read its schedule.
        if (VillageManager.Instance != null && tournament != null)
            VillageManager.Instance.OpenMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament, menu => menu.Setup(tournament));
    }

    void Setup(TournamentEvent tournament)
    {
        m_Event = tournament;
        LocUtil.LocalizeAndAssignText(m_TxtTitle, ((ISchedulable)tournament).Title);
        LocUtil.LocalizeAndAssignText(m_TxtDesc, ((ISchedulable)tournament).Desc);
        m_Background.SetSprite(((ISchedulable)tournament).MainBackgroundImage);
        m_TeamSelect.gameObject.SetActive(false);
        ReSetup();
    }

    /// <summary>
    /// Asks the server for the player's standing again and shows it.
    /// </summary>
    public void ReSetup()
    {
        // ReSetup is public, so it returns at once if the menu has closed.
        if (m_Event == null)
            return;
        ShowState();
        // The reply is not read here; ShowState reads TournamentEvent.currentState again.
        ServerManager.Instance.SendMSG_GetTournamentEventInfo(resp =>
        {
            if (m_Event != null)
                ShowState();
        });
    }

    void ShowState()
    {
        TournamentEventState state = TournamentEvent.currentState;
        // Without a state, the trophies show 0 and the rank shows a dash.
        m_TxtTrophies.text = state != null ? GameUtil.FormatNumber(state.personalTrophies) : "0";
        m_TxtRank.text = state != null ? state.personalRank.ToString() : "-";
        // Fighting is allowed only in the main phase and rewards only in the post phase; in any
        // other phase both are off.
        m_ButtonFight.interactable = m_Event.schedule.state == ScheduleState.MainPhase;
        m_RewardButtons.SetActive(m_Event.schedule.state == ScheduleState.PostPhase);
    }

    protected override void Update()
    {
        if (m_Event != null)
            m_TxtTimeLeft.text = TimeStringConverter.SecToString((int)m_Event.schedule.timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
    }

    public void ButtonFight()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The event is captured, so a reply that arrives after close or after a switch to another
        // event opens nothing.
        TournamentEvent tournament = m_Event;
        ServerManager.Instance.SendMSG_tournamentGetOpponent(resp =>
        {
            if (resp == null || !resp.success || m_Event != tournament)
                return;
            m_TeamSelect.gameObject.SetActive(true);
            m_TeamSelect.Initialize(resp, tournament);
        });
    }

    public void ButtonCollectPersonalReward()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The reply goes straight to the rewards popup, which opens nothing if the reply holds no
        // rewards.
        ServerManager.Instance.SendMSG_TournamentCollectPersonalReward(resp => menu_ShowRewards.ShowRewards(resp));
    }

    public void ButtonCollectGuildReward()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        ServerManager.Instance.SendMSG_TournamentCollectGuildReward(resp => menu_ShowRewards.ShowRewards(resp));
    }

    public override void OnMenuClose()
    {
        // With the event null, Update stops writing the timer and pending replies return early.
        m_Event = null;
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
