/*
 * Hosts the PvP team selection screen against one opponent, optionally inside a tournament. Setup
 * must run first: it passes the opponent data and tournament to the team select submenu, switches
 * the drag hint text for tournaments, hides the small loading indicator and records whether
 * closing should return to the village. CloseMenu then either reopens the PvP menu or not, marks
 * the menu as closing and runs an optional callback before the base close.
 */
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;
using System;

public class menu_PvpVersusMenu : GameMenu, IGameMenu
{
    public SubMenu_PvpTeamSelect m_TeamSelect;
    public bool isClosing;

    private bool m_CloseToVillage = false;
    private bool m_IsTournament = false;

    [SerializeField]
    private Text m_DragText;

    private Action m_OnCloseCallback;

    public void Setup(ServerObj_Response opponentData, TournamentEvent tournament = null, bool closeToVillage = false)
    {
        m_TeamSelect.Initialize(opponentData, tournament);
        m_IsTournament = tournament != null;

        if (m_IsTournament)
        {
            LocUtil.LocalizeAndAssignText(m_DragText, "TXT_UI_Versus_DragNDrop_Tournament");
        }

        Singleton<LoadingManager>.Instance.HideSmallLoad();
        // Read by CloseMenu: when true, closing does not reopen the PvP menu.
        m_CloseToVillage = closeToVillage;

        ChangeTopConfig();
    }

    public override void CloseMenu()
    {
        if (!m_CloseToVillage)
        {
            VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Pvp);
        }
        
        // Set before the callback runs, so code reached from the callback already sees the menu as
        // closing.
        isClosing = true;

        if (m_OnCloseCallback != null)
        {
            m_OnCloseCallback();
        }

        base.CloseMenu();
    }

    public void SetOnCloseCallback(System.Action onCloseCallback)
    {
        m_OnCloseCallback = onCloseCallback;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            if (!m_IsTournament)
            {
                // The two layouts differ only in which top-bar readouts are shown and in the
                // readout category, which is tournamentTeamSelect for tournaments.
                VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
            }
            else
            {
                VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.tournamentTeamSelect); 
            }
        }
    }

    public void ShowEventTooltip(string tooltipID)
    {
        // An empty ID opens nothing.
        if (tooltipID != string.Empty)
        {
            Core.ClickableTooltip tip = m_TeamSelect.m_InfoButton;
            RectTransform rect = tip.transform as RectTransform;
            if (rect != null)
            {
                // The tooltip opens at the screen position of the team select's info button.
                Rect r = Core.Util.ScreenRectForRectTransform(rect);
                Tooltip.Get().OpenTooltip(tooltipID, r.position);
            }
        }
    }
}
