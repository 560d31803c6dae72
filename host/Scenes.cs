// What each scene that the game loads holds: the engine stand-in builds these objects when the
// scene is loaded, and fills their other serialized fields with blank placeholders. Scenes and
// prefabs are not written; only the managers and menus that the code looks for are named here.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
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
        { VillageManager.MenuType.Menu_EventChallenge, typeof(menu_EventChallenge) },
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
        { VillageManager.MenuType.Menu_EventProgression, typeof(menu_EventProgression) },
        { VillageManager.MenuType.Menu_Resupply, typeof(Menu_Resupply) },
        { VillageManager.MenuType.Menu_EventTournament, typeof(menu_EventTournament) },
        { VillageManager.MenuType.Menu_GuildGifts, typeof(menu_GuildGifts) },
    };

    public static void Register()
    {
        Engine.RegisterPrefab("LoadingManager", g => g.AddComponent<LoadingManager>());
        Engine.RegisterPrefab("ELog", g => g.AddComponent<ca.melvario.analytics.ELog>());
        Engine.RegisterPrefab("AudioListener", g => g.AddComponent<AudioListener>());
        Engine.RegisterPrefab("IntroTutorial", g => g.AddComponent<IntroTutorialManager>());
        Engine.RegisterPrefab("LanguageSourceMain", g => g.AddComponent<I2.Loc.LanguageSource>());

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
        Engine.RegisterScene("Village", () =>
        {
            VillageManager village = New<VillageManager>("VillageManager");
            village.m_villageMain = New<menu_VillageMain>("menu_VillageMain", village.transform);
            New<menu_VillageTop>("menu_VillageTop", village.transform);
            Popups();
        });
        Action villageMenus = () =>
        {
            MenuManager menus = New<MenuManager>("MenuManager");
            foreach (KeyValuePair<VillageManager.MenuType, Type> menu in MENUS)
            {
                GameObject child = new GameObject(menu.Key.ToString());
                child.transform.SetParent(menus.transform, false);
                child.AddComponent(menu.Value);
            }
        };
        Engine.RegisterScene("VillageMenus", villageMenus);
        Engine.RegisterScene("VillageMenus_Tutorial", villageMenus);
        Engine.RegisterScene("Battle", () =>
        {
            New<BattleManager>("BattleManager");
            New<DialogueManager>("DialogueManager");
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraMovementController>();
            Popups();
        });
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

    static GameObject Prefab(string name)
    {
        return Resources.Load<GameObject>(name);
    }

    static T New<T>(string name, Transform parent = null) where T : Component
    {
        GameObject g = new GameObject(name);
        if (parent != null)
            g.transform.SetParent(parent, false);
        return g.AddComponent<T>();
    }
}
