/*
 * Runs the village screen as a singleton MonoBehaviour: it opens, tracks and closes menus by
 * MenuType, shows or hides the top, left and bottom bars, and passes currency, level, unit and
 * quick-loot events to the village main menu. Awake must run before StartInitialization. That
 * method loads schedule-based readout overrides, subscribes the event handlers, sizes the cameras
 * and queues a menu for the last game mode, then sets the ready flag that the button handlers
 * check. Open menus are kept in an array indexed by MenuType and in a dictionary keyed by runtime
 * class. Menus that implement IGameMenu also join an ordered stack whose last entry configures the
 * bars. Update counts down to the daily key check, restores the bars once each time the stack
 * empties, and runs the menu queue while no popup is showing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ServerObjects;
using UI;
using UnityEngine;
using ca.melvario.analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class VillageManager : MonoBehaviour {
    /// <summary>
    /// The values use default 0-based numbering, and GetMenu and OpenMenuInternal cast them
    /// straight to indexes into m_GameMenus. A value given an explicit number at or above the
    /// member count would index past the array's end.
    /// </summary>
    public enum MenuType {
        /// <summary>
        /// Menu_None still owns slot 0 and is visited by CloseAllMenusExcept like any other value.
        /// </summary>
        Menu_None,
        Menu_HeroSummoner,
        Menu_HeroCollection,
        Menu_Options,
        Menu_Options02,
        Menu_Shop,
        Menu_UserLevelPopup,
        Menu_Pvp,
        Menu_PvpBattleLogs,
        Menu_PvpBattleStats,
        Menu_PvpLeaderboard,
        Menu_EventLeaderboard,
        Menu_HeroGrid,
        Menu_Map,
        Menu_Mail,
        Menu_DailyQuests,
        Menu_AccountName,
        Menu_EventChallenge,
        Menu_DailyRewards,
        Menu_ReceiveRewards,
        Menu_ShowRewards,
        Menu_ShopPackPreview,
        Menu_SideQuests,
        Menu_OutOfPVEStamina,
        Menu_PvpVersusMenu,
        Menu_OutOfCoins,
        Menu_OutOfCrowns,
        Menu_OutOfKitsuneChips,
        Menu_RewardSequence,
        Menu_CurrencyFlyer,
        Menu_GuildHub,
        Menu_Guild,
        Menu_GuildMembers,
        Menu_GuildGods,
        Menu_EventGachaBox,
        Menu_ShopBuyFailed,
        Menu_PlayerProfile,
        Menu_HeroInfo,
        Menu_EventNews,
        Menu_DraftDungeon,
        Menu_EventTieredGacha,
        Menu_EventInvasion,
        Menu_EventProgression,
        Menu_Resupply,
        Menu_EventTournament,
        Menu_EventXP,
        Menu_EventLeaderboardRewards,
        Menu_GuildGifts,
    };

    /// <summary>
    /// Enum.GetValues returns the values ordered by value, so this array is 0..N-1 in declaration
    /// order. It sets the length of m_GameMenus and is the loop domain for CloseAllMenusExcept.
    /// </summary>
    public static readonly VillageManager.MenuType[] ALL_MENU_TYPES = System.Enum.GetValues(typeof(VillageManager.MenuType)) as VillageManager.MenuType[];
    /// <summary>
    /// Awake assigns this and OnDestroy clears it, so it is null before the first Awake and after
    /// the village object is destroyed.
    /// </summary>
    private static VillageManager s_Instance;

    /// <summary>
    /// A public, mutable static list of asset bundle names for other loaders. The last entry comes
    /// from MenuManager so the event menus bundle name is defined in one place.
    /// </summary>
    public static List<string> REQUIRED_BUNDLE_LIST = new List<string>()
    {
        "sprite_hero_bundle",
        "sprite_storyavatar_bundle",
        "sprite_background_bundle",
        "sprite_property_bundle",
        "sprite_itemandcurrency_bundle",
        "sprite_skill_bundle",
        "sprite_shared_ui",
        "shared_menus_village",
        "sprite_storeicon_bundle",
        "sprite_healthbars_bundle",
        "sprite_pet_bundle",
        "prefab_summonkeys",
        "sprite_status_bundle",
		"sprite_status_bundle",
		"pets_animated_bundle",
		MenuManager.EVENT_MENUS_BUNDLE_NAME,
	};
    /// <summary>
    /// Scene bundle names exposed as static read-only strings for code outside this class.
    /// </summary>
    public static readonly string VILLAGE_SCENE_BUNDLE = "scene_village";
    public static readonly string MENUS_SCENE_BUNDLE = "scene_menus_village";
    public static readonly string TUTORIAL_SCENE_BUNDLE = "scene_menus_tutorial";

    /// <summary>
    /// OpenMenuInternal chooses among these three parents using the POPUP_MENUS and OVERLAY_MENUS
    /// lists below, with m_MenuParent as the fallback.
    /// </summary>
    public Transform m_MenuParent;
    public Transform m_PopupParent;
    public Transform m_OverlayParent;
    public Transform m_HeroModelAnchor;
    public Transform m_HeroModelAnchorRight;

    public MapHeroWindows m_MapHeroWindows;
    public DailyRewardsHeroWindow m_DailyRewardsHeroWindow;

    /// <summary>
    /// If this is left unassigned, Update adds a SummonKeyNotifier to the first MotherKey in the
    /// scene and stores it here.
    /// </summary>
    public SummonKeyNotifier m_SummonAlertKey;
    public Transform m_CharacterCamera;
    public GameObject m_TargetCoin;
    public GameObject m_TargetCrown;
    public GameObject m_TargetQuickLoot;
    public GameObject m_TargetStamina;
    public GameObject bottomUI;

    public GameObject m_DarkSummonBG;

    /// <summary>
    /// StartInitialization instantiates the village model through this handler.
    /// SetVillageModelVisible later toggles the handler's m_VillageModel.
    /// </summary>
    public VillageModelAssetHandler m_assetHandler;

    public IdleCharacterManager m_IdleCharacterManager;

    /// <summary>
    /// One slot per MenuType. A slot is null until the menu is opened and again after CloseMenu,
    /// even for menus that are only deactivated and not destroyed.
    /// </summary>
    private GameMenu[] m_GameMenus = new GameMenu[ALL_MENU_TYPES.Length];
    /// <summary>
    /// Ordered list of open IGameMenu menus with no duplicates. The last element is treated as the
    /// top and is asked to reapply its bar configuration whenever the list changes.
    /// </summary>
    private List<IGameMenu> m_MenuStack = new List<IGameMenu>();
    /// <summary>
    /// Holds one menu per runtime class. If two MenuTypes resolve to the same class, the later open
    /// replaces the entry, and closing either of them removes it.
    /// </summary>
    private Dictionary<System.Type, GameMenu> m_TypeMenus = new Dictionary<System.Type, GameMenu>();


    public menu_VillageMain m_villageMain;
    [SerializeField] menu_VillageTop topBarMenu;
    [SerializeField] Canvas topBarCanvas;
    [SerializeField] GameObject topBar2;
    [SerializeField] GameObject topLeft;
    public Canvas mainCanvas;

    public GameObject m_SummonerClickBox;

    public Camera villageCamera;
    public Camera summonCamera;
    public Camera fxCamera;

    public SpriteRenderer cameraCoverSprite;

    public Button m_ButtonWorld;
    public Button m_ButtonHeroes;
    public Button m_ButtonSummon;
    public Button m_ButtonStore;
    public Button m_ButtonArena;
    public Button m_ButtonGoals;
    public Button m_ButtonQuests;
    public Button m_ButtonGuilds;
    public Button m_ButtonDraftDungeon;

    /// <summary>
    /// False from Awake until the end of StartInitialization. The button handlers and the menu
    /// queue do nothing while it is false.
    /// </summary>
    private bool m_VillageReady;
    /// <summary>
    /// True once Update has restored the bars for the current empty stack. Adding to the stack or
    /// assigning ReadoutOverride sets it back to false.
    /// </summary>
    private bool m_StackEmptyReset = false;

    /// <summary>
    /// Seconds left until the free-summon reset. It counts down only while checkTimedKey is true.
    /// </summary>
    private float timedKeyTimer = -1;
    private bool checkTimedKey = false;

    public Camera menuGuildHubCamera;
    public Camera menuGuildCamera;
    public Camera[] guildGodCameras;

    public Camera shopPackCamera;
    public Transform shopPackHeroAnchor;

    /// <summary>
    /// This static survives scene reloads. It stays true until the first VillageManager is
    /// destroyed and stays false after that for the rest of the process.
    /// </summary>
    static bool firstSessionVillageLoad = true;
    public bool IsFirstVillageLoad { get { return firstSessionVillageLoad; } }
    public TrackingBadgeListController m_TrackingBadgeList;
    public bool hasSeenRateUsThisSession = false;

    [SerializeField] DailyGoalTipBanner m_DailyGoalTipBanner;

    /// <summary>
    /// After any close, CloseMenu hides the village model if any of these menus is still open.
    /// </summary>
    private static readonly VillageManager.MenuType[] HIDE_VILLAGE_MODEL_MENUS = { VillageManager.MenuType.Menu_HeroCollection, VillageManager.MenuType.Menu_Shop, VillageManager.MenuType.Menu_Pvp, VillageManager.MenuType.Menu_HeroGrid, VillageManager.MenuType.Menu_Map, VillageManager.MenuType.Menu_PvpVersusMenu };

    public TooltipButton guildButtonTooltip;

    public GameObject ChatObject;

    /// <summary>
    /// Every opened menu is reported to this queue. Update ticks it only when the village is ready
    /// and no popup is active.
    /// </summary>
    private VillageMenuQueue m_MenuQueue = new VillageMenuQueue();

    /// <summary>
    /// Filled by LoadFlags with MAXFLAGS guild badge sprite names: "badge_flat_01" through
    /// "badge_flat_76".
    /// </summary>
    public List<string> flags = new List<string>();
    private const int MAXFLAGS = 76;

    /// <summary>
    /// Kept index-aligned with languages: each list gets fourteen entries in the same language
    /// order.
    /// </summary>
    public List<string> languageFlags = new List<string>();

    public List<string> languages = new List<string>();

    /// <summary>
    /// Menus in this list are parented under m_PopupParent when first created.
    /// </summary>
    readonly static List<VillageManager.MenuType> POPUP_MENUS = new List<VillageManager.MenuType>()
    {
        VillageManager.MenuType.Menu_UserLevelPopup,
        VillageManager.MenuType.Menu_ShopPackPreview,
        VillageManager.MenuType.Menu_EventGachaBox,
        VillageManager.MenuType.Menu_ShopBuyFailed
    };

    /// <summary>
    /// Menus in this list are parented under m_OverlayParent when first created.
    /// </summary>
    readonly static List<VillageManager.MenuType> OVERLAY_MENUS = new List<VillageManager.MenuType>()
    {
        VillageManager.MenuType.Menu_OutOfPVEStamina,
        VillageManager.MenuType.Menu_OutOfCoins,
        VillageManager.MenuType.Menu_OutOfCrowns,
        VillageManager.MenuType.Menu_OutOfKitsuneChips,
        VillageManager.MenuType.Menu_HeroInfo,
        VillageManager.MenuType.Menu_PlayerProfile
    };

    readonly static List<VillageManager.MenuType> SHOW_LOADING_MENUS = new List<VillageManager.MenuType>()
    {
        VillageManager.MenuType.Menu_Shop,
        VillageManager.MenuType.Menu_HeroGrid,
        VillageManager.MenuType.Menu_Map
    };

    /// <summary>
    /// Menus in this list are not reparented at all, so they keep whatever parent their instance
    /// already has.
    /// </summary>
    readonly static List<VillageManager.MenuType> WORLD_SPACE_MENUS = new List<VillageManager.MenuType>()
    {
        VillageManager.MenuType.Menu_RewardSequence,
    };

    /// <summary>
    /// Can be null before Awake or after OnDestroy. TryGetMenu and MenuQueue guard against that;
    /// the other static callers do not.
    /// </summary>
    public static VillageManager Instance { get { return s_Instance; } }

    /// <summary>
    /// Hides the two hero windows and switches off every guild camera. The switch-off also releases
    /// any render textures those cameras still hold.
    /// </summary>
    void Awake()
    {
        s_Instance = this;
        m_VillageReady = false;
        m_MapHeroWindows.gameObject.SetActive(false);
        m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        this.SetGuildGodCameras(false);
        this.SetGuildHubCamera(false);
        this.SetGuildCamera(false);
        
    }

    public void SetChatActive(bool state)
    {
        if (ChatObject != null)
        {
            ChatObject.SetActive(state);
        }
    }

    /// <summary>
    /// Turning the camera off also releases its target texture and detaches it. Once detached, the
    /// camera renders to the screen unless a texture is assigned again before it is re-enabled.
    /// </summary>
    public void SetGuildHubCamera(bool enable)
    {
        menuGuildHubCamera.gameObject.SetActive(enable);
        if (!enable && menuGuildHubCamera.targetTexture != null)
        {
            menuGuildHubCamera.targetTexture.Release();
            menuGuildHubCamera.targetTexture = null;
        }
    }

    public void SetGuildCamera(bool enable)
    {
        menuGuildCamera.gameObject.SetActive(enable);
        if (!enable && menuGuildCamera.targetTexture != null)
        {
            menuGuildCamera.targetTexture.Release();
            menuGuildCamera.targetTexture = null;
        }
    }

    /// <summary>
    /// Applies the same enable and release rule as SetGuildCamera to each camera in
    /// guildGodCameras.
    /// </summary>
    public void SetGuildGodCameras(bool enable)
    {
        foreach(Camera camera in this.guildGodCameras)
        {
            camera.gameObject.SetActive(enable);
            if (!enable && camera.targetTexture != null)
            {
                camera.targetTexture.Release();
                camera.targetTexture = null;
            }
        }
    }

    /// <summary>
    /// The ReadoutEvent currently applied to the top bar readout. It is null when no override is
    /// active.
    /// </summary>
    private ReadoutEvent readoutOverride;
	/// <summary>
	/// At most one event per readout category. StartInitialization keeps the first scheduled event
	/// it sees for each category.
	/// </summary>
	private Dictionary<ReadoutEvent.ReadoutCategory , ReadoutEvent> m_ReadoutOverrides = new Dictionary<ReadoutEvent.ReadoutCategory, ReadoutEvent>();
	/// <summary>
	/// The category whose override is applied, or Null when none is. SetTopVisible compares against
	/// it to skip repeat work.
	/// </summary>
	private ReadoutEvent.ReadoutCategory currentCategory = ReadoutEvent.ReadoutCategory.Null;

    public ReadoutEvent ReadoutOverride
    {
        get
        {
            return readoutOverride;
        }
        set
        {
            // Clearing the flag makes Update restore the default bars again the next time the menu
            // stack is empty.
            m_StackEmptyReset = false;
            this.readoutOverride = value;
        }
    }

    /// <summary>
    /// Returns null when no VillageManager exists, so static callers must check before queueing.
    /// </summary>
    public static VillageMenuQueue MenuQueue { get { return s_Instance != null ? s_Instance.m_MenuQueue : null; } }

    public bool IsReady()
    {
        return m_VillageReady;
    }

    /// <summary>
    /// Returns false while the tutorial level-up display is showing, and otherwise whenever any
    /// tracked menu is active.
    /// </summary>
    public bool AtVillageHome()
    {
        if (IntroTutorialManager.isShowingLevelUp)
        {
            return false;
        }

        return !this.IsAnyMenuOpen();
    }

    /// <summary>
    /// Uses activeInHierarchy, so a stored menu under an inactive parent counts as closed.
    /// </summary>
    public bool IsAnyMenuOpen()
    {
        foreach (GameMenu menu in m_GameMenus)
        {
            if (menu != null)
            {
                if (menu.gameObject.activeInHierarchy)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the slot twice. The null test must come first because the second read dereferences the
    /// menu.
    /// </summary>
    public bool IsMenuOpen(VillageManager.MenuType menuType)
    {
        return (GetMenu(menuType) != null) && (GetMenu(menuType).gameObject.activeInHierarchy);
    }

	/// <summary>
	/// No range check: a MenuType cast from an out-of-range int throws IndexOutOfRangeException.
	/// Returns null when the menu is closed.
	/// </summary>
	public GameMenu GetMenu(VillageManager.MenuType menuType)
	{
		return m_GameMenus[(int)menuType];
	}

	/// <summary>Gets the menu of single instance classes based OFF of the menu's type, per the type of the generic specified.</summary>
    public T GetMenu<T>() where T : GameMenu
	{
        GameMenu menu = null;
        m_TypeMenus.TryGetValue(typeof(T), out menu);
		return menu as T;
    }

    /// <summary>
    /// The menuType argument is ignored. For example, GetMenu&lt;menu_Shop&gt;(Menu_HeroGrid) still
    /// returns the open shop.
    /// </summary>
    [System.ObsoleteAttribute("Use GetMenu<T>() instead, passing in MenuType is no longer needed")]
    public T GetMenu<T>(VillageManager.MenuType menuType) where T : GameMenu
	{
		return this.GetMenu<T>();
	}

	/// <summary>Safely gets the single menu instance of that type. (Avoids the Instance null-check duplicates)</summary>
    public static T TryGetMenu<T>() where T : GameMenu
    {
		return (s_Instance != null) ? s_Instance.GetMenu<T>() : null;
    }

    /// <summary>
    /// A menu already on the stack keeps its position. Either way, whichever menu is last then
    /// reapplies its top configuration. For example, re-registering A on [A, B] leaves the order
    /// unchanged and calls B.ChangeTopConfig.
    /// </summary>
    public void RegisterMenuToStack(IGameMenu menu)
    {
        if (!m_MenuStack.Contains(menu))
        {
            m_MenuStack.Add(menu);
            m_StackEmptyReset = false;
        }

        if (m_MenuStack.Count > 0)
        {
            m_MenuStack.Last().ChangeTopConfig();
        }
    }

    /// <summary>
    /// Removes the menu from any position, not only the top. The new top then reconfigures the
    /// bars, or the default bars are restored at once if the stack is empty.
    /// </summary>
    public void DeregisterMenuToStack(IGameMenu menu)
    {
        if (m_MenuStack.Contains(menu))
        {
            m_MenuStack.Remove(menu);
        }

        if (m_MenuStack.Count > 0)
        {
            m_MenuStack.Last().ChangeTopConfig();
        }
        else
        {
            s_Instance.SetBottomVisible(true);
            s_Instance.SetLeftVisible(true);
            // Positional arguments: bar shown, username, currency, options, quest button, PvE
            // stamina, chat and quick loot all true, sorting override false, extra items true,
            // default readout. Changing the readout here can clear m_StackEmptyReset, so Update
            // may apply the same defaults again next frame.
            Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, true, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }

    /// <summary>
    /// Returns early when the slot is empty, or when a menu that is kept on close is already
    /// inactive. A DestroyOnClose menu goes through the full close even if it is inactive.
    /// </summary>
    public void CloseMenu(VillageManager.MenuType menuType)
    {
        GameMenu menu = GetMenu(menuType);
        if ((menu == null) || (!menu.DestroyOnClose() && !menu.gameObject.activeSelf))
        {
            return;
        }

        // Every real close puts the audio back into the village game state.
        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE, string.Empty);

        Debug.Log("VillageManager.CloseMenu() " + menuType.ToString());

        // OnMenuClose runs before the object is destroyed or deactivated, so the menu can still
        // read its own state and children.
        menu.OnMenuClose();

        if (menu.DestroyOnClose())
        {
			// Unity defers the destruction to the end of the frame, but the slot is cleared below
			// in any case, so later checks in this method already treat the menu as closed.
			Object.Destroy(menu.gameObject);
        }
        else
        {
            menu.gameObject.SetActive(false);
        }

        if (menu is IGameMenu)
        {
            DeregisterMenuToStack(menu as IGameMenu);
        }

        // The slot is cleared even for menus that are only deactivated. The next OpenMenu then
        // asks MenuManager for the menu again instead of reusing this slot.
        m_GameMenus[(int)menuType] = null;
        m_TypeMenus.Remove(menu.GetType());

        // For example, closing Options while the Shop is still open leaves the village model
        // hidden. Closing the last open menu from the list shows it again.
        bool shouldShowModel = true;
        foreach(MenuType hideMenuType in HIDE_VILLAGE_MODEL_MENUS)
        {
            if(IsMenuOpen(hideMenuType))
            {
                shouldShowModel = false;
                break;
            }
        }

        SetVillageModelVisible(shouldShowModel);
    }

    public void OpenMenu(VillageManager.MenuType menuType)
    {
        this.OpenMenuInternal<GameMenu>(menuType, null);
    }

    public T OpenMenu<T>(VillageManager.MenuType menuType, System.Action<T> setupCall = null) where T : GameMenu
    {
        return this.OpenMenuInternal<T>(menuType, setupCall);
    }

    /// <summary>
    /// Reuses the menu in the slot if it is a T. Otherwise it fetches one from MenuManager. If the
    /// slot holds a menu of another class, the cast gives null and the fetched menu overwrites the
    /// slot.
    /// </summary>
    private T OpenMenuInternal<T>(VillageManager.MenuType menuType, System.Action<T> setupCall) where T : GameMenu
    {
        T menu = m_GameMenus[(int)menuType] as T;
        if (menu == null)
        {
            menu = MenuManager.GetMenu<T>(menuType);
            if (menu != null)
            {
                // DestroyOnClose menus are cloned, so CloseMenu destroys the clone and the object
                // MenuManager returned stays intact. Other menus are used directly.
                if (menu.DestroyOnClose())
                {
                    menu = Object.Instantiate(menu);
                }
                // Stamps the slot type onto the menu so the menu knows which MenuType it was
                // opened as.
                menu.m_MenuType = menuType;
                m_GameMenus[(int)menuType] = menu;
                System.Type type = menu.GetType();
                // When another open menu shares this class, a warning is logged and the newest
                // menu takes the type-keyed entry.
                if (m_TypeMenus.ContainsKey(type))
                {
                    Debug.LogWarning("VillageManager.OpenMenu() Duplicate menu of type " + type);
                    m_TypeMenus[type] = menu;
                }
                else
                {
                    m_TypeMenus.Add(type, menu);
                }
                // The menu is registered before menu.OpenMenu runs, so its ChangeTopConfig has
                // already been applied when it opens.
                if (menu is IGameMenu)
                {
                    RegisterMenuToStack(menu as IGameMenu);
                }

                // Passing false to SetParent keeps the menu's local position and scale instead of
                // preserving its world placement.
                if (POPUP_MENUS.Contains(menuType))
                {
                    menu.transform.SetParent(m_PopupParent, false);
                }
                else if (OVERLAY_MENUS.Contains(menuType))
                {
                    menu.transform.SetParent(m_OverlayParent, false);
                }
                else if (WORLD_SPACE_MENUS.Contains(menuType))
                {
                    // NOTE: Currently only Reward Sequences go here
                    // No logic - we should not parent to any parent
                }
                else
                {
                    menu.transform.SetParent(m_MenuParent, false);
                }
            }
        }

        // Runs for both reused and new menus, so calling this on an open menu calls OpenMenu
        // again. setupCall runs after OpenMenu and after the queue has been told of the open.
        if (menu != null)
        {
            m_MenuQueue.MenuOpened(menu);

            Debug.Log("VillageManager.OpenMenu() " + menuType.ToString());
            menu.OpenMenu();
            
            if (setupCall != null)
            {
                setupCall(menu);
            }
        }
        else
        {
            // If MenuManager returns no menu, this shows a fatal popup whose button restarts the
            // game. The method returns null and setupCall never runs.
            PopupManager.Instance().NewOkayPopup(
                ScriptLocalization.TXT_SCRIPTS_Connection_FatalError,
                string.Format(ScriptLocalization.TXT_SCRIPTS_Connection_FailedLoadingMenu, menuType.ToString()),
                delegate
                {
                    StartSceneManager.RestartGame();
                }
            );
        }

        return menu;
    }

    /// <summary>
    /// Must run once, after Awake. Everything the ready-gated buttons and the menu queue need is
    /// set up before m_VillageReady is set near the end.
    /// </summary>
    public void StartInitialization(GameObject villageModelPrefab)
    {
        Debug.Log("VillageManager.Initialize() " + LoadingManager.Instance.GetBigLoadTime());
        if (villageModelPrefab == null)
        {
            Debug.LogWarning("VILLAGE MODEL IS NULL");
        }

        ServerManager.Instance.SendBatchedServerKeys();

        UpdateAvatar();
        
        Singleton<LoadingManager>.Instance.ApproachProgress(1f, 2f);

        // When StartScene has not run, this requests StartScene. Unity finishes scene loads on a
        // later frame, so the rest of this method still runs now.
        if (!BlitzHelper.startSceneRan)
        {
            SceneManager.LoadScene("StartScene");
        }

        // The first event per category is kept and later ones for the same category are skipped. A
        // default-category event whose item_id is not -1 becomes the active readout right away.
        var readoutEvents = GSSchedule.GetSchedulablesForCurrentDate<ReadoutEvent>();
        for (int i = 0; i < readoutEvents.Count; i++) {
            if(m_ReadoutOverrides.ContainsKey(readoutEvents[i].readoutCategory)) continue;
            
            m_ReadoutOverrides.Add(readoutEvents[i].readoutCategory, readoutEvents[i]);

            if(readoutEvents[i].item_id != -1 && readoutEvents[i].readoutCategory == ReadoutEvent.ReadoutCategory.defaulted) {
				ReadoutOverride = readoutEvents[i];
				currentCategory = ReadoutEvent.ReadoutCategory.defaulted;
			}            
        }

        // Each subscription here has a matching removal in OnDestroy.
        CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;
        LevelManager.OnLevelUpdate += lvlUpdated;
        UnitManager.OnUnitsUpdate += unitsUpdated;
        ItemManager.OnItemsUpdate += itemsUpdated;
        QuickLootStaminaManager.OnQuickLootStaminaUpdate += quicklootStaminaUpdated;

        // The handlers ignore their arguments and read current values, so these calls fill the
        // readouts with the present totals.
        CurrencyUpdated(0, 0, null);
        itemsUpdated(null, null);

        // A null prefab only logs a warning above and is still passed to the handler here.
        m_assetHandler.InstantiateAssets(villageModelPrefab);
        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE, string.Empty);

        /// - BEGIN - Swap Store Icon ////
        var storeEvents = GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>();
        // The first store event that has a shop button override is applied, provided the store
        // button has a SpriteSwapper. The loop then stops, so later events cannot replace it.
        foreach(StoreEvent se in storeEvents)
        {
            if (se != null && se.shopButtonOverride != null)
            {
                var spritesSwap = m_ButtonStore.GetComponent<SpriteSwapper>();
                if (spritesSwap != null)
                {
                    spritesSwap.SetSprite(se.shopButtonOverride);
                    break;
                }
            }
        }

        Debug.Log("VillageManager.Initialize() 1 " + LoadingManager.Instance.GetBigLoadTime());

        // Preload the basic guild info
        Singleton<GuildManager>.Instance.GetBasicGuildInfo();

        // analytics area set
        Singleton<AnalyticsManager>.Instance.area = "village";

        // Runs one step after another: side quests, then mail, then news, then a brawl fetch only
        // if a user exists and their level is at least the pvp unlock level.
        Singleton<SideQuestManager>.Instance.GetSideQuests(delegate (List<UserSideQuest> userSideQuests)
        {
            MailManager.CheckForMail(() =>
            {
                NewsManager.CheckForNews(() =>
                {
                    if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp"))
                        Singleton<BrawlManager>.Instance.GetBrawl();
                });
            });
        });

        // Adjust the FOV scaling based upon the new 9:16 aspect in cameras
        float aspect_scale = (float)Screen.width / (float)Screen.height;
        Matrix4x4 proj_matrix = villageCamera.projectionMatrix;
        // Only the x and y scale terms are replaced; the rest of villageCamera's matrix is copied
        // to the fx and summon cameras. A fixed x scale keeps the horizontal view at
        // 2·atan(1/3.38423) ≈ 32.9° on every screen. For 1080×1920, aspect 0.5625 gives a y scale
        // of about 1.904 and fovy ≈ 55.4°.
        proj_matrix[0, 0] = 3.38423f; //Fixed amount on X axis
        proj_matrix[1, 1] = proj_matrix[0, 0] * aspect_scale;
        float fovy = Mathf.Atan(1 / proj_matrix[1, 1]) * 360.0f / Mathf.PI;
         villageCamera.projectionMatrix = proj_matrix;
         villageCamera.fieldOfView = fovy;
         fxCamera.projectionMatrix = proj_matrix;
         fxCamera.fieldOfView = fovy;
         summonCamera.projectionMatrix = proj_matrix;
         summonCamera.fieldOfView = fovy;

        // Setup the settings & notify user if any new quests are available
        List<ActiveQuest> newQuests = QuestManager.Instance.GetNewQuests();
        QuestManager.Instance.UpdateNotifications(newQuests);
        AlertManager.UpdateDailyHeroNotifications();
        AlertManager.UpdateStoreEventNotifications();
        AlertManager.UpdateUpgradeNotifications();
        AlertManager.UpdateEventNotifications();

        // Marks a conditional tutorial check as pending for IntroTutorialManager.
        IntroTutorialManager.pendingConditionalCheck = true;

        //set this so that they start logging their badge count!
        m_TrackingBadgeList.SetReadyToTrack();

        Debug.Log("VillageManager.Initialize() 2 " + LoadingManager.Instance.GetBigLoadTime());

        MenuManager.Get().Initialize();

        // After a battle, outside the tutorial, the menu for the mode just played is queued rather
        // than opened. The queue runs it only once the village is ready and no popup is active.
        if (!IntroTutorialManager.isTutorial)
        {
            // Pull up a gamemode
            switch (BattleInitData.gameMode)
            {
                case GameMode.Tournament:
                    // Uses AddFunction because the tournament menu is opened through
                    // menu_EventTournament's static OpenMenu with the current event.
                    if (TournamentEvent.currentEvent != null)
                        VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventTournament, () => { menu_EventTournament.OpenMenu(TournamentEvent.currentEvent); }, VillageMenuQueue.LOWEST_PRIORITY);
                    break;
                case GameMode.Arena:
                    m_MenuQueue.Add<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu_Pvp menu) => { menu.Setup(); }, VillageMenuQueue.LOWEST_PRIORITY);
                    break;
                case GameMode.DraftDungeon:
                    m_MenuQueue.Add<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon, (menu_DraftDungeon menu) => { menu.Setup(); }, VillageMenuQueue.LOWEST_PRIORITY);
                    break;
                case GameMode.ChallangeEvent:
                    if (ChallengeEvent.currentEvents != null && ChallengeEvent.currentEvents != null)
                    {
                        // Queues the first challenge whose id matches the battle's event id. The
                        // break only leaves the foreach; the switch case ends below.
                        foreach (ChallengeEvent challenge in ChallengeEvent.currentEvents)
                        {
                            if (Core.Str.Equals(challenge.id, BattleInitData.eventID))
                            {
                                m_MenuQueue.Add<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, (menu_EventChallenge menu) => { menu.Setup(challenge); }, VillageMenuQueue.LOWEST_PRIORITY);
                                break;
                            }
                        }
                    }
                    break;
                case GameMode.Story:
                    // Story battles return to the map unless the battle asked to return to the
                    // village home.
                    if (!BattleInitData.returnToVillageHome)
                    {
                        m_MenuQueue.Add<menu_Map>(VillageManager.MenuType.Menu_Map, null, VillageMenuQueue.LOWEST_PRIORITY);
                    }
                    break;
            }
        }

        Singleton<LoadingManager>.Instance.HideBigLoad();

        // Set after the queue is filled, so queued menus start draining on the next Update.
        m_VillageReady = true;

        // tell command center to check idle state
        m_villageMain.VillageLoadingDone();

        ELog.endTimer("villageLoad");

        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.HARDMODE);

        // Starts the countdown that Update uses to trigger the daily key check at the next
        // free-summon reset.
        StartTimedKeyTimer();

        if (this.guildButtonTooltip != null)
        {
            // The unlock tooltip shows the player level at which the guild feature opens.
            string formattedTooltip = string.Format(ScriptLocalization.Data_GSTooltip_infoText_UnlockGuild, GSLevelUnlock.ByFeature("guild"));
            this.guildButtonTooltip.SetCustomTooltip(ScriptLocalization.Data_GSTooltip_headerText_UnlockGuild, formattedTooltip);
        }

        // Guild badge names are loaded only if the list is empty, but SetupLanguages and
        // SetupLanguageFlags append their entries on each call.
        this.LoadFlags();
        this.SetupLanguages();
        this.SetupLanguageFlags();

        Debug.Log("VillageManager.Initialize() End " + LoadingManager.Instance.GetBigLoadTime());
        // The stored preference defaults to 1, so chat is on unless a value of 0 or less was
        // saved.
        int villageGuildChatEnabled = PlayerPrefs.GetInt("VILLAGEGUILDCHATENABLED", 1);
        this.SetChatActive(villageGuildChatEnabled > 0);
    }

    /// <summary>
    /// Does nothing when the asset handler or its model is missing.
    /// </summary>
    void SetVillageModelVisible(bool b)
    {
        if ((m_assetHandler != null) && (m_assetHandler.m_VillageModel != null))
        {
            m_assetHandler.m_VillageModel.SetActive(b);
        }
    }

    private void Update()
    {
        if (checkTimedKey)
        {
            // Counts in unscaled time, so changing Time.timeScale does not slow the countdown. It
            // fires once, and StartTimedKeyTimer must run again to re-arm it.
            timedKeyTimer -= Time.unscaledDeltaTime;
            if (timedKeyTimer < Core.Util.EPSILON)
            {
                checkTimedKey = false;
                ResetTimerManager.DailyKeyTimeCheck();
            }
        }

        // While no notifier is assigned, the scene is searched every frame until a MotherKey
        // exists. After that, the stored notifier stops the search.
        if (m_SummonAlertKey == null && FindObjectOfType<MotherKey>() != null)
        {
            m_SummonAlertKey = FindObjectOfType<MotherKey>().gameObject.AddComponent<SummonKeyNotifier>();
        }
        // Runs once each time the stack goes empty. RegisterMenuToStack and the ReadoutOverride
        // setter clear the flag, so the bars are restored again the next time the stack drains;
        // it is set after SetTopVisible, whose own readout change would clear it.
        if (m_MenuStack.Count <= 0 && !m_StackEmptyReset)
        {
            SetBottomVisible(true);
            SetLeftVisible(true);
            SetTopVisible(true, true, true, true, true, true, true, true, false, true, ReadoutEvent.ReadoutCategory.defaulted);
            m_StackEmptyReset = true;
        }
        
        // The queue is held back while any popup is active, so queued menus never open over a
        // popup.
        if (IsReady() && !PopupManager.Instance().IsPopupActive())
        {
            m_MenuQueue.Update();
        }
    }

    /// <summary>
    /// Unsubscribes the handlers added in StartInitialization from the static events. It also marks
    /// the first village load as done for this process and clears the singleton.
    /// </summary>
    void OnDestroy()
    {
        CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
        LevelManager.OnLevelUpdate -= lvlUpdated;
        UnitManager.OnUnitsUpdate -= unitsUpdated;
        ItemManager.OnItemsUpdate -= itemsUpdated;
        QuickLootStaminaManager.OnQuickLootStaminaUpdate -= quicklootStaminaUpdated;
        firstSessionVillageLoad = false;
        s_Instance = null;
    }

    /// <summary>
    /// The change amounts and source are ignored. Totals come straight from CurrencyManager, which
    /// is why StartInitialization can pass zeros and null.
    /// </summary>
    private void CurrencyUpdated(long crownChange, long coinChange, string source)
    {
        m_villageMain.CurrencyUpdated(CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns), CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins));        
    }

    /// <summary>
    /// Every level update also re-runs the conditional tutorial checks.
    /// </summary>
    private void lvlUpdated(bool isNew)
    {
        m_villageMain.LevelUpdated(BlitzHelper.currentUser.GetLevel(), BlitzHelper.currentUser.exp);
        IntroTutorialManager.ConditionalTutorialsCheck();
    }

    private void staminaUpdated(float before, float after, string source)
    {
        m_villageMain.StaminaUpdated(Singleton<StaminaManager>.Instance.GetStamina(), Singleton<StaminaManager>.Instance.GetStaminaMax());
    }

    private void quicklootStaminaUpdated(float before, float after, string source)
    {
        m_villageMain.QuicklootStaminaUpdated(Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina(), "quickLootStaminaUpdated");
    }

    /// <summary>
    /// Rebuilds the hero collection only while it is active and enabled, passing true when the
    /// update includes at least one unit.
    /// </summary>
    private void unitsUpdated(Character[] newUnits, string source)
    {
        if (GetMenu(VillageManager.MenuType.Menu_HeroCollection) != null && GetMenu(VillageManager.MenuType.Menu_HeroCollection).isActiveAndEnabled)
        {
            GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection).Setup((newUnits.Length > 0));
        }
    }

    void itemsUpdated(Dictionary<int, int> newItems, string source)
    {
    }

    public void UpdateAvatar()
    {
        m_villageMain.AvatarUpdate();
    }

    /// <summary>
    /// bottomUI is always toggled. The summoner click box is left alone during the tutorial while a
    /// hero picker exists.
    /// </summary>
    public void SetBottomVisible(bool b)
    {
        if (m_SummonerClickBox != null)
        {
            if (!IntroTutorialManager.isTutorial || (IntroTutorialManager.isTutorial && FindObjectOfType<subMenu_HeroPicker>() == null))
            {
                m_SummonerClickBox.SetActive(b);
            }
        }
        bottomUI.SetActive(b);
    }

    public void UpdateReadout()
    {
        topBarMenu.UpdateReadout();
    }

    /// <summary>
    /// The readout is reapplied only when the category differs from the current one or is Null. For
    /// example, a call with the current category skips it. A category with an override switches to
    /// it and refreshes; a category without one clears the override to Null without a refresh.
    /// </summary>
    public void SetTopVisible(bool b, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showQuestButton = true, bool showPVEStam = true, bool showChat = true, bool showQuickLoot = false, bool overrideSorting = false, bool showExtraItems = false, ReadoutEvent.ReadoutCategory readoutCategory = ReadoutEvent.ReadoutCategory.defaulted)
    {
        if (readoutCategory == ReadoutEvent.ReadoutCategory.Null || readoutCategory != currentCategory)
        {
            if (m_ReadoutOverrides.ContainsKey(readoutCategory))
            {
                this.ReadoutOverride = this.m_ReadoutOverrides[readoutCategory];
                this.currentCategory = readoutCategory;
                this.UpdateReadout();
            }
            else
            {
                this.ReadoutOverride = null;
                this.currentCategory = ReadoutEvent.ReadoutCategory.Null;
            }
        }

        if (!b)
        {
            // Hiding the bar forces the quest button off, which also hides topBar2 below.
            showQuestButton = false;
        }

        if (topBarMenu != null)
        {
            // The argument order differs from this method's: Setup takes PvE stamina and chat
            // before the quest button.
            topBarMenu.Setup(b, showUsername, showCurrency, showOptions, showPVEStam, showChat, showQuestButton, showQuickLoot, showExtraItems);
        }
        if (topBar2 != null)
        {
            topBar2.gameObject.SetActive(showQuestButton);
        }
        if (topBarCanvas != null)
        {
            topBarCanvas.overrideSorting = overrideSorting;
        }
        m_DailyGoalTipBanner.Setup();
    }

    public void SetLeftVisible(bool b)
    {
        topLeft.SetActive(b);
    }

    /// <summary>
    /// Like the other button handlers, this ignores clicks until the village is ready, then plays
    /// the generic click sound before opening its menu.
    /// </summary>
    public void ButtonMap()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu(VillageManager.MenuType.Menu_Map);
    }

    public void ButtonPvp()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu_Pvp menu) => { menu.Setup(); });
    }

    /// <summary>
    /// Starts matchmaking only when menu_Pvp.CheckMax returns true.
    /// </summary>
    public void OpenPvpToSelect()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (menu_Pvp.CheckMax())
        {
            PrepMatchmaking();
        }
    }

    /// <summary>
    /// Sends two requests at once, and whichever callback finishes second opens the versus menu.
    /// For example, if opponents arrive first, their response is stored; the side-quest callback
    /// then sees it and shows the menu.
    /// </summary>
    void PrepMatchmaking()
    {
        Singleton<LoadingManager>.Instance.ShowSmallLoad();

        int placementProgress = 0;
        // Counts the placement match keys the user already holds. For example, holding two of the
        // listed keys gives 2.
        for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
        {
            if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
            {
                placementProgress++;
            }
        }

        ServerObj_Response opponentsResponse = null;
        bool haveSideQuests = false;

        ServerManager.Instance.SendMSG_pvpGetOpponents((ServerObj_Response resp)=> {
            opponentsResponse = resp;
            if (haveSideQuests)
            {
                menu_Pvp.ShowVersusMenu(resp, placementProgress);
            }
        });

        Singleton<SideQuestManager>.Instance.GetSideQuests(delegate (List<UserSideQuest> resp)
        {
            haveSideQuests = true;
            if (opponentsResponse != null)
            {
                menu_Pvp.ShowVersusMenu(opponentsResponse, placementProgress);
            }
        });
    }

    public void EnableVillageCamera()
    {
        // Trigger Village Camera To Light Up
        villageCamera.enabled = true;
    }

    public void ButtonQuests()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests, delegate (menu_SideQuests menu) { menu.Setup(); });
    }

    /// <summary>
    /// A player in a guild gets the guild panel; anyone else gets the guild hub in Create mode.
    /// </summary>
    public void ButtonGuilds()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (BlitzHelper.currentUser.guild != null)
        {
            // Guild Panel
            // This Guild object will be populated in Setup()
            this.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, delegate (menu_Guild menu) { menu.Setup(); });
        }
        else
        {
            // Guild Hub
            this.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, delegate (menu_GuildHub menu) { menu.Setup(menu_GuildHub.GuildHubType.Create); });
        }

    }

    /// <summary>
    /// If the shop is already open, other menus are closed and the shop is set up again on
    /// currencies. Otherwise, the other menus are closed inside the setup callback, which runs
    /// after the shop is stored, so the shop itself is kept.
    /// </summary>
    public void ButtonShopCurrencies(LocalUser.UserResoureType forceScrollType)
    {
        if(!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if (IsMenuOpen(VillageManager.MenuType.Menu_Shop))
        {
            this.CloseAllMenusExcept(VillageManager.MenuType.Menu_Shop);
            this.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop)
                .Setup(menu_Shop.StoreCategory.currencies, false, true, forceScrollType);
        }
        else
        {
            this.OpenMenu(VillageManager.MenuType.Menu_Shop, (menu_Shop menu) =>
            {
                this.CloseAllMenusExcept(VillageManager.MenuType.Menu_Shop);
                menu.Setup(menu_Shop.StoreCategory.currencies, false, false, forceScrollType);
            });
        }
    }

    /// <summary>
    /// Casts the int to the enum without checking that it names a defined resource type.
    /// </summary>
    public void ButtonShopCurrencies(int forceScrollType)
    {
        this.ButtonShopCurrencies((LocalUser.UserResoureType)forceScrollType);
    }

    /// <summary>
    /// Closes every open menu before opening the shop on the deals category.
    /// </summary>
    public void ButtonShop()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        CloseAllMenus();
        OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, delegate (menu_Shop menu) { menu.Setup(menu_Shop.StoreCategory.deals); });
    }

    /// <summary>
    /// Arms the Update countdown with the time left until the free-summon reset.
    /// </summary>
    public void StartTimedKeyTimer()
    {
        checkTimedKey = true;
        timedKeyTimer = ResetTimerManager.TimeTillNextReset(ResetTimerManager.ResetType.freeSummon);
    }

    public void CloseAllMenus()
    {
        CloseAllMenusExcept();
    }

    /// <summary>
    /// Walks every MenuType in value order and closes each one not listed. CloseMenu returns at
    /// once for empty slots, and with no arguments every menu is closed.
    /// </summary>
    public void CloseAllMenusExcept(params MenuType[] args)
    {
        for (int i = 0; i < ALL_MENU_TYPES.Length; i++)
        {
            bool keep_open = false;
            for (int j = 0; j < args.Length; j++)
            {
                if (ALL_MENU_TYPES[i] == args[j])
                {
                    keep_open = true;
                    break;
                }
            }
            if (keep_open)
            {
                continue;
            }

            CloseMenu(ALL_MENU_TYPES[i]);
        }
    }

    public void ButtonOptions()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu(VillageManager.MenuType.Menu_Options);
    }

    public void ButtonOptions02()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu(VillageManager.MenuType.Menu_Options02);
    }

    public void ButtonHeroCollection()
    {
        if (!IsReady()) {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu<menu_HeroGrid>(VillageManager.MenuType.Menu_HeroGrid, delegate (menu_HeroGrid menu) { menu.Setup(); });
	}

    public void ButtonAwakening()
    {
        if(!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    }

    public void ButtonDailyQusts()
    {
        if(!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_DailyGoalsAndAchievements>(VillageManager.MenuType.Menu_DailyQuests, delegate (menu_DailyGoalsAndAchievements menu) { menu.Setup(); });
    }

    /// <summary>
    /// Unlike the other buttons, this plays no click sound before opening the summoner.
    /// </summary>
    public void ButtonSummoner()
    {
        if(!IsReady())
        {
            return;
        }

        if (IsReady())
        {
			this.OpenMenu<menu_HeroSummoner> (VillageManager.MenuType.Menu_HeroSummoner, null);
        }
    }

    public void ButtonDraftDungeon() {
        if (!IsReady()) {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon, (menu_DraftDungeon menu) => { menu.Setup(); });
    }

    /// <summary>
    /// Also waits until NewsManager reports all its sprites loaded.
    /// </summary>
    public void ButtonMail()
    {
        if (!IsReady() || !NewsManager.AllSpritesLoaded())
        {
            return;
        }


        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        this.OpenMenu(VillageManager.MenuType.Menu_Mail, (menu_Mail menu) => { menu.Setup(); });
    }
    public void ButtonChangeAccountName()
    {
        if (!IsReady())
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.OpenMenu(VillageManager.MenuType.Menu_AccountName, (menu_AccountName menu) => { menu.Setup(true); });
    }

    public void ButtonContextualBack()
    {
        // NOTE: ONLY at the end of the tutorial can we go back to the shop
        if (BlitzHelper.currentUser.GetLevel() == 3)
        {
            CloseAllMenusExcept(MenuType.Menu_ShopPackPreview);
        }
        else
        {
            // At any level other than 3, every menu is closed.
            CloseAllMenus();
        }
    }

    /// <summary>
    /// A coroutine that must be started by the caller. WaitForSeconds uses scaled time, and Unity's
    /// null check skips the zoop if the item was destroyed during the wait.
    /// </summary>
    public IEnumerator DelayZoopForStarKey(expandListItem_SummonKey retItem)
    {
        yield return new WaitForSeconds(0.5f);
        if (retItem != null && retItem.gameObject != null)
        {
            ZoopAnimation.StartZoop(retItem.gameObject);
        }
    }

    /// <summary>
    /// Blocks input and shows the small loader until OnPlayerProfileReceived releases both.
    /// </summary>
    public void OpenPlayerProfile(int userID)
    {
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        Singleton<LoadingManager>.Instance.ShowSmallLoad();
        ServerManager.Instance.SendMSG_getPlayerProfile(userID, OnPlayerProfileReceived);
    }

    void OnPlayerProfileReceived(PlayerProfile profile)
    {
        if (profile != null)
        {
            if (profile.IsFound())
            {
                // On success, the blocker and loader are released inside the setup callback, which
                // runs only if the profile menu actually opens.
                this.OpenMenu<menu_PlayerProfile>(MenuType.Menu_PlayerProfile, delegate (menu_PlayerProfile menu)
                {
                    menu.Setup(profile);
                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    Singleton<LoadingManager>.Instance.HideSmallLoad();
                });
            }
            else
            {
                string line1 = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
                string line2 = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;

                PopupManager.Instance().NewOkayPopup(line1, line2);

                Singleton<LoadingManager>.Instance.DisableInputBlocker();
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            }
        }
        else
        {
            // A null profile only releases the blocker and loader, without a message.
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            Singleton<LoadingManager>.Instance.HideSmallLoad();
        }
    }

    /// <summary>
    /// Fills the list only when it is empty. Numbers are padded to two digits: i = 0 gives
    /// "badge_flat_01" and i = 75 gives "badge_flat_76".
    /// </summary>
    public void LoadFlags()
    {
        if(flags.Count == 0)
        {
            for (int i = 0; i < MAXFLAGS; i++)
            {
                int tmpInt = i + 1;
                string prefix = tmpInt < 10 ? "0" + tmpInt.ToString() : tmpInt.ToString();
                string base_name = "badge_flat_" + prefix;
                flags.Add(base_name);
            }
        }
    }

    /// <summary>
    /// Loads the names on demand and returns null for an index at or past the end. A negative index
    /// passes the check and makes the list indexer throw.
    /// </summary>
    public string GetGuildFlag(int index)
    {
        if (flags.Count == 0)
        {
            this.LoadFlags();
        }
        if (index < flags.Count)
        {
            return flags[index];
        }
        return null;
    }

    /// <summary>
    /// Index i names the flag for languages[i], so indexes 4 and 5 both map to the same flag name.
    /// </summary>
    public void SetupLanguageFlags()
    {
        languageFlags.Add("american-flag");
        languageFlags.Add("french-flag");
        languageFlags.Add("italian-flag");
        languageFlags.Add("japanese-flag");
        languageFlags.Add("chinese-flag");
        languageFlags.Add("chinese-flag");
        languageFlags.Add("german-flag");
        languageFlags.Add("spanish-flag");
        languageFlags.Add("russian-flag");
        languageFlags.Add("korean-flag");
        languageFlags.Add("turkish-flag");
        languageFlags.Add("indonesian-flag");
        languageFlags.Add("portuguese-flag");
        languageFlags.Add("arabic-flag");
    }

    public void SetupLanguages()
    {
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_English);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_French);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Italian);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Japanese);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseSimple);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_ChineseTraditional);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_German);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Spanish);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Russian);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Korean);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Turkish);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Indonesian);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Portuguese);
        languages.Add(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_LanguageSelect_Arabic);
    }

    /// <summary>
    /// Returns null past the end. A negative index makes the list indexer throw.
    /// </summary>
    public string GetLanguageFlag(int index)
    {
        if (index < languageFlags.Count)
        {
            return languageFlags[index];
        }
        return null;
    }
}
