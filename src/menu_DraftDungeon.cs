/*
 * Builds the draft dungeon hub from DraftDungeonManager's state. Setup registers Refresh as a
 * dungeon-changed action. Refresh rebuilds one panel per floor from the hidden template and sets
 * the score, rank, hero count and button states. OnMenuClose unregisters Refresh, and so does
 * ButtonFight before leaving for battle. Update refreshes the countdown every frame. The fight
 * button takes the surviving drafted heroes into a draft dungeon battle, carrying over the health
 * each one kept.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The draft dungeon hub: one panel per floor with the player's progress, the week's time left,
/// the score and rank, and the buttons to fight the next battle, claim rewards or start over.
/// </summary>
public class menu_DraftDungeon : GameMenu, IGameMenu
{
    [SerializeField] listItem_DraftDungeonPanel m_FloorPanelTemplate;
    [SerializeField] Transform m_FloorList;
    [SerializeField] Text m_TxtTimeLeft;
    [SerializeField] Text m_TxtScore;
    [SerializeField] Text m_TxtRank;
    [SerializeField] Text m_TxtHeroesLeft;
    [SerializeField] Button m_ButtonFight;
    [SerializeField] Button m_ButtonClaimReward;
    [SerializeField] Button m_ButtonClaimWeekly;
    [SerializeField] GameObject m_LockedOverlay;
    [SerializeField] subMenu_DraftDungeonLeaderBoard m_Leaderboard;
    [SerializeField] int m_MapID;

    List<listItem_DraftDungeonPanel> m_Panels = new List<listItem_DraftDungeonPanel>();

    public void Setup()
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        // Removing before adding means calling Setup again still leaves Refresh registered only
        // once.
        ddm.RemoveDungeonChangedAction(Refresh);
        ddm.AddDungeonChangedAction(Refresh);
        // The template stays hidden. Refresh shows only its clones.
        m_FloorPanelTemplate.gameObject.SetActive(false);
        m_Leaderboard.gameObject.SetActive(false);
        Refresh();
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.DraftDungeon, true);
    }

    void Refresh()
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        // Panels are destroyed and rebuilt on every refresh, so the floor list always matches
        // GetFloors.
        foreach (listItem_DraftDungeonPanel panel in m_Panels)
            Destroy(panel.gameObject);
        m_Panels.Clear();

        List<GSDraftDungeonFloor> floors = ddm.GetFloors();
        for (int i = 0; i < floors.Count; i++)
        {
            listItem_DraftDungeonPanel panel = Instantiate(m_FloorPanelTemplate, m_FloorList);
            panel.gameObject.SetActive(true);
            panel.Initialize(floors[i], i);
            m_Panels.Add(panel);
        }

        m_TxtScore.text = ddm.GetCurrentScore().ToString();
        m_TxtRank.text = ddm.GetCurrentRank().ToString();
        m_TxtHeroesLeft.text = ddm.GetAvailableHeroCount().ToString();
        m_ButtonClaimReward.gameObject.SetActive(ddm.IsRewardAvailable());
        m_ButtonClaimWeekly.gameObject.SetActive(ddm.IsLastWeeksRewardAvailable());
        // Fighting needs the dungeon to be open, not stuck, not complete, and to have at least one
        // hero available.
        m_ButtonFight.interactable = !ddm.IsLocked() && !ddm.IsStuck() && !ddm.IsDungeonComplete() && ddm.GetAvailableHeroCount() > 0;
        UpdateTimer();
    }

    protected override void Update()
    {
        UpdateTimer();
    }

    void UpdateTimer()
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        bool locked = ddm.IsLocked();
        m_LockedOverlay.SetActive(locked);
        // While the dungeon is locked, the overlay shows and the countdown is the lock timer.
        // Otherwise it is the week's timer.
        float secs = locked ? ddm.GetLockedTimer() : ddm.GetTimer();
        // Rounds up, so 0.2 seconds left shows as one second instead of zero.
        m_TxtTimeLeft.text = TimeStringConverter.SecToString(Mathf.CeilToInt(secs), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
    }

    /// <summary>
    /// Fights the next battle with the drafted heroes still alive, at the health they kept; the
    /// battle drafts more heroes into the empty places.
    /// </summary>
    public void ButtonFight()
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        // The interactable check applies the Refresh rules even when this is called directly.
        if (!m_ButtonFight.interactable)
            return;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        List<Character> heroes = new List<Character>();
        foreach (ServerObjects.DungeonUnit unit in ddm.GetUsedCharacters().Where(u => !u.died && !u.discarded))
        {
            Character c;
            // Units the user no longer owns are skipped. No more than MAX_UNITS heroes are taken,
            // in the order of GetUsedCharacters.
            if (BlitzHelper.currentUser.units.TryGetValue(unit.unitID, out c) && heroes.Count < subMenu_HeroPicker.MAX_UNITS)
            {
                // The battle uses a duplicate, so setting hp here doesn't touch the roster's
                // character.
                Character hero = c.CreateCleanDuplicate();
                // Health is kept as a fraction. For example, maxHP 1200 with hpPct 0.45 gives hp
                // 540.
                hero.hp = Mathf.Round(hero.maxHP * unit.hpPct);
                heroes.Add(hero);
            }
        }
        // The menu goes with the village when the battle starts.
        ddm.RemoveDungeonChangedAction(Refresh);
        ddm.StartBattle();
        BattleStart.StartDraftDungeonBattle(heroes, ddm.GetEnemyGroups(), m_MapID);
    }

    public void ButtonClaimReward()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        DraftDungeonManager.Instance.ClaimFloorReward(resp => menu_ShowRewards.ShowRewards(resp));
    }

    public void ButtonClaimWeeklyReward()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        DraftDungeonManager.Instance.ClaimWeeklyReward(resp =>
        {
            menu_ShowRewards.ShowRewards(resp);
            // The rebuild runs only after the claim's response arrives, so the weekly button
            // reflects the updated state.
            Refresh();
        });
    }

    public void ButtonStartOver()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // StartOver runs before Refresh so the rebuilt panels show the reset run.
        DraftDungeonManager.Instance.StartOver();
        Refresh();
    }

    public void ButtonLeaderboard(bool lastWeek)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        m_Leaderboard.gameObject.SetActive(true);
        m_Leaderboard.SetUp(lastWeek);
    }

    public override void OnMenuClose()
    {
        // Stops dungeon changes from rebuilding a menu that is no longer open.
        DraftDungeonManager.Instance.RemoveDungeonChangedAction(Refresh);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // The hub takes the full screen, so both village bars are hidden.
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false);
        }
    }
}
