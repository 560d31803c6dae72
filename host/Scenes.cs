// What each scene that the game loads holds: the engine stand-in builds these objects when the
// scene is loaded, and fills their other serialized fields with blank placeholders. Scenes and
// prefabs are not written; only the managers and menus that the code looks for are named here.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The class of the menu that VillageMenus holds for each menu type.</summary>
    public static readonly Dictionary<VillageManager.MenuType, Type> MENUS = new Dictionary<VillageManager.MenuType, Type>
    {
        { VillageManager.MenuType.Menu_HeroSummoner, typeof(menu_HeroSummoner) },
        { VillageManager.MenuType.Menu_HeroCollection, typeof(menu_HeroCollections) },
        { VillageManager.MenuType.Menu_Options, typeof(dmUI.menu_Options) },
        { VillageManager.MenuType.Menu_Options02, typeof(menu_Options02) },
        { VillageManager.MenuType.Menu_Shop, typeof(menu_Shop) },
        { VillageManager.MenuType.Menu_UserLevelPopup, typeof(menu_UserLevelPopup) },
        { VillageManager.MenuType.Menu_Pvp, typeof(menu_Pvp) },
        { VillageManager.MenuType.Menu_PvpBattleLogs, typeof(menu_PvpBattleLogs) },
        { VillageManager.MenuType.Menu_PvpBattleStats, typeof(menu_PvpBattleStats) },
        { VillageManager.MenuType.Menu_PvpLeaderboard, typeof(menu_PvpLeaderboard) },
        { VillageManager.MenuType.Menu_HeroGrid, typeof(menu_HeroGrid) },
        { VillageManager.MenuType.Menu_Map, typeof(menu_Map) },
        { VillageManager.MenuType.Menu_Mail, typeof(menu_Mail) },
        { VillageManager.MenuType.Menu_DailyQuests, typeof(menu_DailyGoalsAndAchievements) },
        { VillageManager.MenuType.Menu_AccountName, typeof(menu_AccountName) },
        { VillageManager.MenuType.Menu_DailyRewards, typeof(menu_DailyRewards) },
        { VillageManager.MenuType.Menu_ReceiveRewards, typeof(menu_ReceiveRewards) },
        { VillageManager.MenuType.Menu_ShowRewards, typeof(menu_ShowRewards) },
        { VillageManager.MenuType.Menu_ShopPackPreview, typeof(menu_ShopPackPreview) },
        { VillageManager.MenuType.Menu_SideQuests, typeof(menu_SideQuests) },
        { VillageManager.MenuType.Menu_OutOfPVEStamina, typeof(menu_OutOfPVEStamina) },
        { VillageManager.MenuType.Menu_PvpVersusMenu, typeof(menu_PvpVersusMenu) },
        { VillageManager.MenuType.Menu_OutOfCoins, typeof(menu_OutOfCoins) },
        { VillageManager.MenuType.Menu_OutOfCrowns, typeof(menu_OutOfCrowns) },
        { VillageManager.MenuType.Menu_OutOfKitsuneChips, typeof(menu_OutOfKitsuneChips) },
        { VillageManager.MenuType.Menu_RewardSequence, typeof(RewardSequenceScreen) },
        { VillageManager.MenuType.Menu_CurrencyFlyer, typeof(Menu_CurrencyFlyer) },
        { VillageManager.MenuType.Menu_GuildHub, typeof(menu_GuildHub) },
        { VillageManager.MenuType.Menu_Guild, typeof(menu_Guild) },
        { VillageManager.MenuType.Menu_GuildMembers, typeof(menu_GuildMembers) },
        { VillageManager.MenuType.Menu_GuildGods, typeof(menu_GuildGods) },
        { VillageManager.MenuType.Menu_EventGachaBox, typeof(menu_GachaBox) },
        { VillageManager.MenuType.Menu_ShopBuyFailed, typeof(menu_ShopBuyFailed) },
        { VillageManager.MenuType.Menu_PlayerProfile, typeof(menu_PlayerProfile) },
        { VillageManager.MenuType.Menu_HeroInfo, typeof(Menu_HeroInfo) },
        { VillageManager.MenuType.Menu_DraftDungeon, typeof(menu_DraftDungeon) },
        { VillageManager.MenuType.Menu_EventTieredGacha, typeof(Menu_TieredGacha) },
        { VillageManager.MenuType.Menu_Resupply, typeof(Menu_Resupply) },
        { VillageManager.MenuType.Menu_GuildGifts, typeof(menu_GuildGifts) },
    };

    /// <summary>
    /// The event menus: prefabs of the event menus bundle, which MenuManager loads for each
    /// scheduled event whose type names them in the EventBundle table.
    /// </summary>
    public static readonly Dictionary<VillageManager.MenuType, Type> EVENT_MENUS = new Dictionary<VillageManager.MenuType, Type>
    {
        { VillageManager.MenuType.Menu_EventChallenge, typeof(menu_EventChallenge) },
        { VillageManager.MenuType.Menu_EventProgression, typeof(menu_EventProgression) },
        { VillageManager.MenuType.Menu_EventTournament, typeof(menu_EventTournament) },
    };

    // Scene content kept in the other Scenes.*.cs files of host/.
    static partial void RegisterHeroScreens();
    static partial void RegisterSocialScreens();
    static partial void RegisterEventScreens();
    static partial void RegisterDevScenes();

    public static void Register()
    {
        RegisterHeroScreens();
        RegisterSocialScreens();
        RegisterEventScreens();
        RegisterDevScenes();
        foreach (KeyValuePair<VillageManager.MenuType, Type> menu in EVENT_MENUS)
            Engine.RegisterPrefab(menu.Key.ToString(), g => EventMenuContent((GameMenu)g.AddComponent(menu.Value)));
        // The input blocker is hidden until a wait turns it on.
        Engine.RegisterPrefab("LoadingManager", g =>
        {
            GameObject blocker = Part("InputBlocker", g.transform).gameObject;
            blocker.SetActive(false);
            g.AddComponent<LoadingManager>().m_InputBlocker = blocker;
        });
        Engine.RegisterPrefab("ELog", g => g.AddComponent<ca.melvario.analytics.ELog>());
        Engine.RegisterPrefab("AudioListener", g => g.AddComponent<AudioListener>());
        Engine.RegisterPrefab("IntroTutorial", g => g.AddComponent<IntroTutorialManager>());
        Engine.RegisterPrefab("UI/ListItems/ListItem_MapLocation", g => { g.AddComponent<RectTransform>(); g.AddComponent<ListItem_MapLocation>(); });
        Engine.RegisterPrefab("LanguageSourceMain", g => g.AddComponent<I2.Loc.LanguageSource>());
        Engine.RegisterPrefab("listItem_DailyQuest", g => { g.AddComponent<RectTransform>(); g.AddComponent<listItem_DailyQuest>(); });
        Engine.RegisterPrefab("listItem_DailyRewards", g => { g.AddComponent<RectTransform>(); g.AddComponent<listItem_DailyRewards>(); });
        Engine.RegisterPrefab("LanguageItem", g => { g.AddComponent<LanguageItem>(); g.AddComponent<I2.Loc.SetLanguage>(); });

        Engine.RegisterScene("real_start_scene", () =>
        {
            RealStartSceneManager manager = New<RealStartSceneManager>("RealStartSceneManager");
            manager.elogPrefab = Prefab("ELog");
            manager.loadingManagerPrefab = Prefab("LoadingManager");
            manager.audioListenerPrefab = Prefab("AudioListener");
        });
        Engine.RegisterScene("StartScene", () =>
        {
            StartSceneManager manager = New<StartSceneManager>("StartSceneManager");
            manager.loadingManager = Prefab("LoadingManager");
            manager.introTutorialPrefab = Prefab("IntroTutorial");
            manager.gameMode = BlitzPlayerPrefs.GameMode.Dev;
        });
        Engine.RegisterScene("SocialAccountCheck", () => New<SocialAccountCheckSceneManager>("SocialAccountCheck"));
        Engine.RegisterScene("LoginScene", () => New<LoginManager>("LoginManager"));
        Engine.RegisterScene("CustomSettings", () => New<SettingsSceneManager>("SettingsSceneManager"));
        Engine.RegisterScene("PreBattleClear", () => { });
        Engine.RegisterScene("PostBattleClear", () => { });
        Engine.RegisterScene("BattleTester", () =>
        {
            // The area dropdown shows the chosen map's name in its caption; the fight looks the map up by it.
            menu_BattleTester tester = New<menu_BattleTester>("menu_BattleTester");
            tester.areaDropdown = Ui<UnityEngine.UI.Dropdown>("AreaDropdown", tester.transform);
            tester.areaDropdown.captionText = Ui<UnityEngine.UI.Text>("Label", tester.areaDropdown.transform);
        });
        Engine.RegisterScene("Village", () =>
        {
            VillageManager village = New<VillageManager>("VillageManager");
            village.m_villageMain = New<menu_VillageMain>("menu_VillageMain", village.transform);
            Set(village, "topBarMenu", New<menu_VillageTop>("menu_VillageTop", village.transform));
            // The village's UI sits under a canvas; the hero picker shows the team in four windows.
            village.gameObject.AddComponent<Canvas>();
            village.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
            village.m_MapHeroWindows = Ui<MapHeroWindows>("MapHeroWindows", village.transform);
            village.m_MapHeroWindows.m_Windows = new MapHeroWindow[subMenu_HeroPicker.MAX_SELECTABLE_UNITS];
            for (int i = 0; i < village.m_MapHeroWindows.m_Windows.Length; i++)
            {
                MapHeroWindow window = village.m_MapHeroWindows.m_Windows[i] = new MapHeroWindow();
                foreach (FieldInfo f in typeof(MapHeroWindow).GetFields())
                {
                    if (f.FieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(f.FieldType))
                        continue;
                    GameObject part = new GameObject(f.Name, typeof(RectTransform));
                    part.transform.SetParent(village.m_MapHeroWindows.transform, false);
                    f.SetValue(window, f.FieldType == typeof(GameObject) ? part : (object)(part.GetComponent(f.FieldType) ?? part.AddComponent(f.FieldType)));
                }
            }
            EventVillageContent(village);
            SocialVillage(village);
            HeroVillageContent(village);
            Popups();
        });
        Action villageMenus = () =>
        {
            MenuManager menus = New<MenuManager>("MenuManager");
            foreach (KeyValuePair<VillageManager.MenuType, Type> menu in MENUS)
            {
                GameObject child = new GameObject(menu.Key.ToString(), typeof(RectTransform));
                child.transform.SetParent(menus.transform, false);
                child.AddComponent(menu.Value);
                if (menu.Key == VillageManager.MenuType.Menu_Map)
                    Map(child.GetComponent<menu_Map>());
                if (menu.Key == VillageManager.MenuType.Menu_UserLevelPopup)
                    LevelUp(child.GetComponent<menu_UserLevelPopup>());
                HeroMenuContent(child.GetComponent<GameMenu>());
                EventMenuContent(child.GetComponent<GameMenu>());
            }
            // The options menu lists one language item per language, made from this prefab.
            typeof(menu_Options02).GetField("m_LanguageItemPrefab", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(menus.GetComponentInChildren<menu_Options02>(true), Prefab("LanguageItem"));
            SocialMenus(menus);
        };
        Engine.RegisterScene("VillageMenus", villageMenus);
        Engine.RegisterScene("VillageMenus_Tutorial", villageMenus);
        // A battle's models and maps: a fighter's root holds BattleChar and DeathEffects2; a map's
        // RailManager has a player rail of one segment per wave, waypoints 15 units apart along +z.
        foreach (string model in new[] { "Char_Knight", "Char_Druid", "Char_Mage", "Char_Rogue", "Char_Blob", "Char_Crab", "Char_SandGolem", "Char_Defeat", "Char_Avatar" })
            Engine.RegisterPrefab(model, g => { g.AddComponent<BattleChar>().characterCollider = g.AddComponent<CapsuleCollider>(); g.AddComponent<DeathEffects2>(); });
        foreach (string map in new[] { "Env_Beach", "Env_Dunes", "Env_Arena" })
            Engine.RegisterPrefab(map, g =>
            {
                Rail rail = New<Rail>("PlayerRail", g.transform);
                Segment[] segments = new Segment[3];
                for (int i = 0; i < segments.Length; i++)
                {
                    segments[i] = New<Segment>("Sg" + i, rail.transform);
                    segments[i].mWaypoints = new Waypoint[2];
                    for (int w = 0; w < 2; w++)
                    {
                        segments[i].mWaypoints[w] = New<Waypoint>("Wp" + w, segments[i].transform);
                        segments[i].mWaypoints[w].transform.position = new Vector3(0f, 0f, 15f * (i + w));
                    }
                }
                rail.SetSegments(segments);
                rail.SetBossSegment(segments[segments.Length - 1]);
                g.AddComponent<RailManager>().m_PlayerRail = rail;
            });
        // A skill row of the battle's bottom panel: its description carries the skill's effect tooltips, which a tap on the row shows.
        Engine.RegisterPrefab("TeamPanelSkill", g =>
        {
            UnityEngine.UI.Text description = Ui<UnityEngine.UI.Text>("Description", g.transform);
            SkillTooltips(g, description.gameObject.AddComponent<ContextualTooltip>());
            g.AddComponent<TeamPanelSkill>().description = description;
        });
        // One effect's tooltip, as ContextualTooltip stacks them.
        Engine.RegisterPrefab("MultiTip", g => g.AddComponent<MultiTip>().m_RectTransform = (RectTransform)g.transform);
        // A fighter's ring: its billboard follows the fighter and faces the main camera, both found at run time.
        Engine.RegisterPrefab("CharIndicator", g =>
        {
            g.AddComponent<CharIndicator>();
            Billboard billboard = New<Billboard>("Billboard", g.transform);
            Engine.LeaveEmpty(billboard, "m_Camera");
            Engine.LeaveEmpty(billboard, "m_Origin");
        });
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH, g => { g.AddComponent<RectTransform>(); ItemIcon(g.AddComponent<listItem_GenericItem>()); g.AddComponent<TooltipButton>(); });
        // A hero-piece reward: its idle effect's skeleton takes the hero's affinity skin.
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_HERO_PIECE_RESOURCES_PATH, g => g.AddComponent<listItem_HeroPiece>().m_IdleFX = Ui<Spine.Unity.SkeletonGraphic>("IdleFX", g.transform).gameObject);
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_GENERICNAMED_RESOURCES_PATH, g => { g.AddComponent<RectTransform>(); ItemIcon(g.AddComponent<listItem_GenericItemNamed>()); });
        Engine.RegisterScene("Battle", () =>
        {
            BattleManager battle = New<BattleManager>("BattleManager");
            battle.characterTurnManager = New<CharTurnManager>("CharTurnManager", battle.transform);
            battle.characterTurnManager.indicatorManager = New<CharIndicatorManager>("CharIndicatorManager", battle.transform);
            battle.characterTurnManager.indicatorManager.indicatorPrefab = Prefab("CharIndicator");
            BattleUIManager ui = New<BattleUIManager>("BattleUIManager");
            ui.bm = battle;
            Set(battle, "battleUIManager", ui);
            New<UnityEngine.UI.CanvasScaler>("Canvas", ui.transform);
            // The last enemy the player aimed at is set by the battle itself.
            Engine.LeaveEmpty(ui, "lastEnemyTarget");
            SkillPanel(ui);
            // The wave text sits in a panel of its own, which a boss wave hides.
            ui.progressText = Ui<UnityEngine.UI.Text>("WaveText", Part("WavePanel", ui.transform));
            // The bottom panel shows the chosen fighter: its status bar and one skill row per skill.
            ui.bottomPanel = New<TeamPanel>("BottomPanel", ui.transform);
            ui.bottomPanel.m_StatusBar = StatusBar(ui.bottomPanel.transform);
            ui.bottomPanel.skillPrefab = Prefab("TeamPanelSkill");
            // The skill rows' tooltips stack in the panel's skill info popup.
            ui.bottomPanel.skillInfoPopup = Part("SkillInfoPopup", ui.bottomPanel.transform).gameObject;
            // The popup's close catcher is shown only while the popup is open.
            ui.bottomPanel.closeSkillInfoPopup = Part("CloseSkillInfoPopup", ui.bottomPanel.transform).gameObject;
            ui.bottomPanel.closeSkillInfoPopup.SetActive(false);
            ui.battleOptionsMenu = New<menu_BattleOptions>("menu_BattleOptions");
            ui.battleOptionsMenu.m_BattleUIManager = ui;
            ui.rewardSequencePVE = New<RewardSequencePVE>("RewardSequencePVE", ui.transform);
            ui.rewardSequencePVE.m_BattleUI = ui.battleOptionsMenu;
            ui.rewardSequencePVE.m_PlayerLevelProgressBar = New<UnityEngine.UI.Image>("PlayerLevelProgressBar", ui.rewardSequencePVE.transform);
            ui.rewardSequencePVE.m_PlayerLevelProgressBar.gameObject.AddComponent<UITintable>();
            // The player's name sits in a profile panel of its own, which a win without player XP hides.
            ui.rewardSequencePVE.m_PlayerProfileName = Ui<UnityEngine.UI.Text>("PlayerProfileName", Part("PlayerProfile", ui.rewardSequencePVE.transform));
            // The PvP results play on top of the battle's UI, which fades out and is hidden under them.
            ui.rewardSequencePVP = New<RewardSequencePVP2>("RewardSequencePVP");
            PvpResults(ui.rewardSequencePVP);
            ui.playerCharacterUIHandlers = new DMCharacterUIHandler[4];
            ui.opponentCharacterUIHandlers = new DMCharacterUIHandler[6];
            for (int i = 0; i < ui.opponentCharacterUIHandlers.Length; i++)
            {
                if (i < ui.playerCharacterUIHandlers.Length)
                    ui.playerCharacterUIHandlers[i] = Overhead("Player" + i, ui.transform);
                ui.opponentCharacterUIHandlers[i] = Overhead("Opponent" + i, ui.transform);
            }
            ui.bossCharacterUIHandler = Overhead("Boss", ui.transform);
            DraftDungeonBattle(ui);
            New<DialogueManager>("DialogueManager");
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraMovementController>();
            Popups();
        });
    }

    /// <summary>The battle's skill panel: one button per skill a hero holds, each with its icon and cooldown text.</summary>
    static void SkillPanel(BattleUIManager ui)
    {
        SkillSelectionPanelBehaviour panel = ui.skillSelectionPanel = Ui<SkillSelectionPanelBehaviour>("SkillSelectionPanel", ui.transform);
        const int buttons = 4;
        panel.m_SkillButtons = new UnityEngine.UI.Button[buttons];
        panel.m_SkillIcons = new SpriteSwapper[buttons];
        panel.m_CooldownTexts = new UnityEngine.UI.Text[buttons];
        for (int i = 0; i < buttons; i++)
        {
            panel.m_SkillButtons[i] = Ui<UnityEngine.UI.Button>("Skill" + i, panel.transform);
            panel.m_SkillIcons[i] = Ui<UnityEngine.UI.Image>("Icon", panel.m_SkillButtons[i].transform).gameObject.AddComponent<SpriteSwapper>();
            panel.m_CooldownTexts[i] = Ui<UnityEngine.UI.Text>("Cooldown", panel.m_SkillButtons[i].transform);
        }
    }

    /// <summary>A skill's effect tooltips: made of the tooltip prefab, shown by a tap on the skill.</summary>
    static void SkillTooltips(GameObject skill, ContextualTooltip tooltips)
    {
        tooltips.m_TooltipToInstantiate = Prefab("MultiTip");
        SkillTooltipTap tap = skill.AddComponent<SkillTooltipTap>();
        tap.m_Button = skill.AddComponent<UnityEngine.UI.Button>();
        tap.m_Tooltips = tooltips;
    }

    /// <summary>The tooltips and popups that a screen finds through their Get().</summary>
    static void Popups()
    {
        New<Tooltip>("Tooltip");
        New<PetTooltip>("PetTooltip");
        New<StatTooltip>("StatTooltip");
        New<RewardTooltip>("RewardTooltip");
        New<ScrollingText>("ScrollingText");
    }

    /// <summary>The map's difficulty buttons, hero picker (team select), quick loot button and quick loot popup.</summary>
    static void Map(menu_Map map)
    {
        MapDifficultyButton[] buttons = new MapDifficultyButton[DB.BattleDB.DIFFICULTY_COUNT];
        for (int i = 0; i < buttons.Length; i++)
            buttons[i] = Ui<MapDifficultyButton>("Difficulty" + i, map.transform);
        typeof(menu_Map).GetField("m_DifficultyButtons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, buttons);
        subMenu_HeroPicker picker = Ui<subMenu_HeroPicker>("HeroPicker", map.transform);
        picker.m_OpponentProperties = new UnityEngine.UI.Image[5];
        for (int i = 0; i < picker.m_OpponentProperties.Length; i++)
            picker.m_OpponentProperties[i] = Ui<UnityEngine.UI.Image>("Property" + i, picker.transform);
        picker.m_FriendIcons = new UnityEngine.UI.Image[subMenu_HeroPicker.MAX_SELECTABLE_UNITS];
        for (int i = 0; i < picker.m_FriendIcons.Length; i++)
        {
            picker.m_FriendIcons[i] = Ui<UnityEngine.UI.Image>("FriendIcon" + i, picker.transform);
            Ui<UnityEngine.UI.Text>("FriendLevel", picker.m_FriendIcons[i].transform);
        }
        // The hero list's viewport is large enough to show every hero's panel at once.
        ScrollBox2 heroes = Ui<ScrollBox2>("ScrollBox", picker.transform);
        ((RectTransform)heroes.transform).sizeDelta = new Vector2(500f, 5000f);
        Set(picker, "m_ScrollBox", heroes);
        picker.m_UnitPanelPrefab = Ui<MapHeroPanel>("UnitPanel", picker.transform);
        picker.m_UnitPanelPrefab.m_CharacterPortrait = Ui<SimpleCharacterPortrait>("Portrait", picker.m_UnitPanelPrefab.transform);
        picker.m_UnitPanelPrefab.m_CharacterPortrait.gameObject.AddComponent<UIDesaturater>();
        picker.gameObject.SetActive(false);
        typeof(menu_Map).GetField("m_HeroPickerPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(map, picker);
        map.m_QuickButton = Ui<UnityEngine.UI.Button>("QuickButton", map.transform).gameObject;
        map.m_QuickButton.AddComponent<UIDesaturater>();
        DB.SubMenu_QuickLoot quickLoot = Ui<DB.SubMenu_QuickLoot>("QuickLoot", map.transform);
        quickLoot.m_MenuMap = map;
        quickLoot.m_GenericItemPanel = Ui<listItem_GenericItem>("GenericItemPanel", quickLoot.transform).gameObject;
        listItem_HeroPiece piece = Ui<listItem_HeroPiece>("HeroPiecePanel", quickLoot.transform);
        piece.m_IdleFX = Ui<Spine.Unity.SkeletonGraphic>("IdleFX", piece.transform).gameObject;
        quickLoot.m_HeroPiecePanel = piece.gameObject;
        quickLoot.gameObject.SetActive(false);
        map.m_QuickLoot = quickLoot.gameObject;
    }

    /// <summary>The level-up popup's sequence: banner text, animation, and three reward and three unlock slots.</summary>
    static void LevelUp(menu_UserLevelPopup popup)
    {
        LevelUpSequence sequence = Inactive<LevelUpSequence>("LevelUpSequence", popup.transform);
        sequence.gameObject.AddComponent<RectTransform>();
        sequence.gameObject.AddComponent<Canvas>();
        sequence.sequenceNewGo = (RectTransform)Ui<CanvasGroup>("SequenceNew", sequence.transform).transform;
        sequence.m_SkeletonAnimation = New<Spine.Unity.SkeletonAnimation>("Skeleton", sequence.transform);
        sequence.m_TxtNewUserLvl = Ui<UnityEngine.UI.Text>("NewUserLevel", sequence.transform);
        for (int i = 0; i < 3; i++)
        {
            sequence.m_RewardSlots.Add(Ui<CanvasGroup>("Reward" + i, sequence.sequenceNewGo).transform);
            sequence.m_UnlockSlots.Add(Ui<CanvasGroup>("Unlock" + i, sequence.sequenceNewGo).transform);
            sequence.m_UnlockSlots[i].gameObject.AddComponent<UITintFromSlot>();
        }
        Set(popup, "m_LevelUpPrefab", sequence);
    }

    /// <summary>The PvP results screen: a canvas, its texts, icons, arrows and sequences, and three reward slots.</summary>
    static void PvpResults(RewardSequencePVP2 pvp)
    {
        pvp.gameObject.AddComponent<RectTransform>();
        pvp.gameObject.AddComponent<Canvas>();
        Engine.FillPlaceholders(pvp);
        pvp.m_RewardSlot1 = PvpRewardSlot(pvp.transform);
        pvp.m_RewardSlot2 = PvpRewardSlot(pvp.transform);
        pvp.m_RewardSlot3 = PvpRewardSlot(pvp.transform);
    }

    static RewardSequencePVP2.RewardSlot PvpRewardSlot(Transform parent)
    {
        RewardSequencePVP2.RewardSlot slot = new RewardSequencePVP2.RewardSlot();
        slot.m_RewardImage = Ui<UnityEngine.UI.Image>("RewardImage", parent).gameObject.AddComponent<SpriteSwapper>();
        slot.m_QuantityText = Ui<UnityEngine.UI.Text>("Quantity", parent);
        slot.m_RewardText = Ui<UnityEngine.UI.Text>("RewardText", parent);
        return slot;
    }

    /// <summary>An item icon's image and quantity text.</summary>
    static void ItemIcon(Component item)
    {
        Set(item, "m_Img", Ui<UnityEngine.UI.Image>("Img", item.transform).gameObject.AddComponent<SpriteSwapper>());
        Set(item, "m_TxtQuantity", Ui<UnityEngine.UI.Text>("Quantity", item.transform));
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        return g.AddComponent<T>();
    }

    static GameObject Prefab(string name)
    {
        return Resources.Load<GameObject>(name);
    }

    /// <summary>A fighter's overhead panel with its status bar.</summary>
    static DMCharacterUIHandler Overhead(string name, Transform parent)
    {
        DMCharacterUIHandler panel = New<DMCharacterUIHandler>(name, parent);
        Set(panel, "m_StatusBar", StatusBar(panel.transform));
        return panel;
    }

    /// <summary>A status bar lays its status icons out in a UILayout.</summary>
    static DMStatusBar StatusBar(Transform parent)
    {
        DMStatusBar bar = New<DMStatusBar>("StatusBar", parent);
        Set(bar, "m_StatusPanelParent", New<UILayout>("StatusPanels", bar.transform).transform);
        return bar;
    }

    /// <summary>A serialized private field that the scene fills.</summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }

    static T Inactive<T>(string name, Transform parent) where T : Component
    {
        T c = New<T>(name, parent);
        c.gameObject.SetActive(false);
        return c;
    }

    static T New<T>(string name, Transform parent = null) where T : Component
    {
        GameObject g = new GameObject(name);
        if (parent != null)
            g.transform.SetParent(parent, false);
        return g.AddComponent<T>();
    }
}

/// <summary>
/// A skill's tap as its prefab sets it: the skill's button shows its effect tooltips (on each copy
/// too, as a prefab's persistent call).
/// </summary>
public class SkillTooltipTap : MonoBehaviour
{
    public UnityEngine.UI.Button m_Button;
    public ContextualTooltip m_Tooltips;

    void Awake()
    {
        m_Button.onClick.AddListener(m_Tooltips.DisplayTooltipsSimultaneously);
    }
}
