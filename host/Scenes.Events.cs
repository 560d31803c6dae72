// The event, daily goals and news screens' content that the code reaches under them, and the
// connection scene that the custom settings scene goes on to.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterEventScreens()
    {
        // The login scene under its older name: the custom settings scene's start goes on to it.
        Engine.RegisterScene("ConnectionScene", () => New<LoginManager>("LoginManager"));
    }

    /// <summary>The village's event badges: a template button showing the event's HUD icon and text; the top bar's event item readout.</summary>
    static void EventVillageContent(VillageManager village)
    {
        village.m_TrackingBadgeList = Ui<TrackingBadgeListController>("TrackingBadgeList", village.transform);
        Button badge = Ui<Button>("BadgeTemplate", village.m_TrackingBadgeList.transform);
        badge.gameObject.AddComponent<Image>();
        badge.gameObject.AddComponent<SpriteSwapper>();
        Ui<Text>("Label", badge.transform);
        Set(village.m_TrackingBadgeList, "m_BadgeTemplate", badge);
        // The top bar's readout of an event's item, beside the currencies: the item's icon and the player's count of it.
        menu_VillageTop top = village.GetComponentInChildren<menu_VillageTop>(true);
        Transform extra = Part("ExtraItems", top.transform);
        Set(top, "extraItems", extra.gameObject);
        Set(top, "m_ExtraItemIcon", Ui<SpriteSwapper>("Icon", extra));
        Set(top, "m_TxtExtra", Ui<Text>("Count", extra));
    }

    /// <summary>The goals menu's tab buttons, each with its image; the news event page's go button; the event menus' rows; the tournament's team select.</summary>
    static void EventMenuContent(GameMenu menu)
    {
        if (menu is menu_DailyGoalsAndAchievements)
            foreach (string tab in new[] { "m_DailyGoalsTabButton", "m_AchievementsTabButton" })
            {
                Button button = Ui<Button>(tab, menu.transform);
                Ui<Image>("Image", button.transform);
                Set(menu, tab, button);
            }
        // The challenge's battle row (a button showing the battle's number) and the progression
        // event's goal row (the reward's text and icon, and a collect button).
        if (menu is menu_EventChallenge)
        {
            Button row = Ui<Button>("BattleRow", menu.transform);
            Ui<Text>("Number", row.transform);
            Set(menu, "m_BattleRowTemplate", row.gameObject);
        }
        if (menu is menu_EventProgression)
        {
            GameObject row = new GameObject("GoalRow", typeof(RectTransform));
            row.transform.SetParent(menu.transform, false);
            Ui<Text>("Reward", row.transform);
            Ui<Image>("Icon", row.transform).gameObject.AddComponent<SpriteSwapper>();
            Ui<Button>("Collect", row.transform);
            Set(menu, "m_GoalRowTemplate", row);
        }
        if (menu is menu_EventTournament)
            Set(menu, "m_TeamSelect", TeamSelect(menu.transform));
        if (menu is menu_DraftDungeon)
            DraftDungeon((menu_DraftDungeon)menu);
        if (menu is menu_SideQuests)
            SideQuests((menu_SideQuests)menu);
        if (menu is menu_Mail)
        {
            NewsMenuEvent page = Ui<NewsMenuEvent>("EventPage", menu.transform);
            GameObject go = new GameObject("GoButton", typeof(RectTransform));
            go.transform.SetParent(page.transform, false);
            Ui<Button>("Button", go.transform);
            Set(page, "m_GoButton", go);
            Set(menu, "m_EventPage", page);
        }
    }

    /// <summary>
    /// The dungeon's floor panel: its title and bars each under a part of their own (the panel
    /// shows or hides those parts), one number per battle of the floor; the arena is the map fought on.
    /// </summary>
    static void DraftDungeon(menu_DraftDungeon menu)
    {
        listItem_DraftDungeonPanel panel = Ui<listItem_DraftDungeonPanel>("FloorPanel", menu.transform);
        panel.m_FloorTitle = Ui<Text>("Title", Part("TitlePart", panel.transform));
        panel.m_ProgressBarTop = Ui<Image>("Bar", Part("BarTop", panel.transform));
        panel.m_ProgressBarBot = Ui<Image>("Bar", Part("BarBot", panel.transform));
        for (int i = 0; i < panel.m_BattleNumbers.Length; i++)
            panel.m_BattleNumbers[i] = Ui<Text>("Battle" + (i + 1), panel.transform);
        panel.m_RewardIcon = Ui<SpriteSwapper>("RewardIcon", panel.transform);
        Set(menu, "m_FloorPanelTemplate", panel);
        Set(menu, "m_MapID", 113);
    }

    /// <summary>
    /// The side quest board's row (a button with the quest's name) and its team select: a slot
    /// per hero it may take and the list's hero panel, each with its portrait and its power under a part of its own.
    /// </summary>
    static void SideQuests(menu_SideQuests menu)
    {
        Button row = Ui<Button>("QuestRow", menu.transform);
        Ui<Text>("Name", row.transform);
        Set(menu, "m_QuestRowTemplate", row.gameObject);
        submenu_sideQuestTeamSelect team = Ui<submenu_sideQuestTeamSelect>("TeamSelect", menu.transform);
        team.m_UnitPanelPrefab = HeroPanel("UnitPanel", team.transform);
        team.m_PlayerUnits = new MapHeroPanel[submenu_sideQuestTeamSelect.MAX_SELECTABLE_UNITS];
        for (int i = 0; i < team.m_PlayerUnits.Length; i++)
            team.m_PlayerUnits[i] = HeroPanel("Slot" + i, team.transform);
        team.m_StartGameButton = Ui<Button>("Start", team.transform);
        team.m_StartGameButton.gameObject.AddComponent<UIDesaturater>();
        team.m_DraggableUnitTile = Portrait(team.transform);
        Set(menu, "m_TeamSelect", team);
    }

    static MapHeroPanel HeroPanel(string name, Transform parent)
    {
        MapHeroPanel panel = Ui<MapHeroPanel>(name, parent);
        panel.m_CharacterPortrait = Portrait(panel.transform);
        panel.m_HeroPower = Ui<Text>("Power", Part("PowerPart", panel.transform));
        return panel;
    }

    static SimpleCharacterPortrait Portrait(Transform parent)
    {
        SimpleCharacterPortrait portrait = Ui<SimpleCharacterPortrait>("Portrait", parent);
        portrait.gameObject.AddComponent<UIDesaturater>();
        return portrait;
    }

    static Transform Part(string name, Transform parent)
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        return g.transform;
    }

    /// <summary>
    /// The dungeon's screens in battle, hidden until shown: the pick (a choice shows the hero's name
    /// and portrait), the screen after a battle won and the one at the run's end.
    /// </summary>
    static void DraftDungeonBattle(BattleUIManager ui)
    {
        menu_DraftDungeonBattleSelect pick = Inactive<menu_DraftDungeonBattleSelect>("DraftDungeonPick", ui.transform);
        Button choice = Ui<Button>("Choice", pick.transform);
        Ui<Text>("Name", choice.transform);
        Ui<SpriteSwapper>("Portrait", choice.transform);
        Set(pick, "m_ChoiceTemplate", choice.gameObject);
        ui.draftDungeonMenu = pick;
        ui.draftDungeonPostBattle = Inactive<menu_DraftDungeonPostBattle>("DraftDungeonPostBattle", ui.transform);
        ui.draftDungeonPostRun = Inactive<menu_DraftDungeonPostRun>("DraftDungeonPostRun", ui.transform);
    }
}
