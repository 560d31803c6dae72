/*
 * Runs the screen where the player picks up to four heroes before a battle. It shows a scroll list
 * of hero panels (plus gold and white dice item panels during a dice event), the enemy roster, and
 * per-slot 3D preview windows. A battle-specific SetUp… method stores the callbacks and enemies,
 * then SetUp resets every slot and calls InitHeroes. InitHeroes builds the panel list and restores
 * earlier picks from PlayerPrefs through LoadUnit. Taps and drags move panels into slots through
 * LoadUnit and UnLoadUnit, and a dropped die asks the server to roll a hero into the slot. Update
 * drives touch handling, the dragged tile, the loading spinners and the dice flip animation. The
 * per-slot arrays, indexed by slot, are shared by all these paths.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ServerObjects;
using Object = UnityEngine.Object;

/// <summary>
/// Every per-slot array below has MAX_SELECTABLE_UNITS entries, and index i in each one refers to
/// window i of m_MapHeroWindows. A "unit index" in this class is a position in m_HeroPanelData,
/// which matches a position in m_ScrollBox.
/// </summary>
public class subMenu_HeroPicker : SubMenu
{
    /// <summary>
    /// Five positions that step 1.5 left and 4 deeper each time, from (0, -0.9, 30) to (-6, -0.9,
    /// 46).
    /// </summary>
    public static readonly Vector3[] HERO_POSITIONS = new Vector3[]
    {
        new Vector3(0.0f, -0.9f, 30f),
        new Vector3(-1.5f, -0.9f, 34f),
        new Vector3(-3.0f, -0.9f, 38f),
        new Vector3(-4.5f, -0.9f, 42f),
        new Vector3(-6.0f, -0.9f, 46f)
    };
    /// <summary>
    /// Marks an empty slot in m_SelectedUnits, a slot with no load in flight in m_LoadingKeys, and
    /// a cleared slot in PlayerPrefs.
    /// </summary>
    public static readonly int INVALID_ID = -1;
    /// <summary>
    /// UpdateCount enables the fight button once at least this many slots are filled.
    /// </summary>
    public static readonly int MIN_UNITS = 1;
    /// <summary>
    /// MAX_UNITS - 1, which is 3, is the index of the fourth slot. Outside PvP, that slot stays
    /// locked until the player reaches the "fourth slot" unlock level.
    /// </summary>
    public static readonly int MAX_UNITS = 4;
    public static readonly int MAX_SELECTABLE_UNITS = 4;
    /// <summary>
    /// Formatted with the slot index, so slot 2 reads and writes the key "SelectUnitIDInSlot2".
    /// </summary>
    public static readonly string REMEMBER_SELECTED_UNIT_KEY = "SelectUnitIDInSlot{0}";
    /// <summary>
    /// Maps a lowercased enemy affinity to its icon index in m_OpponentProperties. An affinity
    /// missing from this table makes the lookup in SetupOpponentProperties throw
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, int> PROPERTY_INDICES = new Dictionary<string, int>()
    {
        { "gaea", 0 },
        { "mirror", 1 },
        { "elemental", 2 },
        { "wyld", 3 },
        { "dark", 4 }
    };
    private static readonly int MAX_LOADED_UNITS = 4;

    // Prefab references
    public Text m_LocationNameText;
    public Text m_MissionNameText;
    public Text m_UnitCountText;
    public Text m_TeamPowerText;
    public Text m_EnemyPowerText;
    public Button m_StartGameButton;
    public Image m_LeftEdgeGradient;
    public Image m_RightEdgeGradient;
    public MapHeroPanel m_UnitPanelPrefab;
    /// <summary>
    /// The hero list. Its item indices follow m_HeroPanelData, and ScrollBoxFilter hides panels
    /// whose data is marked selected.
    /// </summary>
    [SerializeField]private ScrollBox2 m_ScrollBox;
    public MapHeroPanel m_EnemyPanelPrefab;
    public ScrollBox m_EnemyScrollBox;
    /// <summary>
    /// Put on every opponent property icon first. SetupOpponentProperties then removes it from the
    /// affinities that appear among the enemies.
    /// </summary>
    public Material m_DesaturateMaterial;
    /// <summary>
    /// Follows the pointer while a panel or a slot's hero is dragged. It is hidden again when the
    /// drop is handled.
    /// </summary>
    public SimpleCharacterPortrait m_DraggableUnitTile;
    public GameObject m_TutorialFightGlow;

    public menu_Map.MapLocation.Mission m_SelectedMission;
    /// <summary>
    /// Indexed by slot. After a model loads, each icon shows the friendship level between that
    /// slot's hero and the hero just loaded.
    /// </summary>
    public Image[] m_FriendIcons = new Image[0];
    public Image[] m_OpponentProperties = new Image[0];

    /// <summary>
    /// Background colour of a slot with no hero.
    /// </summary>
    public Color m_EmptyWindowColor = Color.black;
    public GameObject OutOfKitsune;
    public GameObject m_FightButtonFXEvent;
    public UnityEngine.UI.Text m_FightButtonEventText;

    public float m_CharacterScale = 1f;
    public float m_MaxCharacterHeight = 4f;

    // Object member variables
    private MapHeroWindows m_MapHeroWindows;
    /// <summary>
    /// A counter that only grows. Each LoadUnit call takes the next value, so a model callback can
    /// tell whether its slot has been reloaded or cleared since the request.
    /// </summary>
    private int m_NextLoadingKey;
    private bool m_Init;
    private int m_SelectedUnitCount;
    /// <summary>
    /// A value of -1 means idle. A finished model load sets it to 1 second, and Update counts it
    /// down and hides all friend icons when it reaches zero.
    /// </summary>
    private float m_FriendIconTimer = -1;
    /// <summary>
    /// Backing data for m_ScrollBox. During a dice event, the gold and white die entries sit at
    /// indices 0 and 1 ahead of the heroes.
    /// </summary>
    private List<MapHeroPanelData> m_HeroPanelData = new List<MapHeroPanelData>();
    /// <summary>
    /// The loaded preview model for each slot, or null while empty or still loading.
    /// </summary>
    private GameObject[] m_HeroObjects = new GameObject[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// The class ID handed to MenuModelLoader for each slot, so the same model can be unloaded
    /// later. It is set to 0 once unloaded.
    /// </summary>
    private int[] m_LoadedUnits = new int[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// The unit ID placed in each slot, or INVALID_ID when empty. UpdateCount and
    /// UpdateUnitWindowState index BlitzHelper.currentUser.units with these IDs, so only owned unit
    /// IDs may be stored here.
    /// </summary>
    private int[] m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// The key of the load each slot is waiting for. UnLoadUnit resets it to INVALID_ID, so a model
    /// that arrives afterwards is destroyed.
    /// </summary>
    private int[] m_LoadingKeys = new int[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// This is false for heroes rolled by a die. Those are not saved in OnDisable, are unloaded by
    /// ButtonBack and cannot be dragged out of their window. Slots start out false.
    /// </summary>
    private bool[] m_IsPersistentSelection = new bool[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// The XP multiplier of the die that rolled the slot's hero, taken from its GSDiceEventItem, or
    /// 0.
    /// </summary>
    private int[] m_XpMultiplier = new int[MAX_SELECTABLE_UNITS];
    /// <summary>
    /// The unit index of the panel being dragged, or -1 when no drag is active. Update moves the
    /// tile and detects the release while this is 0 or more.
    /// </summary>
    private int m_DraggingUnitIndex = -1;
    /// <summary>
    /// Pointer position when a touch began on a slot window. It is used to tell a tap or hold apart
    /// from a drag.
    /// </summary>
    private Vector3 m_InitialTouchPosition = Vector3.zero;
    private bool m_InTouch;
    /// <summary>
    /// The window the current touch began in. It is valid only while m_InTouch is true.
    /// </summary>
    private int m_TouchedWindowIndex;

    /// <summary>
    /// Callbacks given to SetUp. ButtonFight and ButtonBack invoke them, and OnDisable sets them
    /// back to null.
    /// </summary>
    private Action fightPressed = null;
    private Action backPressed = null;

    private bool m_IsPvp = false;
    public bool IsPVPMode()
    {
        return m_IsPvp;
    }

    private bool m_IsEvent = false;

    /// <summary>
    /// While set, slots cannot be cleared, tapped into or dragged from. A drop onto a filled slot
    /// is treated as a drop outside any window.
    /// </summary>
    private bool tutorialLock = false;

    /// <summary>
    /// Update sets this once three heroes are selected, and tutorialFourthSlotDone once four are.
    /// The SetTutorialLock methods set them back to false.
    /// </summary>
    public bool tutorialSlotDone = false;
    public bool tutorialFourthSlotDone = false;
    public bool tutorialFightLock = false;
    public bool tutorialFightPressed = false;

    /// <summary>
    /// Sized to the window count in SetUp. Until then both arrays are empty, so Update's spinner
    /// loop does nothing.
    /// </summary>
    private bool[] m_WindowsLoading = new bool[0];
    private float[] m_LoadStartTimes = new float[0];

    /// <summary>
    /// The unit indices of panels that can be picked at random. It is filled when a die roll
    /// starts, and Update steps each rolling window's m_FlipIndex through it.
    /// </summary>
    private List<int> m_FlipList = new List<int>();
    /// <summary>
    /// A new flip frame every 0.1 s, and a roll animation of at least 1 s before
    /// EndRandomHeroAnimation may run.
    /// </summary>
    private float m_FlipInterval = 0.1f;
    private float m_FlipAnimationMinDuration = 1.0f;

    /// <summary>
    /// Set by SetUp. OnDisable writes the remembered slots to PlayerPrefs only when this is set, so
    /// closing a picker that was never set up leaves earlier picks untouched.
    /// </summary>
    private bool m_SetUp;
    /// <summary>
    /// The number of enemy waves, set in SetupOpponentProperties.
    /// </summary>
    private int m_NumWaves = 1;

    /// <summary>
    /// Lets SetUp run AwakeSetup itself when it is called before Awake, and stops Awake from
    /// running it a second time.
    /// </summary>
    private bool doneAwake = false;
    private void Awake()
    {
        if (!doneAwake)
        {
            AwakeSetup();
        }
    }
    /// <summary>
    /// Prepares the shared MapHeroWindows: it empties every slot, wires each window's clear and
    /// hold buttons to its own slot, and removes leftover models from the hero anchors.
    /// </summary>
    private void AwakeSetup()
    {
        m_MapHeroWindows = VillageManager.Instance.m_MapHeroWindows;

        // initialization
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            m_SelectedUnits[i] = INVALID_ID;
            m_LoadingKeys[i] = INVALID_ID;
        }

        for (int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
        {
            // The for variable is one variable shared by all iterations. Without this copy, every
            // delegate would see the final value of i instead of its own slot.
            int index = i;
            m_MapHeroWindows.m_Windows[index].m_InfoWindow.SetActive(false);
            // Listeners are removed before being added, because the windows are shared objects.
            // Running setup again then leaves exactly one handler per button.
            m_MapHeroWindows.m_Windows[index].m_ClearButton.onClick.RemoveAllListeners();
            m_MapHeroWindows.m_Windows[index].m_ClearButton.onClick.AddListener(delegate { ButtonClearSlot(index); });
            m_MapHeroWindows.m_Windows[index].m_ClearButton.onHold.RemoveAllListeners();
            m_MapHeroWindows.m_Windows[index].m_ClearButton.onHold.AddListener(delegate { OnWindowHold(index); });
            foreach (Transform child in m_MapHeroWindows.m_Windows[index].m_HeroAnchor)
            {
                Destroy(child.gameObject);
            }
        }

        // Hide the draggable unit tile
        m_DraggableUnitTile.gameObject.SetActive(false);

        doneAwake = true;
    }
    /// <summary>
    /// Pet activation and the end of the intro tutorial refresh the slot windows and the counts
    /// while the picker is active. OnDisable removes both handlers.
    /// </summary>
    protected override void OnEnable()
    {
        PetManager.OnPetActivated += OnPetActivated;
        IntroTutorialManager.OnTutorialEnd += UpdateCount;
        base.OnEnable();
        if (m_MapHeroWindows != null)
        {
            m_MapHeroWindows.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Saves the slots, then releases everything SetUp and LoadUnit created: panels, preview
    /// models, loaded assets and callbacks.
    /// </summary>
    protected override void OnDisable()
    {
        PetManager.OnPetActivated -= OnPetActivated;
        IntroTutorialManager.OnTutorialEnd -= UpdateCount;
        base.OnDisable();
        if (m_SetUp)
        {
            for (int i = 0; i < m_SelectedUnits.Length; ++i)
            {
                // Only persistent picks are remembered. Die-rolled slots are stored as INVALID_ID,
                // so InitHeroes does not bring them back next time.
                if (m_IsPersistentSelection[i])
                {
                    PlayerPrefs.SetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), m_SelectedUnits[i]);
                }
                else
                {
                    PlayerPrefs.SetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), INVALID_ID);
                }
            }
        }
        ClearHeroPanels();

        foreach (GameObject heroObj in m_HeroObjects)
        {
            if (heroObj != null)
            {
                heroObj.SetActive(false);
            }
        }
        // Empty slots hold 0 in m_LoadedUnits, and that value is passed to Unload3DModel as well.
        foreach (int modelId in m_LoadedUnits)
        {
            MenuModelLoader.Unload3DModel(modelId);
        }
        if (m_MapHeroWindows != null)
        {
            m_MapHeroWindows.gameObject.SetActive(false);
        }
        fightPressed = null;
        backPressed = null;
    }

    /// <summary>
    /// Each frame this runs the spinners, the dice flip animation, the die panel states, the touch
    /// and drag input, the friend icon timer, the edge gradients and the tutorial flags, in that
    /// order.
    /// </summary>
    private void Update()
    {
        // The spinner appears only after a load has run longer than
        // GameUtil.LOADING_SPINNER_THRESHOLD_DURATION, and not on a rolling die slot. It is hidden
        // once loading ends and its zoop animation has finished.
        for (int i = 0; i < m_WindowsLoading.Length; i++)
        {
            if (m_WindowsLoading[i] && !m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf )
            {
                if ((Time.realtimeSinceStartup - m_LoadStartTimes[i]) > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION && !IsSlotRollingEventDie(i))
                {
                    m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(true);
                }
            }

            if (!m_WindowsLoading[i] && m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.gameObject.activeSelf && !m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.IsZooping())
            {
                m_MapHeroWindows.m_Windows[i].m_LoadingSpinner.ZoopEvent(false);
            }
        }

        // While a die rolls, the flip frame is floor(timer / 0.1) modulo the list size. For
        // example, at 0.35 s with 4 candidates the frame is 3 % 4 = 3. StartRandomHeroAnimation
        // sets the rolling flag only when m_FlipList is non-empty, so the modulo never divides by
        // zero.
        for (int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
        {
            if (IsSlotRollingEventDie(i))
            {
                m_MapHeroWindows.m_Windows[i].m_FlipTimer += Time.deltaTime;
                if (m_MapHeroWindows.m_Windows[i].m_FlipTimer > m_FlipInterval)
                {
                    int index = Mathf.FloorToInt(m_MapHeroWindows.m_Windows[i].m_FlipTimer / m_FlipInterval) % m_FlipList.Count;
                    if (m_MapHeroWindows.m_Windows[i].m_FlipIndex != index)
                    {
                        m_MapHeroWindows.m_Windows[i].m_FlipIndex = index;
                    }
                }

                // The roll stops only after the server reply is in and at least 1 s has passed. A
                // fast reply therefore still shows the full second, and a slow one keeps the
                // animation going until it arrives.
                if (m_DiceRollResponsePending == false && m_MapHeroWindows.m_Windows[i].m_FlipTimer > m_FlipAnimationMinDuration)
                {
                    EndRandomHeroAnimation(i);
                }
            }
        }

        // Die panels are re-evaluated every frame. They are disabled when no hero can be picked at
        // random, and re-enabled when locked but still in stock.
        int validHeroCount = CountValidHeroes();
        if (DiceEvent.currentEvent != null)
        {
            for (int i = 0; i < m_HeroPanelData.Count; i++)
            {
                if (m_HeroPanelData[i].IsItem())
                {
                    MapHeroPanel panelObj = m_ScrollBox.GetListItem<MapHeroPanel>(i);
                    if (validHeroCount <= 0)
                    {
                        m_HeroPanelData[i].DisableItem();
                        if (panelObj != null)
                        {
                            panelObj.DisableItem();
                        }
                    }
                    else if (m_HeroPanelData[i].IsLocked && m_HeroPanelData[i].GetItemCount() > 0)
                    {
                        m_HeroPanelData[i].EnableItem();
                        if (panelObj != null)
                        {
                            panelObj.EnableItem();
                        }
                    }
                }
            }
        }

        // A press anywhere hides the out-of-stamina notice. A press inside a slot window's camera
        // rect starts a touch on that window.
        if (Input.GetMouseButtonDown(0))
        {
            if(OutOfKitsune != null){
                ZoopAnimation.StartZoop(OutOfKitsune,false);
            }

            for (int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i)
            {
                if (m_MapHeroWindows.m_Windows[i].m_Camera.pixelRect.Contains(Input.mousePosition))
                {
                    m_InTouch = true;
                    m_TouchedWindowIndex = i;
                    m_InitialTouchPosition = Input.mousePosition;
                    break;
                }
            }
        }

        // Releasing ends the touch. Moving more than 1% of the screen width (19.2 px on a
        // 1920-wide screen) or leaving the window turns it into a drag of the slot's hero. After
        // that the slot is empty, so later frames of the same touch return early in OnWindowDrag.
        if (m_InTouch)
        {
            if (!Input.GetMouseButton(0))
            {
                m_InTouch = false;
            }
            else if (Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f || !m_MapHeroWindows.m_Windows[m_TouchedWindowIndex].m_Camera.pixelRect.Contains(Input.mousePosition))
            {
                // The lock is read from the panel of the hero in the touched slot; an empty slot has none.
                int panelIndex = GetHeroPanelIndex(m_SelectedUnits[m_TouchedWindowIndex]);
                if (panelIndex < 0 || !m_HeroPanelData[panelIndex].IsLocked)
                {
                    OnWindowDrag(m_TouchedWindowIndex);
                }
            }
        }

        // The anchored position is the mouse position divided by the canvas scale. Releasing the
        // button completes the drop.
        if (m_DraggingUnitIndex >= 0)
        {
            m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / Core.Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
            if (!Input.GetMouseButton(0))
            {
                UnitDroppedEvent();
            }
        }
        if (m_FriendIconTimer > 0.0f)
        {
            m_FriendIconTimer -= Time.deltaTime;
            if (m_FriendIconTimer <= 0.0f)
            {
                foreach (Image icon in m_FriendIcons)
                {
                    icon.gameObject.SetActive(false);
                }
            }
        }

        // The gradients are hidden when all panels fit inside the viewport. Otherwise the left one
        // shows when scrolled away from the start, and the right one shows when not yet at the
        // end.
        if (m_ScrollBox != null && m_ScrollBox.scrollRect != null) {
            if (m_ScrollBox.scrollRect.viewport.rect.width > m_ScrollBox.scrollRect.content.rect.width) {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            } else {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < 1.0f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
            }
        }
        if(!tutorialSlotDone && m_SelectedUnitCount >= 3)
        {
            tutorialSlotDone = true;
        }
        if(!tutorialFourthSlotDone && m_SelectedUnitCount >= 4)
        {
            tutorialFourthSlotDone = true;
        }
    }

    /// <summary>
    /// Returns the live array, not a copy, so callers see later slot changes.
    /// </summary>
    public int[] GetSelectedUnits()
    {
        return m_SelectedUnits;
    }

    /// <summary>
    /// These tutorial locks disable the fight button and block slot edits until the tutorial flow
    /// releases them.
    /// </summary>
    public void SetTutorialLock_FourthSlot()
    {
        tutorialFourthSlotDone = false;
        tutorialLock = true;
        m_StartGameButton.interactable = false;
    }

    public void SetTutorialLock()
    {
        tutorialSlotDone = false;
        tutorialLock = true;
        m_StartGameButton.interactable = false;
    }

    /// <summary>
    /// Blocks every slot change and drag, but leaves the fight button usable and highlighted.
    /// </summary>
    public void SetTutorialFightLock()
    {
        tutorialFightLock = true;
        m_StartGameButton.interactable = true;
        m_TutorialFightGlow.gameObject.SetActive(true);
    }

    /// <summary>
    /// The PvP enemies are passed as a single wave keyed 1. A draft count of -1 means InitHeroes
    /// lists all owned heroes with no cap.
    /// </summary>
    public void SetUpPvp(List<Character> enemies, Action fightPressed, Action backPressed)
    {
        if(m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }
        m_IsPvp = true;
        m_IsEvent = false;
        m_DraftCount = -1;
        SetUp(new Dictionary<int, List<Character>>() { { 1, enemies } }, fightPressed, backPressed);
    }

    /// <summary>
    /// Entry point for a map mission. It clears rolled heroes on the server, loads the dice stock,
    /// resets XP multipliers and fills the mission texts before SetUp.
    /// </summary>
    public void SetUpPve(menu_Map.MapLocation location, menu_Map.MapLocation.Mission mission, int stamCost, Action fightPressed, Action backPressed)
    {
        // The player navigating to this view has tapped a mission's "fight" button, so we need to clear any storage
        // of previously rolled heroes. The reason for that is that we're storing these in clientside variables, but
        // won't be resetting them when entering battle.
        // Effectively this consumes any currently rolled Event heroes, which is the desired behavior.
        if (DiceEvent.currentEvent != null)
        {
            ServerManager.Instance.SendMSG_eventClearRolledHeroes(resp =>
            {
                if (resp == null || !resp.success)
                {
                    // only necessary if we care about not letting the player fight again before the server
                    // cleares out the rolled heros.
                }
            });
        }

        if(m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        if (DiceEvent.currentEvent != null)
        {
            int whiteCount = 0;
            int goldCount = 0;
            // Maps each event item's numeric itemID to its string id. That string is the key used
            // to look up the die's GSDiceEventItem data, and a repeated itemID would make Add
            // throw.
            m_DiceStringIDs = new Dictionary<int, string>();
            foreach (var item in DiceEvent.currentEvent.items)
            {
                m_DiceStringIDs.Add(item.itemID, item.id);
            }
            // A die the user does not own counts as 0, which later drives the stock shown on the
            // die panels.
            if (BlitzHelper.currentUser.items.ContainsKey(WHITE_DICE_ID))
            {
                whiteCount = BlitzHelper.currentUser.items[WHITE_DICE_ID];
            }
            if (BlitzHelper.currentUser.items.ContainsKey(GOLD_DICE_ID))
            {
                goldCount = BlitzHelper.currentUser.items[GOLD_DICE_ID];
            }
            m_WhiteDice = whiteCount;
            m_GoldDice = goldCount;
        }

        for (int i = 0; i < m_XpMultiplier.Length; i++)
        {
            m_XpMultiplier[i] = 0;
        }

        m_SelectedMission = mission;
        m_LocationNameText.text = location.m_LocationName.ToUpper();
		m_MissionNameText.text = $"{location.m_LocationName.ToUpper()} {mission.m_MissionName.ToUpper()}";
        m_MissionNameText.text = mission.m_MissionName;

        // The enemies for the battle, keyed by wave.
        Dictionary<int, List<Character>> enemies = GSBattleEnemy.GetBattleEnemies(mission.m_BattleID);

        // Shown when quick-loot stamina is below 1 and this battle has already been beaten.
        if (OutOfKitsune != null && ((Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() < 1) && DB.BattleDB.BattleIsBeaten( m_SelectedMission.m_BattleID))){
            OutOfKitsune.SetActive(true);
        }
        m_IsPvp = false;
        m_IsEvent = false;
        m_DraftCount = -1;
        SetUp(enemies, fightPressed, backPressed);
    }

    /// <summary>
    /// Like SetUpPve, but a non-null useOnlyProperty limits the hero list in InitHeroes by
    /// affinity, race or rarity.
    /// </summary>
    public void SetUpChallengeEventBattle(GSChallengeEventBattle challengeBattle, Action fightPressed, Action backPressed, string useOnlyProperty)
    {
        if (m_TutorialFightGlow)
        {
            m_TutorialFightGlow.gameObject.SetActive(false);
        }

        m_IsPvp = false;
        m_IsEvent = true;
        m_DraftCount = -1;

        int stamCost = DB.BattleDB.GetBattleStaminaCost(challengeBattle.battleID);
        Dictionary<int, List<Character>> enemies = GSBattleEnemy.GetBattleEnemies(challengeBattle.battleID);

        SetUp(enemies, fightPressed, backPressed, useOnlyProperty);
    }
    /// <summary>
    /// A draftCount above 0 makes InitHeroes list the draft heroes instead of owned units, and stop
    /// once that many heroes not on side quests have been added.
    /// </summary>
    public void SetUpDraftDungeonBattle(Dictionary<int, List<Character>> enemies, Action fightPressed, Action backPressed, int draftCount)
    {
        m_DraftCount = draftCount;

        SetUp(enemies, fightPressed, backPressed);
    }

    /// <summary>
    /// Reads the enemies field, so SetUp assigns it before calling this. Returns each enemy class
    /// ID with the display power of the first enemy of that class met. For example, a single wave
    /// of class 7 at 100, class 7 at 150 and class 9 at 80 gives {7: 100, 9: 80}.
    /// </summary>
    public Dictionary<int, float> SetupOpponentProperties()
    {
        Dictionary<int, float> ret = new();
        foreach (Image propertyImage in m_OpponentProperties)
        {
            propertyImage.material = m_DesaturateMaterial;
        }

        m_NumWaves = enemies.Count;

        // crawl through enemies, and remove the desaturate material for the colors of enemies we will face
        foreach(var wave in enemies.Values)
        {
            foreach (var enemy in wave)
            {
                if(!ret.ContainsKey(enemy.classID))
                {
                    ret.Add(enemy.classID, enemy.displayPower);
                }

                int index = PROPERTY_INDICES[enemy.affinity.ToLower()];
                m_OpponentProperties[index].material = null;
            }
        }

        return ret;
    }

    private Dictionary<int, List<Character>> enemies = new();
    /// <summary>
    /// Shared by every battle type. Enemy panels and enemy power are shown first, then every slot
    /// is cleared before InitHeroes builds the list and restores remembered picks.
    /// </summary>
    public void SetUp(Dictionary<int, List<Character>> enemies, Action fightPressed, Action backPressed, string useOnlyProperty = null)
    {
        if (!doneAwake)
        {
            AwakeSetup();
        }


        m_SetUp = true;
        // Assigned before SetupOpponentProperties, which reads the field instead of the parameter.
        this.enemies = enemies;

        m_EnemyScrollBox.Clear();
        this.fightPressed = fightPressed;
        this.backPressed = backPressed;

        // Adds one enemy panel per distinct class, not one per enemy.
        var enemyPowerByClass = SetupOpponentProperties();
        foreach(var classId in enemyPowerByClass.Keys)
        {
            var panel = Instantiate(m_EnemyPanelPrefab);
            panel.SimpleSetUp(classId, enemyPowerByClass[classId]);
            m_EnemyScrollBox.AddItem(panel.GetComponent<RectTransform>());
        }

        foreach (GameObject heroObj in m_HeroObjects)
        {
            if (heroObj != null)
            {
                heroObj.SetActive(true);
            }
        }

        // Recreated at the window count, which resets every spinner state.
        m_WindowsLoading = new bool[m_MapHeroWindows.m_Windows.Length];
        m_LoadStartTimes = new float[m_MapHeroWindows.m_Windows.Length];
        m_MapHeroWindows.ResetDiceEventAnimations();

        for(int i = 0; i < m_MapHeroWindows.m_Windows.Length; ++i){
            m_WindowsLoading[i] = false;
            m_LoadStartTimes[i] = 0.0f;
            // Every slot is emptied before InitHeroes, with its old model and any load still on
            // its way. Earlier picks come back only through the PlayerPrefs restore there.
            m_SelectedUnits[i] = INVALID_ID;
            m_LoadingKeys[i] = INVALID_ID;
            if (m_HeroObjects[i] != null)
            {
                Destroy(m_HeroObjects[i]);
            }
            UpdateUnitWindowState(i);
        }

        // The multiplier comes from a property named after the wave count. A value of 0, as when
        // the property is absent, is replaced by 1.
        float powerMultiplier = GSProperties.ByIdAsFloat("enemy team power multiplier waves "+ enemies.Count);
        powerMultiplier = powerMultiplier == 0 ? 1 : powerMultiplier;

        // Each enemy's power is rounded, then summed over all waves, rounded and scaled as a
        // float. For example, 100.4 and 200.6 give 100 + 201 = 301, and with a multiplier of 1.5
        // the text reads 451.5.
        m_EnemyPowerText.text  = (Mathf.RoundToInt( enemies.Values.Sum(wave => wave.Sum(c => Mathf.RoundToInt(c.displayPower)))) * powerMultiplier).ToString();
        // Skipped when the list is already built, because InitHeroes returns early until
        // ClearHeroPanels resets m_Init.
        InitHeroes(useOnlyProperty);

        TryEventFX();
    }


    /// <summary>
    /// Every event in the list overwrites the banner state, so the last event decides the outcome.
    /// The banner shows only when the fight button is enabled and that event has a running period.
    /// </summary>
    public void TryEventFX(){
        if(m_FightButtonFXEvent != null && m_FightButtonEventText != null){
            List<ExpEvent> events = GSExpEvent.GetSchedulablesForCurrentDate();
            if(events != null && events.Count > 0){
                int minLevel = events.Min (x => x.schedule.minPlayerLevel);

                if(BlitzHelper.currentUser.GetLevel() >= minLevel){

                    foreach(ExpEvent e in events){

                        if(m_StartGameButton.enabled && e.CurrentlyRunningPeriod() != null){
                            m_FightButtonFXEvent.SetActive(true);
                            m_FightButtonEventText.gameObject.SetActive(true);
                            m_FightButtonEventText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", e.BattleXP);
                        }else{
                            m_FightButtonFXEvent.SetActive(false);
                            m_FightButtonEventText.gameObject.SetActive(false);
                            m_FightButtonEventText.text = Core.Str.EMPTY;
                        }
                    }
                }
            }
        }
    }
    public void ButtonFight()
    {
        if (fightPressed != null)
        {
            fightPressed();
        }
    }

    /// <summary>
    /// The first time temporary picks are on the board, this shows a tooltip, records "DiceLeave"
    /// and stays on screen without unloading anything. From then on, die-rolled heroes are unloaded
    /// before the back callback runs.
    /// </summary>
    public void ButtonBack()
    {
        for (int i = 0; i < m_SelectedUnits.Length; ++i)
        {
            if (!m_IsPersistentSelection[i] && m_SelectedUnits[i] != INVALID_ID)
            {
                if (string.IsNullOrEmpty(BlitzPlayerPrefs.GetString("DiceLeave", null)))
                {
                    Tooltip.Get().OpenTooltip("ItemDiceLeaveTT");
                    BlitzPlayerPrefs.SetString("DiceLeave", "TRUE");
                    return;
                }
                int unitIndex = GetHeroPanelIndex(m_SelectedUnits[i]);
                UnLoadUnit(unitIndex, i, m_SelectedUnits[i]);
                m_XpMultiplier[i] = 0;
            }
        }

        if (backPressed != null)
        {
            backPressed();
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A linear search by unit ID that returns -1 when no panel matches. Indices change when the
    /// die panels are inserted, so callers look an index up again instead of storing it.
    /// </summary>
    int GetHeroPanelIndex(int id)
    {
        for (int unitIndex = 0; unitIndex < m_HeroPanelData.Count; unitIndex++)
        {
            if (m_HeroPanelData[unitIndex].GetUnitID() == id)
            {
                return unitIndex;
            }
        }
        return -1;
    }

    /// <summary>
    /// Does nothing for an empty slot, a rolling die slot or under a tutorial lock. A slot whose
    /// unit has no panel is only logged.
    /// </summary>
    public void ButtonClearSlot(int slotIndex)
    {
        if (tutorialFightLock || tutorialLock)
        {
            return;
        }

        if (m_SelectedUnits[slotIndex] == INVALID_ID || IsSlotRollingEventDie(slotIndex))
        {
            return;
        }
        int unitIndex = GetHeroPanelIndex(m_SelectedUnits[slotIndex]);
        if (unitIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        UnLoadUnit(unitIndex, slotIndex, m_SelectedUnits[slotIndex]);
    }

    /// <summary>
    /// Turns scrolling back on after a drag turned it off, and clamps the position into 0–1 because
    /// the filtered list may have shrunk.
    /// </summary>
    private void UpdateUnitScrollRect() {

        m_ScrollBox.scrollRect.enabled = true;
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
    }
    /// <summary>
    /// Redraws one window from m_SelectedUnits. A locked fourth slot shows the unlock level and
    /// returns early. An empty slot shows the empty icon. A filled slot shows affinity colour,
    /// stars, power, pet and the XP event banner.
    /// </summary>
    private void UpdateUnitWindowState(int selectionIndex)
    {
        // Check for level requirement to unlock fourth selection
        if (selectionIndex == MAX_UNITS - 1)
        {
            // PvP skips the level check, so all four slots are open there.
            if (!m_IsPvp && BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot"))
            {
                int fourthSlotLevel = GSLevelUnlock.ByFeature("fourth slot");
                m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(true);
                m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(true);
                m_MapHeroWindows.m_FourthWindowLockText.text = ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt+"\n"+ScriptLocalization.TXT_UI_Generic_Level+" " +fourthSlotLevel;
                m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = Color.grey;
                m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
                m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
                m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(false);
                return;
            }
            else
            {
                m_MapHeroWindows.m_FourthWindowLockIcon.SetActive(false);
                m_MapHeroWindows.m_FourthWindowLockText.gameObject.SetActive(false);
            }
        }

        if (m_SelectedUnits[selectionIndex] == INVALID_ID)
        {
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = m_EmptyWindowColor;
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.black);
            m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(false);
            m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(true);
            m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(false);
            m_MapHeroWindows.m_Windows[selectionIndex].SetEventBanner(false, Core.Str.EMPTY);
        }
        else
        {
            // Indexing units throws for an ID the user does not own. LoadUnit checks ownership
            // before any call reaches this point.
            int unitId = m_SelectedUnits[selectionIndex];
            Character character = BlitzHelper.currentUser.units[unitId];
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.color = ColorConstants.GetAffinityColor(character.affinity);
            m_MapHeroWindows.m_Windows[selectionIndex].m_Background.material.SetColor("_HighlightColor", Color.white);
            m_MapHeroWindows.m_Windows[selectionIndex].m_InfoWindow.SetActive(true);
            m_MapHeroWindows.m_Windows[selectionIndex].m_EmptyIcon.SetActive(false);
            m_MapHeroWindows.m_Windows[selectionIndex].m_Rank.SetStars(character.rank, -10, false);

            m_MapHeroWindows.m_Windows[selectionIndex].m_PowerText.text = Mathf.RoundToInt(character.displayPower).ToString();

            Pet pet = character.activePet;
            if (pet != null)
            {
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(true);
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetImage.SetSprite(pet.image, false);

                Button btn = m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.GetComponent<Button>();

                // The old listener is removed so the pet button opens only the hero currently in
                // this slot.
                if (btn != null) {
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => OnPetButtonClicked(character));
                }
            }
            else
            {
                m_MapHeroWindows.m_Windows[selectionIndex].m_PetContainer.SetActive(false);
            }

            // For heroes below max level, a running XP event shows its banner on the window. For
            // max-level heroes, it opens a tooltip instead.
            List<ExpEvent> events = GSExpEvent.GetSchedulablesForCurrentDate();
            if(events != null && events.Count > 0){
                int minLevel = events.Min (x => x.schedule.minPlayerLevel);

                if(BlitzHelper.currentUser.GetLevel() >= minLevel){
                    if(character.maxLevel != character.level){
                        foreach(ExpEvent e in events){
                            GSExpEventPeriod currentPeriod = e.CurrentlyRunningPeriod();
                            if(currentPeriod != null){
                                m_MapHeroWindows.m_Windows[selectionIndex].SetEventBanner(true, LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", e.BattleXP));
                            }
                        }
                    }else{
                        foreach(ExpEvent e in events){
                            GSExpEventPeriod currentPeriod = e.CurrentlyRunningPeriod();
                            if(currentPeriod != null){
                                Tooltip.Get().OpenTooltip("XPEvent_MaxLevelHero");
                            }
                        }
                    }
                }
            }
        }
        // Also reached for empty slots. Only the locked fourth slot returns before this check.
        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SLOT4UNLOCK);
    }

    /// <summary>
    /// Handles a tap on a panel. A hero already placed is removed from its slot. Otherwise the
    /// first empty slot that is not rolling gets the hero, or the die roll. When every slot is
    /// full, nothing happens.
    /// </summary>
    private void ButtonUnitSelected(Character character, int unitIndex)
    {
        // Hero panels pass their character, and its index is looked up again because the die
        // panels may have shifted the list.
        if (character != null) unitIndex = GetHeroPanelIndex(character.unitID);
        if (tutorialFightLock || tutorialLock)
        {
            return;
        }

        int unit = m_HeroPanelData[unitIndex].GetUnitID();
        for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
        {
            if (m_SelectedUnits[i] == unit)
            {
                UnLoadUnit(unitIndex, i, unit);
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                UpdateUnitScrollRect();
                return;
            }
        }

        for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
        {
            if (m_SelectedUnits[i] == INVALID_ID && !IsSlotRollingEventDie(i))
            {
                if (m_HeroPanelData[unitIndex].IsItem())
                {
                    // The IDs already on the board, sent with the roll request. The filter x > 0
                    // leaves out INVALID_ID.
                    List<int> currentHeros = m_SelectedUnits.Where(x => x > 0).ToList();
                    HandleItemDrop(m_HeroPanelData[unitIndex].GetItemID(), i, currentHeros, unitIndex);
                }
                else
                {
                    LoadUnit(unitIndex, i, unit);
                }
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                UpdateUnitScrollRect();
                return;
            }
        }
    }

    /// <summary>
    /// Finishes a drag. It finds the window under the pointer, replaces that window's occupant, and
    /// then either rolls a die or loads the dragged hero. A drop outside every window puts the
    /// panel back into the list.
    /// </summary>
    private void UnitDroppedEvent()
    {
        int selectionIndex = Array.FindIndex(m_MapHeroWindows.m_Windows, (x) => { return x.m_Camera.pixelRect.Contains(Input.mousePosition); });
        // Under the tutorial lock, a drop onto a filled slot counts as a drop outside any window,
        // so the tutorial's picks cannot be replaced.
        if(tutorialLock)
        {
            if(selectionIndex >= 0 && m_SelectedUnits[selectionIndex] != INVALID_ID)
            {
                selectionIndex = -1;
            }
        }

        // This returns before the tile is hidden and before m_DraggingUnitIndex is reset.
        if (tutorialFightLock)
        {
            return;
        }

        // A rolling die slot cannot take a drop, so that case falls to the outside branch.
        if (selectionIndex >= 0 && !IsSlotRollingEventDie(selectionIndex))
        {
            m_XpMultiplier[selectionIndex] = 0;
            // Prepare list of hero we might seek to avoid duplicates in time for Event Item usage
            List<int> currentHeros = m_SelectedUnits.Where(x => x > 0).ToList();
            // The occupant's ID is already in currentHeros, because the list is built before the
            // occupant is unloaded.
            if (m_SelectedUnits[selectionIndex] != INVALID_ID)
            {
                // Once "DiceEquipWarning" is set, dropping a hero onto a die-rolled slot also asks
                // the server to clear that slot.
                if (!string.IsNullOrEmpty(BlitzPlayerPrefs.GetString("DiceEquipWarning", null)))
                {
                    if (m_IsPersistentSelection[selectionIndex] == false && m_HeroPanelData[m_DraggingUnitIndex].IsItem() == false && DiceEvent.currentEvent != null)
                    {
                        ServerManager.Instance.SendMSG_eventClearRolledHeroSlot(selectionIndex, resp =>
                        {
                            if (resp != null)
                            {
                            }
                        });
                    }
                }
                int unitIndex = GetHeroPanelIndex(m_SelectedUnits[selectionIndex]);
                if (unitIndex == -1)
                {
                    Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[selectionIndex]));
                    return;//Probably the same character
                }
                // When a die lands on a filled slot, the server-side clear is skipped, because the
                // roll request that follows takes over the slot.
                bool shouldClear = m_HeroPanelData[m_DraggingUnitIndex].IsItem() == false;
                UnLoadUnit(unitIndex, selectionIndex, m_SelectedUnits[selectionIndex], shouldClear);
            }
            if (m_HeroPanelData[m_DraggingUnitIndex].IsItem())
            {
                HandleItemDrop(m_HeroPanelData[m_DraggingUnitIndex].GetItemID(), selectionIndex, currentHeros, m_DraggingUnitIndex);
            }
            else
            {
                LoadUnit(m_DraggingUnitIndex, selectionIndex, m_HeroPanelData[m_DraggingUnitIndex].GetUnitID());
            }
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else
        {
            // Unmarking the panel and reapplying the filter makes the dragged hero visible in the
            // list again.
            m_HeroPanelData[m_DraggingUnitIndex].SetSelected(false);
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        }
        // Hides the tile and ends the drag for both branches.
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
        m_DraggingUnitIndex = -1;

        UpdateUnitScrollRect();
    }

    /// <summary>
    /// Starts dragging a panel. An empty die stack cannot be dragged. A hero panel is hidden from
    /// the list at once, while a die panel stays visible.
    /// </summary>
    private void UnitDragStartEvent(Character character, int unitIndex)
    {
        // The tutorial's fight lock refuses a drop, so no drag starts under it.
        if (tutorialFightLock)
        {
            return;
        }
        if (character != null) unitIndex = GetHeroPanelIndex(character.unitID);
        if (m_HeroPanelData[unitIndex].IsItem() && m_HeroPanelData[unitIndex].GetItemCount() <= 0)
        {
            return;
        }

        m_HeroPanelData[unitIndex].SetSelected(true);
        if (!m_HeroPanelData[unitIndex].IsItem()) {
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
        }
        // Scrolling is off during the drag so the pointer moves the tile instead of the list.
        // UpdateUnitScrollRect turns it back on.
        m_ScrollBox.scrollRect.enabled = false;
        if (character != null)
        {
            m_DraggableUnitTile.InitializeStaticCharacter(character, string.Empty);
        }
        else if (m_HeroPanelData[unitIndex].IsItem())
        {
            m_DraggableUnitTile.InitializeItemPortrait(m_HeroPanelData[unitIndex].GetItemID());
        }
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);
        m_DraggingUnitIndex = unitIndex;
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
        // Runs one Update pass right away, so the tile is placed under the pointer in this same
        // frame.
        Update();
    }

    /// <summary>
    /// A long press on a hero panel opens its info menu, except during the intro tutorial.
    /// </summary>
    private void UnitHoldEvent(Character character, int unitIndex)
    {
        if (IntroTutorialManager.isTutorial) {
            return;
        }

        if (character != null && !IntroTutorialManager.isTutorial)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.Setup(character, false);
            });
        }
    }
    /// <summary>
    /// Empties a slot and undoes everything LoadUnit set up for it. When shouldClear is true during
    /// a dice event, the server is also told to clear the slot.
    /// </summary>
    private void UnLoadUnit(int unitIndex, int selectionIndex, int unitId, bool shouldClear = true)
    {
        if (shouldClear) {
            if (DiceEvent.currentEvent != null)
            {
                ServerManager.Instance.SendMSG_eventClearRolledHeroSlot(selectionIndex, resp =>
                {
                    if (resp != null)
                    {
                    }
                });
            }
        }

        m_WindowsLoading[selectionIndex] = false;
        // Dropping the loading key makes any model still loading for this slot destroy itself when
        // it arrives.
        m_LoadingKeys[selectionIndex] = INVALID_ID;
        m_SelectedUnits[selectionIndex] = INVALID_ID;
        BlitzHelper.currentUser.units.TryGetValue(unitId, out Character sd);
        // Releases the loaded asset and stores 0 as the slot's class ID.
        MenuModelLoader.Unload3DModel(m_LoadedUnits[selectionIndex]);
        m_LoadedUnits[selectionIndex] = 0;
        // Unmarking the panel and refiltering makes the hero reappear in the list.
        m_HeroPanelData[unitIndex].SetSelected(false);
        m_ScrollBox.ApplyFilter(ScrollBoxFilter);
        if (m_HeroObjects[selectionIndex] != null)
        {
            Destroy(m_HeroObjects[selectionIndex]);
        }
        m_FriendIcons[selectionIndex].gameObject.SetActive(false);

        if (DiceEvent.currentEvent != null)
        {
            if (m_XpMultiplier[selectionIndex] > 0)
            {
            }
        }

        // Redraws the window, the team power, the count and the fight button.
        UpdateUnitWindowState(selectionIndex);
        UpdateCount();
    }

    /// <summary>
    /// Places unitId in the slot and loads its preview model. isPersistent is false only for
    /// die-rolled heroes.
    /// </summary>
    private void LoadUnit(int unitIndex, int selectionIndex, int unitId, bool isPersistent = true)
    {
        //Can't be loading things quite yet..
        if (selectionIndex == MAX_UNITS - 1 && !m_IsPvp)
        {
            // A locked fourth slot refuses the hero: its panel is unmarked so it returns to the
            // list.
            int userlevel = BlitzHelper.currentUser.GetLevel();
            int fourthSlotReq = GSLevelUnlock.ByFeature("fourth slot");
            if(userlevel < fourthSlotReq)
            {
                m_HeroPanelData[unitIndex].SetSelected(false);
                    
                m_ScrollBox.ApplyFilter(ScrollBoxFilter);
                return;
            }

        }
        // Each request gets a fresh key. The callback below compares it to m_LoadingKeys to ignore
        // loads that were superseded or cancelled.
        int loadingKey = m_NextLoadingKey;
        m_NextLoadingKey++;
        m_LoadingKeys[selectionIndex] = loadingKey;
        m_SelectedUnits[selectionIndex] = unitId;
        m_IsPersistentSelection[selectionIndex] = isPersistent;
        m_HeroPanelData[unitIndex].SetSelected(true);
        // The visible list item is marked as well, so a die panel keeps its corner icon after use.
        MapHeroPanel listItem = m_ScrollBox.GetListItem<MapHeroPanel>(unitIndex);
        if (listItem != null)
        {
            listItem.SetSelected(true);//Because it still needs to show the Event Item icon in the corner
        }
        if (!m_HeroPanelData[unitIndex].IsItem())
        {
            m_ScrollBox.ApplyFilter(ScrollBoxFilter);
        }
        int classId = -1;
        // A unit the user does not own is unloaded right away, so the slot goes back to empty.
        if (BlitzHelper.currentUser.units.ContainsKey(unitId))
        {
            classId = BlitzHelper.currentUser.units[unitId].classID;
        }
        else
        {
            // The unit is not owned, so the slot is cleared and nothing is loaded.
            UnLoadUnit(unitIndex, selectionIndex, unitId);
            return;
        }

        // A rolling die slot keeps its roll display. EndRandomHeroAnimation redraws the window
        // once the roll ends.
        if (!IsSlotRollingEventDie(selectionIndex))
        {
            UpdateUnitWindowState(selectionIndex);
        }
        UpdateCount();

        if(m_HeroObjects != null)
            Destroy(m_HeroObjects[selectionIndex]);
        // Starts the spinner clock that Update checks against the spinner threshold.
        m_WindowsLoading[selectionIndex] = true;
        m_LoadStartTimes[selectionIndex] = Time.realtimeSinceStartup;

        // Releases whatever asset the slot held before recording the new class ID.
        MenuModelLoader.Unload3DModel(m_LoadedUnits[selectionIndex]);
        m_LoadedUnits[selectionIndex] = classId;
        MenuModelLoader.Load3DModel(classId, m_MapHeroWindows.m_Windows[selectionIndex].m_HeroAnchor, Vector3.zero, Quaternion.Euler(0, 150, 0), 2, GetComponentInParent<Canvas>().worldCamera, gameObject, delegate (GameObject go)
        {
            // A stale callback means the slot was cleared or reloaded since this request, so its
            // object is discarded.
            if (m_LoadingKeys[selectionIndex] != loadingKey)
            {
                Destroy(go);
                return;
            }
            m_WindowsLoading[selectionIndex] = false;
            if(go == null)
            {
                return;
            }

            // A model for a rolling slot stays hidden until EndRandomHeroAnimation shows it.
            if (IsSlotRollingEventDie(selectionIndex))
            {
                go.SetActive(false);
            }

            m_HeroObjects[selectionIndex] = go;
            m_HeroObjects[selectionIndex].name = "unit3dmodel";

            if (DiceEvent.currentEvent != null)
            {
                if (m_XpMultiplier[selectionIndex] > 0)
                {
                }
            }

            // Gives the preview a placeholder Character with only hp and class set, marked as hero
            // team.
            BattleCharacter battleChar = m_HeroObjects[selectionIndex].AddComponent<BattleCharacter>();
            battleChar.character = new Character();
            battleChar.character.hp = 1.0f;
            battleChar.character.classID = classId;
            battleChar.isHeroTeam = true;

            BattleChar realChar = battleChar.GetComponentInChildren<BattleChar>(true);
            // The height is at least 5.5, and the model is lowered by it. For example, lower 2 and
            // upper 2.5 give 4.5, which is raised to 5.5; with a menu offset of 1, the local y is
            // -4.5.
            float totalHeight = Mathf.Max(5.5f, realChar.fixedLowerHeight + realChar.fixedUpperHeight);

            go.transform.localPosition = (Vector3.up * (realChar.verticalMenuOffset - totalHeight));
            go.transform.localRotation *= Quaternion.Euler(realChar.menuRotationOffset);

            // The icons appear for 1 s. Only other filled slots with a loaded model get one.
            m_FriendIconTimer = 1.0f;
            for (int i = 0; i < m_SelectedUnits.Length && i < m_HeroObjects.Length; ++i)
            {
                m_FriendIcons[i].gameObject.SetActive(false);
                if (m_SelectedUnits[i] != INVALID_ID && m_SelectedUnits[i] != m_SelectedUnits[selectionIndex] && m_HeroObjects[i] != null)
                {
                    Collider coll = m_HeroObjects[i].GetComponentInChildren<Collider>();

                    if (coll != null)
                    {
                        // The icon is placed above the model by the collider's height and 2 units
                        // toward -z. Without a collider, it keeps its previous position.
                        m_FriendIcons[i].transform.position = m_HeroObjects[i].transform.position + coll.bounds.size.y * Vector3.up + -2.0f * Vector3.forward;
                    }
                    // The icon was hidden above, so its level text is found among inactive children.
                    m_FriendIcons[i].GetComponentInChildren<Text>(true).text = BlitzHelper.currentUser.GetFriendshipLevel(BlitzHelper.currentUser.units[m_SelectedUnits[i]].classID, BlitzHelper.currentUser.units[m_SelectedUnits[selectionIndex]].classID).ToString();
                    // The number shown is the friendship level between that slot hero's class and
                    // the class just loaded.
                    m_FriendIcons[i].gameObject.SetActive(true);
                }
            }
        }, true);
    }
    
    /// <summary>
    /// The rolling flag lives on the shared window, and StartRandomHeroAnimation and
    /// EndRandomHeroAnimation set and clear it.
    /// </summary>
    private bool IsSlotRollingEventDie(int slot)
    {
        return m_MapHeroWindows.m_Windows[slot].m_RollingDie;
    }

    /// <summary>
    /// Counts the panels that may be picked at random. Update and InitHeroes disable the die panels
    /// when this is 0.
    /// </summary>
    public int CountValidHeroes()
    {
        int heroCount = 0;
        for (int i = 0; i < m_HeroPanelData.Count; ++i)
        {
            if (m_HeroPanelData[i].IsValidRandomSelection())
            {
                ++heroCount;
            }
        }
        return heroCount;
    }

    private int GetRandomLevelableUnit()
    {
        List<int> potentialHeros = new List<int>();
        foreach (int id in BlitzHelper.currentUser.units.Keys)
        {
            Character character = BlitzHelper.currentUser.units[id];
            if(character.isMaxRank)
            {
                continue;
            }
            potentialHeros.Add(id);
        }
        if(potentialHeros.Count == 0)
        {
            return 0;
        }

        return UnityEngine.Random.Range(0, potentialHeros.Count - 1);
    }

    /// <summary>
    /// Uses one die on a slot. The same fourth-slot lock applies. An empty stack, a pending roll or
    /// a slot already rolling stops it before anything is consumed.
    /// </summary>
    private void HandleItemDrop(int dieID, int slot, List<int> currentHeroes, int selectedUnitIndex)
    {
        if (slot == MAX_UNITS - 1 && !m_IsPvp)
        {
            int userlevel = BlitzHelper.currentUser.GetLevel();
            int fourthSlotReq = GSLevelUnlock.ByFeature("fourth slot");
            if(userlevel < fourthSlotReq)
            {
                return;
            }
        }

        if (m_HeroPanelData[selectedUnitIndex].GetItemCount() <= 0)
        {
            return;
        }

        // Only one roll may wait for the server at a time, across all slots.
        if (m_DiceRollResponsePending == true || IsSlotRollingEventDie(slot))
        {
            return;
        }

        // Stock is reduced locally on both the data and the visible item before the server
        // replies, and a failed roll does not restore it.
        m_HeroPanelData[selectedUnitIndex].ConsumeItem();
        MapHeroPanel listItem = m_ScrollBox.GetListItem<MapHeroPanel>(selectedUnitIndex);
        if (listItem != null)
        {
            listItem.ConsumeItem();
        }
        // The flip animation starts before the request. Update keeps it going until the reply
        // clears m_DiceRollResponsePending.
        StartRandomHeroAnimation(dieID, slot);

        if (DiceEvent.currentEvent != null)
        {
            m_DiceRollResponsePending = true;
            ServerManager.Instance.SendMSG_eventRollHeroDie(dieID, slot, currentHeroes.ToArray(),
              resp =>
            {
                m_DiceRollResponsePending = false;
                if (resp != null && resp.success)
                {
                    // Without a matching dice entry, the slot's multiplier stays 0.
                    GSDiceEventItem diceInfo = GSStaticData<GSDiceEventItem>.ByID(m_DiceStringIDs[dieID]);
                    if (diceInfo != null)
                    {
                        m_XpMultiplier[slot] = (int)diceInfo.xpMultiplier;
                    }
                    Singleton<AnalyticsManager>.Instance.DieHeroRolled(resp, diceInfo);
                    int unitId = resp.unitID;
                    // The rolled hero is loaded as a temporary pick. If no panel matches, nothing
                    // is loaded, and Update still ends the animation because the pending flag is
                    // now clear.
                    for (int i = 0; i < m_HeroPanelData.Count; ++i)
                    {
                        if (m_HeroPanelData[i].GetUnitID() == unitId)
                        {
                            LoadUnit(i, slot, unitId, false);
                            break;
                        }
                    }
                }
                else
                {
                    // On failure, the animation stops at once and the slot stays empty.
                    EndRandomHeroAnimation(slot);
                }

            });
        }
    }

    /// <summary>
    /// Fills m_FlipList with every randomly selectable panel and resets the window's flip timer and
    /// frame. If no panel qualifies, the slot is not marked as rolling.
    /// </summary>
    private void StartRandomHeroAnimation(int dieID, int slot)
    {
        m_FlipList = new List<int>();
        for (int i = 0; i < m_HeroPanelData.Count; ++i)
        {
            if (m_HeroPanelData[i].IsValidRandomSelection())
            {
                m_FlipList.Add(i);
            }
        }
        if (m_FlipList.Count > 0)
        {
            m_MapHeroWindows.m_Windows[slot].m_RollingDie = true;
            m_MapHeroWindows.m_Windows[slot].m_FlipTimer = 0.0f;
            m_MapHeroWindows.m_Windows[slot].m_FlipIndex = 0;
            GSDiceEventItem diceInfo = GSStaticData<GSDiceEventItem>.ByID(m_DiceStringIDs[dieID]);
            if (diceInfo.xpMultiplier > 3 + Core.Util.LOWEST_PRECISION_EPSILON)
            {
            }
            else
            {
            }
        }
    }

    /// <summary>
    /// Set from request until reply in HandleItemDrop. Update checks it before ending a roll.
    /// </summary>
    private bool m_DiceRollResponsePending = false;

    /// <summary>
    /// Shows the model that LoadUnit hid during the roll, redraws the window, and then clears the
    /// rolling flag.
    /// </summary>
    private void EndRandomHeroAnimation(int slot)
    {
        if (m_XpMultiplier[slot] == 3)
        {
        }
        else if (m_XpMultiplier[slot] == 10)
        {
        }
        else
        {
        }

        if (m_HeroObjects[slot] != null)
        {
            m_HeroObjects[slot].SetActive(true);
        }
        else
        {
        }
        UpdateUnitWindowState(slot);
        m_MapHeroWindows.m_Windows[slot].m_RollingDie = false;
    }

    /// <summary>
    /// True if any slot is marked non-persistent, whether or not it holds a hero.
    /// </summary>
    public bool AreAnySelectionsTemporary()
    {
        for (int i = 0; i < m_IsPersistentSelection.Length; ++i)
        {
            if (!m_IsPersistentSelection[i])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Recomputes team power and count from m_SelectedUnits. For example, heroes of 120.4 and 80.4
    /// power show "201" and "2/4" followed by the localized heroes label. The fight button is
    /// enabled and undimmed from one hero on.
    /// </summary>
    public void UpdateCount()
    {
        float power = 0;
        m_SelectedUnitCount = 0;
        foreach (int unit in m_SelectedUnits)
        {
            if (unit != INVALID_ID)
            {
                power += BlitzHelper.currentUser.units[unit].displayPower;
                ++m_SelectedUnitCount;
            }
        }
        m_TeamPowerText.text = Mathf.RoundToInt(power).ToString();
        m_UnitCountText.text = m_SelectedUnitCount + "/" + MAX_UNITS + " " + ScriptLocalization.TXT_UI_Village_Heroes.ToUpper();
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
        bool fightEnabled = m_SelectedUnitCount >= MIN_UNITS;
        m_StartGameButton.enabled = fightEnabled;
        UIDesaturater.SetDesaturated(m_StartGameButton.gameObject, !fightEnabled);

        // Runs after the button state changes, because TryEventFX checks whether the button is
        // enabled.
        TryEventFX();
    }

    /// <summary>
    /// A value of -1 turns the draft cap off. The draft setup stores its count here before SetUp.
    /// </summary>
    private int m_DraftCount = -1;

    /// <summary>
    /// Builds the panel list, adds the die panels during a dice event, and then reloads the
    /// remembered slots. It runs once per ClearHeroPanels.
    /// </summary>
    private void InitHeroes(string useOnlyProperty = null)
    {
        if (m_Init)
        {
            return;
        }
        ClearHeroPanels();
        m_Init = true;
        List<ServerObjects.UserSideQuest> userSideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
        // The IDs of heroes away on side quests: quests not complete whose end timestamp is still
        // ahead of the current database time.
        List<int> heroesInSideQuests = userSideQuests != null? userSideQuests.SelectMany(x=> x!=null && x.units!=null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0 ? x.units : new int[] { }).ToList() : new List<int>();
        List<Character> heros = null;
        if (m_DraftCount > 0)
        {
            //Bypass character filter
            heros = Singleton<DraftDungeonManager>.Instance.GetDraftList();
        }
        else
        {
            // Owned heroes are sorted strongest first. With a property, a hero is kept if its
            // lowercased affinity matches, its race equals the lowered text as stored, or its
            // rarity equals the number rarityNumberForName gives for that text.
            heros = BlitzHelper.currentUser.units.Values.OrderByDescending(x => x.displayPower).ToList();
            if (useOnlyProperty != null)
            {
                string lowered = useOnlyProperty.ToLower();
                heros = heros.Where(x => x.affinity.ToLower() == lowered || x.race == lowered || x.rarity == GSCharacter.rarityNumberForName(lowered)).ToList();
            }
        }

        m_HeroPanelData = new List<MapHeroPanelData>();
        int heroCount = 0;
        for (int unitIndex = 0; unitIndex < heros.Count; unitIndex++)
        {
            Character unit = heros[unitIndex];

            // Taps, drag starts and holds on each panel are routed to ButtonUnitSelected,
            // UnitDragStartEvent and UnitHoldEvent.
            MapHeroPanelData panelData = new MapHeroPanelData(m_HeroPanelData.Count, unit, ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
            panelData.SetupType = MapHeroPanelData.SetupFunction.Advanced;

            int heroInSQIndex = heroesInSideQuests.FindIndex(x => x == unit.unitID);
            
            // A hero on a side quest is listed with its quest attached but not counted in
            // heroCount.
            if (heroInSQIndex > -1)
            {
                Debug.Log("Away in quest!!!");
                int HeroInSQ = heroesInSideQuests[heroInSQIndex];
                Debug.Log("Found hero ? " + HeroInSQ == null ? "it's null" : "we found it");
                var heroSideQuest = userSideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(HeroInSQ));
                if (heroSideQuest != null)
                {
                    Debug.Log("Got heroSideQuest");
                    panelData.SetSideQuest(heroSideQuest);
                }
                else
                {
                    Debug.Log("Couldn't find userSideQuest where the hero is WTF");
                }
            }
            else
            {
                ++heroCount;
            }

            foreach (int selectedUnit in m_SelectedUnits)
            {
                if (selectedUnit == unit.unitID)
                {
                    panelData.SetSelected(true);
                    break;
                }
            }
            m_HeroPanelData.Add(panelData);
            // The draft cap counts only heroes not on side quests. With a cap of 3 and one hero
            // away, four panels are added.
            if (m_DraftCount > 0 && heroCount >= m_DraftCount)
            {
                break;
            }
        }
        // Hero panels are added first. The die panels are inserted ahead of them afterwards.
        m_ScrollBox.AddItems(m_HeroPanelData, m_UnitPanelPrefab.gameObject);

        int validHeroCount = CountValidHeroes();
        if (DiceEvent.currentEvent != null)
        {
            // The dice panels are built after m_ScrollBox.AddItems and inserted at the front, so
            // gold ends at index 0 and white at index 1. Every hero index shifts up by two, which
            // is why a hero's index is looked up again through GetHeroPanelIndex and not kept from
            // before.
            MapHeroPanelData whiteData = new MapHeroPanelData(1, WHITE_DICE_ID, m_DiceStringIDs[WHITE_DICE_ID], m_WhiteDice, this, ButtonUnitSelected, UnitDragStartEvent);
            whiteData.SetupType = MapHeroPanelData.SetupFunction.Item;
            m_HeroPanelData.Insert(0, whiteData);
            MapHeroPanelData goldData = new MapHeroPanelData(0, GOLD_DICE_ID, m_DiceStringIDs[GOLD_DICE_ID], m_GoldDice, this, ButtonUnitSelected, UnitDragStartEvent);
            goldData.SetupType = MapHeroPanelData.SetupFunction.Item;
            m_HeroPanelData.Insert(0, goldData);
            m_ScrollBox.InsertRange(0, new MapHeroPanelData[] { goldData, whiteData }, m_UnitPanelPrefab.gameObject);
        }

        // With no hero selectable at random, both die panels at indices 0 and 1 start disabled.
        if (DiceEvent.currentEvent != null && validHeroCount <= 0)
        {
            for (int i = 0; i < 2; i++)
            {
                if (m_HeroPanelData[i].IsItem())
                {
                    m_HeroPanelData[i].DisableItem();
                    MapHeroPanel panelObj = m_ScrollBox.GetListItem<MapHeroPanel>(i);
                    if (panelObj != null)
                    {
                        panelObj.DisableItem();
                    }
                }
            }
        }

        for (int i = 0; i < m_SelectedUnits.Length; ++i)
        {

            // A remembered hero is restored only if it still has a panel and is not on a side
            // quest. A hero missing from a filtered or draft list is skipped.
            int rememberedUnitID = PlayerPrefs.GetInt(string.Format(REMEMBER_SELECTED_UNIT_KEY, i), INVALID_ID);
            if (rememberedUnitID != INVALID_ID && !heroesInSideQuests.Contains(rememberedUnitID))
            {
                Debug.Log("InitHeroes()::rememberedUnitID = " + rememberedUnitID);

                int unitIndex = GetHeroPanelIndex(rememberedUnitID);
                Debug.Log("unitIndex array.FindIndex = " + unitIndex);

                if (unitIndex >= 0)
                {
                    Debug.Log("LoadUnit(" +unitIndex + ", "+ i + ", "+ rememberedUnitID+")");
                    LoadUnit(unitIndex, i, rememberedUnitID);
                }
                else
                {
                    Debug.Log("unitIndex < 0 so continue");
                }
            }
            else
            {
                Debug.Log("InitHeroes()::heroesInSideQuests.Contains(rememberedUnitID) = " + rememberedUnitID + " continue");
            }
        }

        UpdateCount();

        // After the restore, the list is scrolled back to its start.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0f;
    }

    /// <summary>
    /// Resetting m_Init lets the next InitHeroes rebuild the list.
    /// </summary>
    private void ClearHeroPanels()
    {
        m_Init = false;
        if(m_HeroPanelData != null)
            m_HeroPanelData.Clear();
        m_ScrollBox.Clear();
    }

    /// <summary>
    /// Dragging a hero out of its window empties the slot and starts a list drag with that hero.
    /// Dropping it outside leaves the slot empty, and dropping it on a window places it there.
    /// </summary>
    private void OnWindowDrag(int slotIndex)
    {
        if (tutorialFightLock || tutorialLock)
        {
            return;
        }

        // Die-rolled heroes cannot be dragged out of their window.
        if (m_SelectedUnits[slotIndex] == INVALID_ID || IsSlotRollingEventDie(slotIndex) || !m_IsPersistentSelection[slotIndex])
        {
            return;
        }
        int unitIndex = GetHeroPanelIndex(m_SelectedUnits[slotIndex]);
        if (unitIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
        int unitId = m_SelectedUnits[slotIndex];
        UnLoadUnit(unitIndex, slotIndex, unitId);
        Character character = BlitzHelper.currentUser.units[unitId];
        UnitDragStartEvent(character, unitIndex);
    }

    /// <summary>
    /// A long press on a filled window opens its hero's info menu. Clearing m_InTouch keeps the
    /// same press from also turning into a drag.
    /// </summary>
    private void OnWindowHold(int slotIndex)
    {
        if (IntroTutorialManager.isTutorial || m_SelectedUnits[slotIndex] == INVALID_ID || IsSlotRollingEventDie(slotIndex))
        {
            return;
        }
        int unitIndex = GetHeroPanelIndex(m_SelectedUnits[slotIndex]);
        if (unitIndex == -1)
        {
            return;
        }
        int unitId = m_SelectedUnits[slotIndex];
        Character character = BlitzHelper.currentUser.units[unitId];
        if (character != null)
        {
            m_InTouch = false;
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.Setup(character, false);
            });
        }
    }

    /// <summary>
    /// Shows the new pet on the first slot holding the pet's unit.
    /// </summary>
    private void OnPetActivated(Pet pet, string source)
    {
        if (pet != null)
        {
            for (int slotIndex = 0; slotIndex < m_SelectedUnits.Length; ++slotIndex)
            {
                if (m_SelectedUnits[slotIndex] == pet.unitID)
                {
                    m_MapHeroWindows.m_Windows[slotIndex].m_PetContainer.SetActive(true);
                    m_MapHeroWindows.m_Windows[slotIndex].m_PetImage.SetSprite(pet.image, false);
                    break;
                }
            }
        }
    }

    private void OnPetButtonClicked(Character character)
    {
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }

        if (null != character)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
            {
                menu.Setup(character, false);
            });
        }
    }

    /// <summary>
    /// Keeps only panels not marked selected. Entries that are not MapHeroPanelData are hidden.
    /// </summary>
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData panelData = dataSource as MapHeroPanelData;
        if (null == panelData)
        {
            return false;
        }
        return !panelData.Selected;
    }

    /// <summary>
    /// Hides the left and bottom bars and sets which top bar parts stay visible while picking.
    /// </summary>
    public override void ChangeTopConfig()
    {
        if(VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
            VillageManager.Instance.SetLeftVisible(false);
            VillageManager.Instance.SetBottomVisible(false);
        }
    }

    /// <summary>
    /// Stock of each die, read from the user's items in SetUpPve and shown on the die panels.
    /// </summary>
    private int m_WhiteDice;
    private int m_GoldDice;
    /// <summary>
    /// Numeric die item ID mapped to the string ID used for GSDiceEventItem lookups. It is filled
    /// in SetUpPve during a dice event.
    /// </summary>
    private Dictionary<int, string> m_DiceStringIDs = new Dictionary<int, string>();
    /// <summary>
    /// Keys into both the user's items and m_DiceStringIDs for the white and gold die.
    /// </summary>
    public static readonly int WHITE_DICE_ID = 501;
    public static readonly int GOLD_DICE_ID = 502;
}
