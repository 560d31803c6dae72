/*
 * Shows one challenge event: its title, description and background, plus one row per battle in
 * GetBattles order. Each rebuild decides what a row's button does from the user's progress. A won
 * but uncollected battle collects its rewards. The first unwon battle after a won one (or the very
 * first battle) opens the hero picker while the event is in its main phase. Every other button is
 * disabled. The picked units start the battle. A successful collect shows the rewards and rebuilds
 * the rows if the menu is still open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A challenge event: its title, story and time left, and its battles in order. The next battle
/// not yet won can be fought (while the event runs); a battle won gives its reward once collected.
/// </summary>
public class menu_EventChallenge : GameMenu, IGameMenu
{
    [SerializeField] Text m_TxtTitle;
    [SerializeField] Text m_TxtDesc;
    [SerializeField] Text m_TxtTimeLeft;
    [SerializeField] SpriteSwapper m_Background;
    [SerializeField] GameObject m_BattleRowTemplate;
    [SerializeField] Transform m_BattleList;
    [SerializeField] subMenu_HeroPicker m_HeroPicker;
    [SerializeField] GameObject m_CompleteMessage;
    [SerializeField] Text m_TxtCompleteMessage;

    ChallengeEvent m_Event;
    List<GameObject> m_Rows = new List<GameObject>();

    public void Setup(ChallengeEvent challenge)
    {
        // Refresh, Update and the collect handler all read m_Event. OnMenuClose clears it.
        m_Event = challenge;
        challenge.MarkSeen();
        LocUtil.LocalizeAndAssignText(m_TxtTitle, ((ISchedulable)challenge).Title);
        LocUtil.LocalizeAndAssignText(m_TxtDesc, ((ISchedulable)challenge).Desc);
        m_Background.SetSprite(((ISchedulable)challenge).MainBackgroundImage);
        m_HeroPicker.gameObject.SetActive(false);
        Refresh();
    }

    void Refresh()
    {
        foreach (GameObject row in m_Rows)
            Destroy(row);
        m_Rows.Clear();
        // The template stays hidden. Only its clones are shown as rows.
        m_BattleRowTemplate.SetActive(false);

        ChallengeEventProgress progress = BlitzHelper.currentUser.GetChallengeEventProgress(m_Event.id);
        bool running = m_Event.schedule.state == ScheduleState.MainPhase;
        // Starts as true, so the first battle can be fought. For example, with A won, B and C
        // unwon: A collects (or is disabled if already collected), B can be fought, and C is
        // disabled because B wasn't won.
        bool previousWon = true;
        foreach (GSChallengeEventBattle battle in m_Event.GetBattles())
        {
            bool won = progress.IsCompleted(battle.id);
            bool collected = progress.IsCollected(battle.id);
            GameObject row = Instantiate(m_BattleRowTemplate, m_BattleList);
            row.SetActive(true);
            row.GetComponentInChildren<Text>().text = (battle.battleIndex + 1).ToString();
            Button button = row.GetComponentInChildren<Button>();
            // Captured per battle so each row's listener keeps its own battle.
            GSChallengeEventBattle b = battle;
            if (won && !collected)
                button.onClick.AddListener(() => Collect(b));
            else if (!won && previousWon && running)
                button.onClick.AddListener(() => OpenHeroPicker(b));
            else
                button.interactable = false;
            previousWon = won;
            m_Rows.Add(row);
        }

        bool complete = m_Event.IsComplete();
        m_CompleteMessage.SetActive(complete);
        if (complete)
            LocUtil.LocalizeAndAssignText(m_TxtCompleteMessage, m_Event.allBattlesCompleteMessage);
    }

    protected override void Update()
    {
        if (m_Event != null)
            m_TxtTimeLeft.text = TimeStringConverter.SecToString((int)m_Event.schedule.timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
    }

    void OpenHeroPicker(GSChallengeEventBattle battle)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        m_HeroPicker.gameObject.SetActive(true);
        m_HeroPicker.SetUpChallengeEventBattle(battle, () => StartBattle(battle), () => m_HeroPicker.gameObject.SetActive(false), m_Event.useOnlyProperty);
    }

    void StartBattle(GSChallengeEventBattle battle)
    {
        List<Character> units = new List<Character>();
        foreach (int unitID in m_HeroPicker.GetSelectedUnits())
        {
            Character c;
            // -1 marks an empty picker slot. IDs the user doesn't own are skipped too.
            if (unitID != -1 && BlitzHelper.currentUser.units.TryGetValue(unitID, out c))
                units.Add(c);
        }
        // The battle screen shows the event title and the battle's one-based number.
        BattleInitData.areaName = m_TxtTitle.text;
        BattleInitData.levelName = (battle.battleIndex + 1).ToString();
        BattleStart.StartBattle(battle.battleID, units, GameMode.ChallangeEvent, m_Event.id);
    }

    void Collect(GSChallengeEventBattle battle)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        ServerManager.Instance.SendMSG_eventCollectChallengeEventBattleRewards(battle.id, resp =>
        {
            menu_ShowRewards.ShowRewards(resp);
            // The response can arrive after the menu has closed and cleared m_Event. In that case
            // no rebuild happens.
            if (m_Event != null)
                Refresh();
        });
    }

    public override void OnMenuClose()
    {
        // Lets Update and a pending collect know the menu is closed.
        m_Event = null;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // The event screen takes the full screen, so both village bars are hidden.
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false);
        }
    }
}
