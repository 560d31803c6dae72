/*
 * Runs a turn-based battle as a chain of coroutines on one scene-wide instance.
 * StartInitialization starts MainBattleLoop, which sets up managers, the map and both teams, and
 * then handles each enemy wave in turn. For each wave it calls StartWave, then repeats rounds of
 * weather and speed-ordered turns until that wave's enemies or all heroes are dead. Each turn
 * notifies the characters, waits until selectedAction is filled (by the player through charClicked
 * and UseSkill, by the CPU, or by a charged skill), plays the action and then resolves deaths. The
 * coroutines, Update and UI callbacks share currentState, battleEnded and the win flag, and static
 * events report wave starts, taps, the battle result and rewards.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Core;
using DB;

public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Raised once at the end of OnBattleEnd with the win flag, a copy of the hero team and the
    /// enemies gathered by OnCharacterKilled.
    /// </summary>
    public static event battleOver onBattleOver;
    /// <summary>
    /// Raised only through the static RewardsReceived, so callers elsewhere decide when rewards are
    /// reported.
    /// </summary>
    public static event rewardsReceived onRewardsReceived;
    /// <summary>
    /// StartWave raises this with a one-based wave number, so the first wave reports 1.
    /// </summary>
    public static event waveStart onWaveStart;
    /// <summary>
    /// charClicked raises this after its tutorial filters pass and before it changes or confirms
    /// the target.
    /// </summary>
    public static event characterTapped onCharacterTapped;

    //Instance
    public static BattleManager s_Singleton = null;
    /// <summary>
    /// Returns the instance stored in Awake and cleared in OnDestroy, so it is null outside a live
    /// battle; each static helper below checks for that first.
    /// </summary>
    public static BattleManager Instance()
    {
        return s_Singleton;
    }

    //Providers
    private CharLoader charLoader;

    //Display fields
    [NonSerialized] public bool loadingComplete = false;
    [NonSerialized] public bool delayStart = false;
    /// <summary>
    /// Read by CharacterSetupError, which never flees a tutorial battle, and by StartWave for
    /// tutorial wave analytics.
    /// </summary>
    [NonSerialized] public bool isTutorialBattle = false;
    /// <summary>
    /// Set by SelectAction from the active character's team at the start of each turn.
    /// </summary>
    [NonSerialized] public bool isHeroesTurn = true;
    /// <summary>
    /// Owns the speed-sorted turn order; RoundBattleLoop drives its activeCharacterIndex and
    /// activeCharacter directly.
    /// </summary>
    public CharTurnManager characterTurnManager;
    [SerializeField]
    private BattleUIManager battleUIManager = null;

    //Object References
    [NonSerialized]
    public RailManager map = null;
    /// <summary>
    /// Created in Initialize together with skillManager; CleanUp releases both and sets them to
    /// null.
    /// </summary>
    [NonSerialized]
    public CharManager characterManager;
    [NonSerialized]
    public SkillManager skillManager;
    [NonSerialized]
    public List<BattleCharacter> possibleTargets;
    public HashSet<string> loadedAssetNames = new HashSet<string>();

    //Battle status booleans
    private BattleState currentState = BattleState.INITIALIZING;
    /// <summary>
    /// Set only through EndBattle and OnBattleEnd; MainBattleLoop and CheckWaveEndConditions read
    /// it to stop the wave and turn loops.
    /// </summary>
    private bool battleEnded = false;
    private bool battleEndedWinFlag = false;
    [NonSerialized] public bool endOfBattlePunch = false;

    //Battle status values
    [NonSerialized] public int currentWave = -1;
    private int totalWaves = -1;
    /// <summary>
    /// Filled outside this class as characters die; ResolveCharacterDeaths plays each death and
    /// empties the list.
    /// </summary>
    [NonSerialized] public List<BattleCharacter> charactersKilledThisTurn = new List<BattleCharacter>();
    /// <summary>
    /// OnCharacterKilled adds each enemy to this list at most once; it is passed to onBattleOver
    /// and cleared in CleanUp.
    /// </summary>
    [NonSerialized] public List<BattleCharacter> defeatedEnemies = new List<BattleCharacter>();
    /// <summary>
    /// Taunt effects whose looping in-animation setupTargetIndicators started; ClearTauntFX stops
    /// them and empties the list.
    /// </summary>
    private List<Effect> loopingFxEffects = new List<Effect>();
    /// <summary>
    /// Records the wave for which WaitForWaveEndStory last ran, so OnBattleEnd does not replay the
    /// same end story for that wave.
    /// </summary>
    private int waveEndStoryWave = -1;

    //Player input
    private bool playingSelectAnimation = false;
    /// <summary>
    /// Counts seconds since StartSelectAnimation; Update stops the select wait once it passes
    /// FAIL_SAFE_SELECT_WAIT_TIME.
    /// </summary>
    private float selectTimer = 0f;
    private const float FAIL_SAFE_SELECT_WAIT_TIME = 2f;
    /// <summary>
    /// Caps the animation and camera waits in StartWave and OnBattleEnd at 5 seconds so a stuck
    /// animation cannot hold the battle forever.
    /// </summary>
    private const float FAIL_SAFE_ANIMATION_WAIT_TIME = 5f;
    /// <summary>
    /// Saved when delayed heroes enter during StartWave and restored at the end of that same call.
    /// </summary>
    private int formerGameSpeed;

    //Total action print out
    private ActionUseData selectedAction;

    //Bundle loading
    public static readonly List<string> REQUIRED_BUNDLE_LIST = new List<string>()
    {
        "sprite_shared_ui",
        "sprite_storyavatar_bundle",
        "sprite_hero_bundle",
        "sprite_property_bundle",
        "sprite_skill_bundle",
        "sprite_status_bundle",
        "sprite_background_bundle",
        "sprite_itemandcurrency_bundle",
        "sprite_pet_bundle",
        "sprite_healthbars_bundle",
        "shared_menus_battle",
    };

    public static readonly string BATTLE_SCENE_BUNDLE = "scene_battle";

    //Debug timing
    private Dictionary<string, float> debugScaledTimers = new Dictionary<string, float>();
    private Dictionary<string, float> debugUnscaledTimers = new Dictionary<string, float>();

    /// <summary>
    /// Animator state hashes that count as the select pose; once the active character's animator
    /// reports either one, Update ends the select wait.
    /// </summary>
    private static readonly List<int> HASHED_SELECT_STATE_NAMES = new List<int>()
    {
        Animator.StringToHash("Select_Loop"),
        Animator.StringToHash("idle2"),
    };

    // References track handles
    private Dictionary<int, Core.BundleAssetHandle<GameObject>> m_ModelHandles = new Dictionary<int, Core.BundleAssetHandle<GameObject>>(20);
    private Dictionary<int, List<Core.BundleAssetHandle<GameObject>>> m_SkillHandles = new Dictionary<int, List<Core.BundleAssetHandle<GameObject>>>(20);

    // singleton

    public static BattleState GetCurrentState()
    {
        // Reports INITIALIZING while no battle instance exists, so callers need no null check.
        if (Instance() == null)
        {
            return BattleState.INITIALIZING;
        }

        return Instance().currentState;
    }

    /// <summary>
    /// Gives false both before a battle exists and while one is still running.
    /// </summary>
    public static bool IsBattleOver()
    {
        if (Instance() == null)
        {
            return false;
        }

        return Instance().battleEnded;
    }

    public static bool DidPlayerWin()
    {
        if (Instance() == null)
        {
            return false;
        }

        return Instance().battleEndedWinFlag;
    }

    /// <summary>
    /// Gives null when there is no instance or no turn manager, for example after CleanUp has run.
    /// </summary>
    public static BattleCharacter GetActiveCharacter()
    {
        if (Instance() == null)
        {
            return null;
        }

        if (Instance().characterTurnManager == null)
        {
            return null;
        }

        return Instance().characterTurnManager.activeCharacter;
    }

    /// <summary>
    /// Returns the characters of the wave in currentWave, or null when the instance or its
    /// character manager is missing.
    /// </summary>
    public static List<BattleCharacter> GetAllCurrentCharacters()
    {
        if (Instance() == null)
        {
            return null;
        }

        if (Instance().characterManager == null)
        {
            return null;
        }

        return Instance().characterManager.getChars(Instance().currentWave);
    }

    //Intialize
    public void StartInitialization(GameObject mapPrefab, CharLoader charLoader)
    {
        // The whole battle runs as a coroutine on this component, so destroying it or deactivating
        // its GameObject stops the battle loop.
        StartCoroutine(MainBattleLoop(mapPrefab, charLoader));
    }

    private IEnumerator MainBattleLoop(GameObject mapPrefab, CharLoader charLoader)
    {
        // Initialize must finish before any wave starts, because waves use the map and the
        // managers that it creates.
        yield return Initialize(mapPrefab, charLoader);

        Debug.Log("INITIALIZATION DEBUG LOG - Initialization complete.");

        // A scripted battle stops here after setup, so the wave loop, the automatic win and
        // OnBattleEnd do not run from this coroutine.
        if (BattleScripter.s_ScriptedBattle == true)
        {
            yield break;
        }

        // One pass per enemy wave. The loop also stops early once battleEnded is set; for example,
        // if the heroes fall in wave 1 of 3, waves 2 and 3 never start.
        int waveCount = BattleInitData.enemies.Count;
        for (int i = 0; i < waveCount && battleEnded == false; ++i)
        {
            yield return StartWave(i);
            Debug.Log("WAVE START DEBUG LOG - Wave started.");
            //wave start

            yield return WaveBattleLoop(i);

            //wave end
        }

        // Reaching this point without an ended battle means every wave was cleared, so it counts
        // as a win.
        if (battleEnded == false)
        {
            EndBattle(true);
        }

        //battle end
        yield return OnBattleEnd(battleEndedWinFlag);
    }

    /// <summary>
    /// Returns true while the wave should keep going. The enemy check runs before the hero check,
    /// so if both sides are dead at once the wave counts as cleared and no loss is recorded here.
    /// </summary>
    private bool CheckWaveEndConditions()
    {
        if (battleEnded)
        {
            return false;
        }

        if (characterManager.isEnemyGroupDead(currentWave))
        {
            return false;
        }

        if (characterManager.areAllHeroesDead())
        {
            EndBattle(false);
            return false;
        }

        return true;
    }

    private IEnumerator WaveBattleLoop(int waveNumber)
    {
        // Hands the turn manager this wave's characters before the first round so it can build the
        // turn order.
        characterTurnManager.OnWaveStart(characterManager.getChars(waveNumber));

        // Each round applies weather first, then gives every living character one turn; a new
        // round starts only while the wave is still undecided.
        while (CheckWaveEndConditions())
        {
            yield return OnRoundStart();

            yield return RoundBattleLoop();
        }

        yield return OnWaveEnd();
    }

    /// <summary>
    /// Removes effects that render a hero inactive from each living hero at wave end, so those
    /// effects do not carry into the next wave.
    /// </summary>
    private IEnumerator OnWaveEnd()
    {
        foreach (BattleCharacter character in characterManager.heroes.Values)
        {
            if (character.character.isDead)
            {
                continue;
            }

            character.character.RemoveEffectsWhere((Effect x) => { return x.rendersInactive; });
        }

        // On a loss, no end-of-wave story or draft screen is shown.
        if (battleEnded && !battleEndedWinFlag)
        {
            yield break;
        }

        yield return WaitForWaveEndStory();
    }

    /// <summary>
    /// Plays the story stored under this battle and wave with 1 as the last key (StartWave uses 0
    /// for its pre-wave story), then the event end story, which is never played in draft dungeons.
    /// </summary>
    private IEnumerator WaitForWaveEndStory()
    {
        waveEndStoryWave = currentWave;
        bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 1);
        if (hasStory)
        {
            yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 1)));
        }

        bool hasEventStory = BattleInitData.eventStories.ContainsKey(currentWave) && !BattleInitData.draftDungeon;
        if (hasEventStory && StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0) != null)
        {
            yield return StartCoroutine(PlayStory(StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0)));
        }

        // In a draft dungeon, reports the heroes to the dungeon manager, waits out any camera
        // punch, then opens the post-battle menu and polls until it closes.
        if (BattleInitData.draftDungeon)
        {
            DraftDungeonManager.Instance.CompleteBattle(Instance().characterManager.heroes, true);

            while (CameraMovementController.Instance().IsInPunch())
            {
                yield return null;
            }

            battleUIManager.draftDungeonPostBattle.Initialize();

            while (battleUIManager.draftDungeonPostBattle.isActiveAndEnabled)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Weather applies when a weather skill ID is set and the duration is negative (every round) or
    /// not yet passed. For example, a duration of 3 applies weather while currentRound is 3 or
    /// lower.
    /// </summary>
    private IEnumerator OnRoundStart()
    {
        if (!Str.IsEmpty(BattleInitData.map.weatherSkillID) &&
            (BattleInitData.map.weatherDuration < 0 || BattleInitData.map.weatherDuration >= characterTurnManager.currentRound))
        {
            yield return ApplyWeather();
        }
    }

    /// <summary>
    /// Builds one log entry listing every character in turn order with its speed and marks the one
    /// at activeCharacterIndex.
    /// </summary>
    private void TurnOrderDebugLog()
    {
        Str.AddLine("TURN ORDER DEBUG LOG - Turn Order:");

        for (int i = 0; i < characterTurnManager.sortedCharacters.Count; ++i)
        {
            if (i == characterTurnManager.activeCharacterIndex)
            {
                Str.AddLine("   ", characterTurnManager.sortedCharacters[i].name, " ", characterTurnManager.sortedCharacters[i].character.Speed.ToString(), " - Current Turn");
            }
            else
            {
                Str.AddLine("   ", characterTurnManager.sortedCharacters[i].name, " ", characterTurnManager.sortedCharacters[i].character.Speed.ToString());
            }
        }

        Debug.Log(Str.Finish());
    }

    /// <summary>
    /// The loop counter is the turn manager's own activeCharacterIndex, so other code that reads it
    /// sees the current position. The wave-end check runs before every turn, so a kill mid-round
    /// ends the round at once.
    /// </summary>
    private IEnumerator RoundBattleLoop()
    {
        for (characterTurnManager.activeCharacterIndex = 0; characterTurnManager.activeCharacterIndex < characterTurnManager.sortedCharacters.Count && CheckWaveEndConditions(); characterTurnManager.activeCharacterIndex++)
        {
            characterTurnManager.activeCharacter = characterTurnManager.sortedCharacters[characterTurnManager.activeCharacterIndex];

            // Slots can hold null or dead characters after kills or swaps; they are skipped
            // without running PreTurnPhase or PostTurnPhase.
            if (characterTurnManager.activeCharacter == null || characterTurnManager.activeCharacter.character.isDead)
            {
                continue;
            }

            TurnOrderDebugLog();

            characterTurnManager.StartTurn();

            PreTurnPhase();

            // A character rendered inactive neither selects nor acts, but still goes through
            // PostTurnPhase so turn-end effects and deaths resolve.
            if (characterTurnManager.activeCharacter.character.IsRenderedInactive() == false)
            {
                yield return SelectAction();

                yield return StartAction(selectedAction);
            }

            StartDebugTimer("PostTurnPhase");
            yield return PostTurnPhase();
            EndDebugTimer("PostTurnPhase");
        }
    }

    /// <summary>
    /// Tells every character still available in this wave that a new turn is starting for the
    /// active character, before that character picks an action.
    /// </summary>
    private void PreTurnPhase()
    {
        //Notify passives of new turn
        foreach (BattleCharacter character in characterManager.getAvailableChars(currentWave))
        {
            character.newTurnStarting(characterTurnManager.activeCharacter);
        }
    }

    /// <summary>
    /// Clears the last action first so the player's polling loop below waits for a new choice
    /// rather than reusing the previous turn's action.
    /// </summary>
    private IEnumerator SelectAction()
    {
        selectedAction = null;

        while (characterTurnManager.activeCharacter.battleChar.IsHiding())
        {
            yield return null;
        }

        // A pending charge-up skips normal selection when FinishChargedSkill queues the action; if
        // it returns false, for example because no target exists, the turn falls through to normal
        // selection.
        if (characterTurnManager.activeCharacter.character.HasEffect(EffectType.ChargeUp))
        {
            if (FinishChargedSkill(characterTurnManager.activeCharacter))
            {
                yield break;
            }
        }

        DialogueManager.Get().TurnStarting();

        characterManager.SetTargettingColors(characterTurnManager.activeCharacter, currentWave);

        isHeroesTurn = characterTurnManager.activeCharacter.isHeroTeam;

        //Start wait for animation so we don't start CPU or player input before character does selecting animation
        StartSelectAnimation();

        // Enemy turns and hero turns under auto battle take the same CPU path; only a manual hero
        // turn opens the skill menu and waits for UseSkill.
        if (isHeroesTurn == false)
        {
            currentState = BattleState.CPU_SKILL_SELECTION;

            yield return WaitForSelectAnimation();

            characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
        else if (menu_BattleOptions.IsAutoBattleOn())
        {
            currentState = BattleState.CPU_SKILL_SELECTION;

            yield return WaitForSelectAnimation();

            characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
        else
        {
            currentState = BattleState.PLAYER_SKILL_SELECTION;

            battleUIManager.initSkillMenu(characterTurnManager.activeCharacter.activeSkills, characterTurnManager.activeCharacter.character);

            while (selectedAction == null)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Setting ACTION_DONE also makes Update drop any pending select-animation wait. Each available
    /// character's turn-ending coroutine then runs in sequence, not in parallel.
    /// </summary>
    private IEnumerator PostTurnPhase()
    {
        currentState = BattleState.ACTION_DONE;

        characterTurnManager.activeCharacter.isFirstTurn = false;

        StartDebugTimer("currentTurnEnding");

        foreach (BattleCharacter character in characterManager.getAvailableChars(currentWave))
        {
            yield return character.currentTurnEnding(characterTurnManager.activeCharacter);
        }

        EndDebugTimer("currentTurnEnding");

        StartDebugTimer("ResolveCharacterDeaths");

        // Death animations play together, and the turn waits only for the longest one.
        float waitTime = ResolveCharacterDeaths();
        if (waitTime > Util.EPSILON)
        {
            yield return new WaitForSeconds(waitTime);
        }

        StartDebugTimer("ResolveCharacterDeaths");

        StartDebugTimer("updateDraftDungeonBattleSelect");
        // After deaths are resolved, a draft dungeon may offer replacements for heroes who have
        // just died.
        if (BattleInitData.draftDungeon)
        {
            yield return updateDraftDungeonBattleSelect();
        }
        StartDebugTimer("updateDraftDungeonBattleSelect");
    }

    /// <summary>
    /// Releases the managers and the UI reference, empties the defeated list, then forces a garbage
    /// collection and asks Unity to unload assets that nothing references anymore; OnDestroy calls
    /// this.
    /// </summary>
    public void CleanUp()
    {
        battleUIManager = null;

        if (characterManager != null)
        {
            characterManager.CleanUp();
            characterManager = null;
        }

        if (characterTurnManager != null)
        {
            characterTurnManager.CleanUp();
            characterTurnManager = null;
        }

        if (skillManager != null)
        {
            skillManager.m_TargetedCharacter = null;
            skillManager = null;
        }

        defeatedEnemies.Clear();

        GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Static relay so code outside the battle can raise onRewardsReceived without holding the
    /// instance.
    /// </summary>
    public static void RewardsReceived(ServerObjects.ServerObj_Response response, bool playerWin)
    {
        if (onRewardsReceived != null)
        {
            onRewardsReceived(response, playerWin);
        }
    }

    /// <summary>
    /// Only sets flags; the loops notice at their next CheckWaveEndConditions or wave check, and
    /// MainBattleLoop then runs OnBattleEnd. A later call overwrites the win flag.
    /// </summary>
    public void EndBattle(bool win)
    {
        battleEnded = true;
        battleEndedWinFlag = win;
    }

    public void playBattleOverAudio(bool win)
    {
        AudioManager.Instance.SetGameState(win ? AudioManager.GameState.WIN : AudioManager.GameState.LOSE);
    }

    //Debug Timing
    public static void StartDebugTimer(string name)
    {
    }

    public static void EndDebugTimer(string name)
    {
    }

    /// <summary>
    /// Registers this object as the instance that Instance() returns as soon as it loads.
    /// </summary>
    private void Awake()
    {
        s_Singleton = this;
    }

    /// <summary>
    /// Besides cleanup, clears the instance and the static event lists so handlers from a finished
    /// battle do not stay attached to the next one.
    /// </summary>
    private void OnDestroy()
    {
        CleanUp();

        s_Singleton = null;

        onWaveStart = null;
        onRewardsReceived = null;
        onCharacterTapped = null;
    }

    private void OnDisable()
    {
        Debug.Log(Str.Build("Battle \"", BattleInitData.areaName, " ", BattleInitData.levelName, "\" Ended"));
    }

    /// <summary>
    /// Fills the team up to subMenu_HeroPicker.MAX_UNITS before heroes are set up. For example, if
    /// MAX_UNITS were 4 and one hero was preset, draftCount would be 3. The first enemy group is
    /// shown and moved in first so the player drafts against visible opponents.
    /// </summary>
    private IEnumerator PerformInitialDraft()
    {
        List<Character> draftList = DraftDungeonManager.Instance.GenerateAvailableDraftList(true);
        List<Character> draftedCharacters = new List<Character>(BattleInitData.heroes);
        int draftCount = subMenu_HeroPicker.MAX_UNITS - draftedCharacters.Count;

        if (draftList.Count <= 0 || draftCount <= 0)
        {
            yield break;
        }

        foreach (BattleCharacter character in characterManager.enemies[0].Values)
        {
            if (!character.isHeroTeam)
            {
                character.gameObject.SetActive(true);
            }
        }

        float movementDuration = map.StartOpponentMovement(0);
        if (movementDuration > Util.LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(movementDuration);
        }

        // Drafting waits until the tutorial flag is cleared so a tutorial overlay and the draft
        // menu are not shown together.
        while (IntroTutorialManager.isTutorial)
        {
            yield return null;
        }

        for (int i = 0; i < draftCount; ++i)
        {
            if (draftList.Count <= 0 || battleEnded)
            {
                break;
            }

            //create and wait for draft initial
            battleUIManager.draftDungeonMenu.DraftForCharacterSetup(draftedCharacters, draftList);

            while (battleUIManager.draftDungeonMenu.isActiveAndEnabled)
            {
                yield return null;
            }
        }

        // Written back so that setupHeroes in Initialize builds the team from the drafted list.
        BattleInitData.heroes = draftedCharacters;
    }

    /// <summary>
    /// The order matters: enemies are set up before loading is hidden, the draft runs before
    /// setupHeroes reads BattleInitData.heroes, and loadingComplete turns true only after heroes
    /// exist, which changes how CharacterSetupError reacts.
    /// </summary>
    private IEnumerator Initialize(GameObject mapPrefab, CharLoader charLoader)
    {
        Debug.Log("BattleManager.Initialize() " + LoadingManager.Instance.GetBigLoadTime());

        this.charLoader = charLoader;

        //Setup objects
        //Set up managers
        characterManager = new CharManager();
        characterManager.cs = new CharSetup();
        skillManager = SkillManager.createSkillManager();

        //Set up Scene
        if (mapPrefab != null)
        {
            GameObject mapObj = GameObject.Instantiate(mapPrefab);
            this.map = mapObj.GetComponent<RailManager>();
            this.map.m_MapID = BattleInitData.mapID;
        }
        else
        {
            Debug.LogError(Str.Build("Couldn't load the map prefab \"", BattleInitData.map.assetName, "\" for map \"", BattleInitData.map.name, "\" with id \"", BattleInitData.mapID.ToString(), "\""));
        }

        LoadingManager.Instance.progress = 0.98F;

        // static data
        GSStaticData<GSEffectType>.EnsureLoadedFromBinary();
        GSStaticData<GSEffect>.EnsureLoadedFromBinary();
        GSStaticData<GSSkill>.EnsureLoadedFromBinary();

        //Set up level
        for (int i = 0; characterManager.doesEnemyGroupExist(i) == true; ++i)
        {
            characterManager.setupEnemies(map, i, CharacterSetupError);
        }

        // allow 1 frame to update the loading progress
        yield return null;

        //** Start Battle
        Debug.Log("BattleManager.Initialize() Start Battle " + LoadingManager.Instance.GetBigLoadTime());
        LoadingManager.Instance.progress = 1f;

        LoadingManager.Instance.HideBigLoad(false);

        AnalyticsManager.Instance.area = "battle";

        battleUIManager.battleOptionsMenu.InitGameSpeed();

        // A setup error raised before loading finished only sets battleCanceled; the flee runs
        // here, once the options menu has been set up.
        if(BattleInitData.battleCanceled == true)
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Battle cancelled.");

            battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
        }

        if (BattleInitData.draftDungeon)
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Draft dungeon initial draft.");

            yield return PerformInitialDraft();
        }

        Debug.Log("INITIALIZATION DEBUG LOG - Setting up heroes.");

        //Setup Characters
        characterManager.setupHeroes(BattleInitData.heroes, map, CharacterSetupError);
        // Cooldowns carried over from earlier draft dungeon or tournament fights are applied to
        // the new hero objects; the tournament version also receives the enemies.
        if (BattleInitData.gameMode == GameMode.DraftDungeon)
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Draft dungeon applying cooldowns.");

            DraftDungeonManager.Instance.ApplyCooldowns(characterManager.heroes);
        }
        else if (BattleInitData.gameMode == GameMode.Tournament)
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Tournament applying cooldowns.");

            TournamentEvent.currentEvent.ApplyCooldowns(characterManager.heroes, characterManager.enemies);
        }

        //Finish init
        this.loadingComplete = true;

        if (IntroTutorialManager.isIntroBattle)
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Waiting for intro battle.");
        }

        //Keep battle hidden until intro is all worked out
        while (IntroTutorialManager.isIntroBattle && !IntroTutorialManager.isIntroBattleReady)
        {
            yield return null;
        }

        AudioManager.Instance.SetGameState(AudioManager.GameState.BATTLE);

        //Initial Story
        bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), -1, 0);
        if (hasStory)
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Playing pre battle story.");

            yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), -1, 0)));
        }

        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SPEED);

        if (BattleInitData.map.HasRuleToShow())
        {
            Debug.Log("INITIALIZATION DEBUG LOG - Displaying map rule.");

            yield return battleUIManager.DisplayMapRule(BattleInitData.map);
        }

        // The screen stays awake in auto battle or the intro battle, where the player may not
        // touch it for a long time; OnBattleEnd restores the system setting.
        Screen.sleepTimeout = menu_BattleOptions.IsAutoBattleOn() || IntroTutorialManager.isIntroBattle ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }

    //Character management
    public void DownloadSingleCharacter(Character c)
    {
        charLoader.DownloadSingleCharacter(c);
    }

    //Change Character
    public void SwapCharacter(Character character, BattleCharacter deadCharacter)
    {
        //Swap character
        characterManager.removeHero(deadCharacter.character);
        BattleCharacter newCharacter = characterManager.setupHero(character, map, deadCharacter.teamIndex, false);
        newCharacter.ApplyPassives(true, false); // immediate apply battle passives
        characterTurnManager.AddCharacter(newCharacter);
        characterTurnManager.RemoveCharacter(deadCharacter);

        //Swap UI
        DMCharacterUIHandler uiHandler = BattleUIManager.Instance().FindCharacterUIHandler(deadCharacter);
        uiHandler.ClearBattleCharacter();

        //Unload asset bundle
        charLoader.Unload(deadCharacter);
    }

    //Event Handling
    private void CharacterSetupError(string error)
    {
        Debug.LogError(Str.Build("failed to set up characters: ", error));
        PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ErrorLoadingCharacters,
            I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_PleaseRetryBattleLater,
            () =>
            {
                if (!isTutorialBattle)
                {
                    if (loadingComplete)
                    {
                        battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
                    }
                    else
                    {
                        BattleInitData.battleCanceled = true;
                    }
                }
            });
    }

    //Battle End
    private IEnumerator OnBattleEnd(bool win)
    {
        battleEndedWinFlag = win;

        if (IntroTutorialManager.isIntroBattle == false)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        Str.Add("PAT SAMPLE DEBUG - Battle done sequence started.\n");

        float animationStartTime = Time.time;
        while (WaitForAnimation.waiting || CameraMovementController.Instance().IsInPunch())
        {
            if (Time.time - animationStartTime > FAIL_SAFE_ANIMATION_WAIT_TIME)
            {
                Debug.LogWarning(Str.Build("BattleManager.OnBattleEnd: Wait for animation timed out after ", (Time.time - animationStartTime).ToString(), " seconds."));
                break;
            }

            yield return null;
        }

        playBattleOverAudio(win);

        yield return new WaitForSeconds(1f);

        Str.Add("PAT SAMPLE DEBUG - Check for battle end story.\n");

        //End battle story
        if (win && waveEndStoryWave != currentWave)
        {
            bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 1);
            if (hasStory)
            {
                yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 1)));
            }

            bool hasEventStory = BattleInitData.eventStories.ContainsKey(currentWave) && !BattleInitData.draftDungeon;
            if (hasEventStory && StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0) != null)
            {
                yield return StartCoroutine(PlayStory(StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0)));
            }
        }

        battleEnded = true;

        Str.Add("PAT SAMPLE DEBUG - Start setting up rewards sequence.\n");
        Debug.Log(Str.Finish());

        //End battle, end rewards load, move stuff to persist
        if (onBattleOver != null)
        {
            onBattleOver(win, GetHeroTeam(), defeatedEnemies);
        }
    }

    //On Wave Start
    private IEnumerator StartWave(int waveNumber)
    {
        currentState = BattleState.TRANSITION;
        currentWave = waveNumber;

        //If battle already ended don't show stuff
        if (battleEnded)
        {
            StartCoroutine(OnBattleEnd(battleEndedWinFlag));
            yield break;
        }

        endOfBattlePunch = false;

        //Analytics
        if (isTutorialBattle || IntroTutorialManager.isIntroBattle == true)
        {
            AnalyticsManager.Instance.DoTutorialWave(BattleInitData.GetBattleID(), waveNumber+1);
        }

        //Setup boss animation If needed
        bool isBossWave = map.IsBossWave(waveNumber);
        if (isBossWave)
        {
            map.SetupBossIntro();
        }

        //Make enemies active
        Debug.Log("WAVE START DEBUG LOG - Setting enemies active.");
        // Enables this wave's enemies before movement starts so they are visible while the heroes
        // travel or the enemies walk in.
        foreach (BattleCharacter character in characterManager.getChars(waveNumber))
        {
            if (character.isHeroTeam == false)
            {
                character.gameObject.SetActive(true);

                //Hack: Prince Liam summons a doggo as part of his skill animation, but it's an enemy character. Hide doggo.
                if (character.character.classID == 294)
                {
                    character.gameObject.SetActive(false);
                }
            }
        }

        //Reset status
        foreach(BattleCharacter character in characterManager.getChars(waveNumber))
        {
            character.isFirstTurn = true;
        }

        //Movement
        float moveTime = 0f;
        float enemyInstantiaionDelay = 0f;

        battleUIManager.hideAllOverheadPanels();

        Debug.Log("WAVE START DEBUG LOG - Start movement.");

        // The first wave moves the enemies in; later waves move the heroes on to the next enemy
        // group.
        if (waveNumber > 0)
        {
            moveTime = characterManager.moveHeroesToNextGroup(map, waveNumber);
        }
        else
        {
            moveTime = map.StartOpponentMovement(waveNumber);
        }

        Debug.Log("WAVE START DEBUG LOG - Remove previous enemies.");

        // Drops the previous wave's enemies; for wave 0 this passes -1.
        characterManager.removeEnemies(waveNumber-1);

        //Start wave transition
        const float waveIndicatorDuration = 1.5f;
        // Waits for the movement minus 1.5 seconds so the wave indicator overlaps the end of the
        // movement. For example, a moveTime of 4 waits 2.5 seconds, and a moveTime of 1 waits
        // nothing.
        float moveWaitTime = moveTime - enemyInstantiaionDelay;
        if (moveWaitTime - waveIndicatorDuration > Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(moveWaitTime - waveIndicatorDuration);
        }

        //Hold onto intro if needed
        while (isBossWave && !IntroManager.IsFinished())
        {
            yield return null;
        }

        if (onWaveStart != null)
        {
            onWaveStart(waveNumber + 1);
        }
        battleUIManager.updateProgressText(waveNumber);

        if (WaitForAnimation.waiting)
        {
            Debug.Log("WAVE START DEBUG LOG - Waiting for animation.");
        }

        float animationStartTime = Time.time;
        while (WaitForAnimation.waiting)
        {
            // Assume some animation won't finish. Don't trap the player.
            if (Time.time - animationStartTime > FAIL_SAFE_ANIMATION_WAIT_TIME)
            {
                Debug.LogWarning(Str.Build("BattleManager.StartWave: Wait for animation timed out after ", (Time.time - animationStartTime).ToString(), " seconds."));
                break;
            }

            yield return null;
        }
        Debug.Log(Str.Build("WAVE START DEBUG LOG - Waited ", (Time.time - animationStartTime).ToString(), " seconds for animation."));
        //Spawn in remaining heroes
        bool battleSpeedReduced = false;
        // Heroes that join on a later wave enter from off screen. Auto battle is turned off and
        // the game speed is set to 0 while they arrive, and the saved speed is restored at the end
        // of this method.
        if (waveNumber > 0 && characterManager.addDelayedHeroes(waveNumber, map, characterManager.heroes.Count()))
        {
            Debug.Log("WAVE START DEBUG LOG - Adding delayed heroes.");

            if (menu_BattleOptions.IsAutoBattleOn())
            {
                menu_BattleOptions.ToggleAutoBattle(false);
                formerGameSpeed = menu_BattleOptions.Get().GetGameSpeed();
                menu_BattleOptions.Get().ChangeGameSpeed(0);
                battleSpeedReduced = true;
            }

            moveTime = map.EnterFromOffscreen();

            yield return new WaitForSeconds(moveTime);
        }

        //Intro Story
        bool hasStory = StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 0);
        if (hasStory)
        {
            Debug.Log("WAVE START DEBUG LOG - Playing pre wave story.");

            yield return StartCoroutine(PlayStory(StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 0)));
        }

        //Wave start
        yield return StartCoroutine(battleUIManager.ShowWaveIndicator(BattleInitData.areaName, BattleInitData.levelName, waveNumber+1, BattleInitData.enemies.Count));

        Debug.Log("WAVE START DEBUG LOG - Applying passives.");
        // On wave 0 both teams get passives; on later waves only the new enemies and the heroes
        // joining now get them. For example, a hero with entersOnWave 2 joins at wave index 1.
        List<BattleCharacter> needPassives = waveNumber == 0 ? GetHeroTeam().Concat(GetEnemyTeam()).ToList() : GetEnemyTeam();
        foreach(BattleCharacter character in GetHeroTeam())
        {
            if(character.character.entersOnWave > 0 && character.character.entersOnWave - 1 == waveNumber)
            {
                needPassives.Add(character);
            }
        }
        // All passives are applied before any of them play, so each play step sees every effect
        // already in place; each character is enabled before its passive plays, including any
        // hidden earlier.
        foreach(BattleCharacter character in needPassives)
        {
            character.ApplyPassives(false, false);
        }
        foreach (BattleCharacter character in needPassives)
        {
            if(character.gameObject.activeSelf == false)
            {
                character.gameObject.SetActive(true);
            }
            yield return character.PlayPassives();
        }

        // The event start story is skipped in draft dungeons and for users who already hold its
        // hide key.
        bool hasEventStory = BattleInitData.eventStories.ContainsKey(waveNumber) && !BattleInitData.draftDungeon;
        if (hasEventStory && StoryDB.GetEventStoryEntry(BattleInitData.eventStories[waveNumber].startId, currentWave, 0) != null)
        {
            StoryDB.BattleStory story = StoryDB.GetEventStoryEntry(BattleInitData.eventStories[waveNumber].startId, currentWave, 0);
            if (!BlitzHelper.currentUser.HasKey(story.hideKey))
            {
                Debug.Log("WAVE START DEBUG LOG - Playing event story.");

                yield return StartCoroutine(PlayStory(story));
            }
        }

        if(battleSpeedReduced)
        {
            menu_BattleOptions.Get().ChangeGameSpeed(formerGameSpeed);
        }
    }

    /// <summary>
    /// Reports each dead hero to the dungeon manager. Then, for each one, it waits out the death
    /// animation and any camera punch, opens the replacement menu and polls until it closes,
    /// stopping when the draft list empties or the battle ends.
    /// </summary>
    private IEnumerator updateDraftDungeonBattleSelect() 
    {
        int activeCharacterCount = 0;

        List<BattleCharacter> deadCharacters = new List<BattleCharacter>(4);
        foreach (BattleCharacter character in characterManager.heroes.Values)
        {
            if (character.character.isDead)
            {
                deadCharacters.Add(character);
                DraftDungeonManager.Instance.UpdateBattleCharacter(character);
            }
            else
            {
                activeCharacterCount++;
            }
        }

        List<Character> draftList = DraftDungeonManager.Instance.GenerateAvailableDraftList(false);

        if (deadCharacters.Count <= 0 || draftList.Count <= 0)
        {
            yield break;
        }

        for (int i = 0; i < deadCharacters.Count; ++i)
        {
            if (draftList.Count <= 0 || battleEnded)
            {
                break;
            }

            while (deadCharacters[i].deathHandler.IsDying() || CameraMovementController.Instance().IsInPunch())
            {
                yield return null;
            }

            BattleUIManager.Instance().draftDungeonMenu.ReplaceDeadCharacter(deadCharacters[i], draftList);

            while (BattleUIManager.Instance().draftDungeonMenu.isActiveAndEnabled)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Calls Killed on every queued character and returns the longest duration it reports. For
    /// example, deaths of 0.8 and 1.2 seconds return 1.2, so the caller waits once while all of
    /// them play together.
    /// </summary>
    private float ResolveCharacterDeaths()
    {
        if (charactersKilledThisTurn.Count <= 0)
        {
            return 0f;
        }

        string debugLog = "PAT SAMPLE DEBUG - Resolved deaths: ";
        float waitTime = 0f;
        for (int i = 0; i < charactersKilledThisTurn.Count; ++i)
        {
            debugLog = Str.Build(debugLog, "\n", charactersKilledThisTurn[i].character.id);

            BattleCharacter currentCharacter = charactersKilledThisTurn[i];
            waitTime = Mathf.Max(currentCharacter.Killed(), waitTime);
            // Removing the entry and stepping back keeps the index at 0. The count is read again
            // on each pass, so characters queued during Killed are handled too, and the list
            // always ends empty.
            charactersKilledThisTurn.RemoveAt(i);
            --i;
        }

        Debug.Log(debugLog);

        return waitTime;
    }

    /// <summary>
    /// Battle tests skip stories. Otherwise the popup's close callback sets the local flag, and the
    /// coroutine polls it once per frame.
    /// </summary>
    private IEnumerator PlayStory(StoryDB.BattleStory story)
    {
        if(BattleInitData.isBattleTest)
        {
            yield break;
        }
        bool storyComplete = false;
        PopupManager.Instance().NewStoryPopup(story, () => { storyComplete = true; }, true);
        while (!storyComplete)
        {
            yield return null;
        }
    }

    //Weather
    private IEnumerator ApplyWeather()
    {
        GSSkill weatherStaticSkill = GSStaticData<GSSkill>.ByID(BattleInitData.map.weatherSkillID);
        if (weatherStaticSkill == null)
        {
            yield break;
        }

        // Waits for any skill activation panel still on screen to close, so the weather banner
        // does not replace it.
        while (battleUIManager.skillActivationPanel.isActiveAndEnabled == true)
        {
            yield return null;
        }

        battleUIManager.ShowSkillActivation(weatherStaticSkill);
        SpawnWeatherFX(weatherStaticSkill);

        List<BattleCharacter> availableCharacters = characterManager.getAvailableChars(currentWave);
        List<BattleCharacter> playerCharacters = new List<BattleCharacter>(availableCharacters.Count);
        List<BattleCharacter> opponentCharacters = new List<BattleCharacter>(availableCharacters.Count);
        foreach (BattleCharacter character in availableCharacters)
        {
            if (weatherStaticSkill.numTargets > 0)
            {
                if (character.isHeroTeam)
                {
                    playerCharacters.Add(character);
                }
                else
                {
                    opponentCharacters.Add(character);
                }
            }
            else
            {
                //Apply If AOE
                ApplyWeather(weatherStaticSkill, character);
            }
        }

        if (weatherStaticSkill.numTargets > 0)
        {
            for (int i = 0; i < weatherStaticSkill.numTargets; ++i)
            {
                if (playerCharacters.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, (playerCharacters.Count));
                    ApplyWeather(weatherStaticSkill, playerCharacters[index]);
                    playerCharacters.RemoveAt(index);
                }

                if (opponentCharacters.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, (opponentCharacters.Count));
                    ApplyWeather(weatherStaticSkill, opponentCharacters[index]);
                    opponentCharacters.RemoveAt(index);
                }
            }
        }

        //wait for deaths              
        float waitTime = ResolveCharacterDeaths();
        waitTime = Mathf.Max(waitTime, GSProperties.ByIdAsFloat("weather round delay"));
        if (waitTime > Util.EPSILON)
        {
            yield return new WaitForSeconds(waitTime);
        }
    }

    /// <summary>
    /// Spawns the weather skill's effect prefab at the position and rotation of the player movement
    /// controller and destroys it after its computed lifetime; a missing controller name or prefab
    /// spawns nothing.
    /// </summary>
    private void SpawnWeatherFX(GSSkill weatherStaticSkill)
    {
        if (weatherStaticSkill == null ||
            Str.IsEmpty(weatherStaticSkill.controller))
        {
            return;
        }

        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(weatherStaticSkill.controller);
        if (prefab == null)
        {
            Debug.LogError(Str.Build("BattleManager.SpawnWeatherFX: Could not load weather vfx named \"",
                weatherStaticSkill.controller,
                "\", for weather skill with id \"",
                weatherStaticSkill.id,
                "\"."));
            return;
        }

        var playerMovementController = map.GetPlayerMovementController();

        var weatherFX = Instantiate(prefab);
        weatherFX.transform.position = playerMovementController.transform.position;
        weatherFX.transform.rotation = playerMovementController.transform.rotation;
        Destroy(weatherFX, GameUtil.CalculateEffectLifetime(weatherFX));
    }

    /// <summary>
    /// The target acts as both caster and target. Caster effects are processed before target
    /// effects, each through its own EffectProcessor.
    /// </summary>
    private void ApplyWeather(GSSkill weatherStaticSkill, BattleCharacter target)
    {
        var skill = Skill.FromStaticSkill(weatherStaticSkill, target.character, -1);
        EffectProcessor casterProcessor = new EffectProcessor(skill.SpawnCasterEffects(target, target), true);
        EffectProcessor targetProcessor = new EffectProcessor(skill.SpawnEffects(target, target), true);
        casterProcessor.processEverything(target, target, true);
        targetProcessor.processEverything(target, target, true);
    }

    //Action Select
    private void StartSelectAnimation()
    {
        characterTurnManager.activeCharacter.battleChar.TriggerAnimatorSelect();
        playingSelectAnimation = true;
        selectTimer = 0f;
    }

    private IEnumerator WaitForSelectAnimation()
    {
        StartDebugTimer("WaitForSelectAnimation");

        while(playingSelectAnimation)
        {
            yield return null;
        }

        EndDebugTimer("WaitForSelectAnimation");
    }

    /// <summary>
    /// Builds the target list from the active character's selected skill and shows indicators, with
    /// multi-target style when numTargets is not 1. For single-target enemy skills, the first taunt
    /// effect on each target plays its in-animation and is tracked; other skills clear the taunt
    /// effects instead.
    /// </summary>
    public List<BattleCharacter> setupTargetIndicators(Character character, Skill skill)
    {
        possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(characterTurnManager.activeCharacter, characterTurnManager.activeCharacter.selectedSkill));
        characterManager.UpdateValidTargets();
        characterTurnManager.indicatorManager.addTargetIndicators(possibleTargets, character, skillManager.m_TargetedCharacter, skill.numTargets != 1);

        //If its the enemies only play the in animation effect if you are targeting the enemies with tuan or tongue lash
        if (skill.targetType == SkillTargetType.Enemies && skill.numTargets == 1)
        {
            foreach (BattleCharacter target in possibleTargets)
            {
                List<Effect> effects = target.character.GetAllEffects(false);
                foreach (Effect e in effects)
                {
                    if (e.type == EffectType.Taunt)
                    {
                        e.caster.StartCoroutine(e.PlayInAnimation());
                        loopingFxEffects.Add(e);
                        break;
                    }
                }
            }
        }
        else
        {
            ClearTauntFX();
        }

        return possibleTargets;
    }

    /// <summary>
    /// Uses the first charge-up effect. It returns false when there is none or when the charged
    /// skill has no valid target, and if the stored target is no longer valid it picks a random one
    /// before queuing the skill.
    /// </summary>
    public bool FinishChargedSkill(BattleCharacter battleCharacter)
    {
        List<Effect> chargeups = battleCharacter.character.GetEffectsOfType(EffectType.ChargeUp);
        if (chargeups.Count == 0)
        {
            Debug.LogError(Str.Build(gameObject.name, ".", GetType().Name, ".FinishChargedSkill: Trying to finish a charged skill with no charge up effect."));
            return false;
        }

        ChargeUpEffect chargeupEffect = (ChargeUpEffect)chargeups[0];
        List<BattleCharacter> possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(battleCharacter, chargeupEffect.chargeUpSkill));

        if (possibleTargets.Count <= 0)
        {
            return false;
        }

        if (!possibleTargets.Contains(chargeupEffect.target))
        {
            chargeupEffect.target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)];
        }

        UseSkill(battleCharacter, chargeupEffect.target, chargeupEffect.chargeUpSkill, true);

        return true;
    }

    /// <summary>
    /// Filling selectedAction is what ends SelectAction's wait on a player turn; StartAction then
    /// receives this action.
    /// </summary>
    public void UseSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, bool chargedSkill = false)
    {
        selectedAction = new ActionUseData(battleCharacter, target, skill, chargedSkill);
    }

    /// <summary>
    /// An incomplete action is skipped without changing state. Each step of the skill's sequence is
    /// separated by 2 seconds and clears the targeting UI before it plays, and non-passive skills
    /// are recorded as the character's last used skill.
    /// </summary>
    public IEnumerator StartAction(ActionUseData action)
    {
        if(action == null ||
            action.battleCharacter == null ||
            action.primaryTarget == null ||
            action.skill == null)
        {
            yield break;
        }

        currentState = BattleState.ACTION_IN_PROGRESS;

        bool firstSkill = true;
        foreach (Skill sequenceSkill in action.skill.sequence)
        {
            if (!firstSkill)
            {
                yield return new WaitForSeconds(2f);
            }
            firstSkill = false;

            //I don't know what to do about these LOL
            if (sequenceSkill != action.battleCharacter.character.attackSkill)
            {
                battleUIManager.ShowSkillActivation(sequenceSkill);
            }

            possibleTargets = null;
            characterManager.UpdateValidTargets();

            ClearTauntFX();

            characterTurnManager.indicatorManager.hideTurnIndicator();
            characterTurnManager.indicatorManager.hideTargetIndicators();
            battleUIManager.hideSkillMenu();
            battleUIManager.clearBottomBar();
            battleUIManager.minimizeOverheadPanels();
            yield return skillManager.startSkill(action.battleCharacter, action.primaryTarget, sequenceSkill, this, true);
        }

        if (action.skill.isPassive == false)
        {
            action.battleCharacter.lastUsedSkill = action;
        }
    }

    /// <summary>
    /// Stops the in-animations started by setupTargetIndicators and forgets them, so they do not
    /// keep looping after targeting ends.
    /// </summary>
    public void ClearTauntFX()
    {
        if (loopingFxEffects.Count > 0)
        {
            foreach (Effect e in loopingFxEffects)
            {
                e.StopInAnimation();
            }
            loopingFxEffects.Clear();
        }
    }

    //Auto battle activated from ui
    public void AutoBattleActivated()
    {
        if (currentState == BattleState.PLAYER_SKILL_SELECTION)
        {
            currentState = BattleState.CPU_SKILL_SELECTION;
            characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
    }

    /// <summary>
    /// A tap on a different unit makes it the target, with a sound; a second tap on the current
    /// target during player selection uses the active character's selected skill on it. Taps are
    /// ignored before any target exists or when a tutorial blocks them.
    /// </summary>
    public void charClicked(BattleCharacter target)
    {
        // Do not continue if there is no target.
        if (skillManager == null)
        {
            return;
        }

        if (skillManager.m_TargetedCharacter == null)
        {
            return;
        }

        if(IntroTutorialManager.blockCharacterSelection)
        {
            return;
        }

        // A lock class ID above 0 lets only units of that class be tapped.
        if(IntroTutorialManager.lockSelectionClassID > 0 && IntroTutorialManager.lockSelectionClassID != target.character.classID)
        {
            return;
        }

        //Pass through to external tutorial managers that need to know about the click, passing target.
        if(onCharacterTapped != null)
        {
            onCharacterTapped(target);
        }

        // If the current target from battlemanager is different from the target being selected.
        if (skillManager.m_TargetedCharacter.character.unitID != target.character.unitID)
        {
            skillManager.m_TargetedCharacter = target;
            BattleUIManager.Instance().SetTarget(target);
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_ENEMY);
        }
        else
        {
            if (currentState == BattleState.PLAYER_SKILL_SELECTION)
            {
                //If the current targeted character is the same, check if button is in player selection mode and do the move.
                UseSkill(characterTurnManager.activeCharacter, target, characterTurnManager.activeCharacter.selectedSkill);
            }
        }
    }

    public void OnCharacterKilled(BattleCharacter target)
    {
        // Heroes are never counted, and repeat kills of the same enemy add it only once.
        if (!target.isHeroTeam && !defeatedEnemies.Contains(target))
        {
            defeatedEnemies.Add(target);
        }
    }

    public List<BattleCharacter> GetHeroTeam()
    {
        // Returns a new list, so callers can change it without touching the manager's dictionary.
        return characterManager.heroes.Values.ToList();
    }

    public List<BattleCharacter> GetEnemyTeam()
    {
        if (characterManager.enemies == null)
        {
            return new List<BattleCharacter>();
        }

        // Reads the enemy group at currentWave, so it needs StartWave to have set a valid wave
        // first.
        return characterManager.enemies[currentWave].Values.ToList();
    }

    //Update
    private void Update()
    {
        if (playingSelectAnimation)
        {
            selectTimer += Time.deltaTime;
            if (currentState != BattleState.CPU_SKILL_SELECTION &&
                currentState != BattleState.PLAYER_SKILL_SELECTION)
            {
                playingSelectAnimation = false;
            }
            // Compared against the animator's current state hash, so the wait ends as soon as the
            // select pose is playing.
            if (HASHED_SELECT_STATE_NAMES.Contains(characterTurnManager.activeCharacter.battleChar.GetAnimatorCurrentStateHash()))
            {
                playingSelectAnimation = false;
            }
            if (selectTimer > FAIL_SAFE_SELECT_WAIT_TIME)
            {
                Debug.LogWarning(Str.Build("BattleManager.Update: Wait for select animation timed out for character with id \"", characterTurnManager.activeCharacter.character.id, "\" after ", selectTimer.ToString()," seconds."));
                playingSelectAnimation = false;
            }
        }

        if (characterManager != null)
        {
            characterManager.CleanUpPreviousWaves(currentWave);
        }
    }

    #region DELEGATES
    /// <summary>
    /// Receives the one-based wave number.
    /// </summary>
    public delegate void waveStart(int wave);
    public delegate void battleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies);
    public delegate void rewardsReceived(ServerObjects.ServerObj_Response response, bool playerWin);
    public delegate void characterTapped(BattleCharacter target);
    #endregion

    #region DATA_TYPES
    /// <summary>
    /// INITIALIZING until the first wave, TRANSITION while a wave begins, a selection state while
    /// the CPU or player picks, ACTION_IN_PROGRESS while a skill plays, and ACTION_DONE for
    /// turn-end work.
    /// </summary>
    public enum BattleState
    {
        INITIALIZING,
        TRANSITION,
        CPU_SKILL_SELECTION,
        PLAYER_SKILL_SELECTION,
        ACTION_IN_PROGRESS,
        ACTION_DONE
    }
    #endregion
}
