using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The new player's tutorial. Its object (the intro tutorial prefab that StartSceneManager makes)
/// takes over once the start scene has run: a player still in the tutorial who has not won the
/// intro battle (map 2000) plays it; everyone else enters the village. In the village the tutorial
/// ends with its story ("Tutorial"). The static state is what the screens read while it runs.
/// Conditional tutorials are stories of the ConditionalTutType names, each told once.
/// </summary>
public class IntroTutorialManager : MonoBehaviour
{
	public enum ConditionalTutType { SPEED, LOOT_TOKEN, QUICK_LOOT, HARDMODE, SLOT4UNLOCK, SKILL_GEM, PRE_CAER_PROPERTY }

	public const int INTRO_MAP_ID = 2000;
	public const int KEY_TUTORIAL_END_1 = 9100;
	/// <summary>Checkpoint i is passed when the player holds checkpointKeys[i] (index 0 is unused).</summary>
	public static readonly int[] checkpointKeys = { 0, 9101, 9102, 9103, 9104, 9105, 9106, 9107, 9108, 9109, KEY_TUTORIAL_END_1 };
	public const int INTRO_BATTLE_CHECKPOINT = 1;
	public const int PRE_SKEIN_BATTLE_TWO_CHECKPOINT = 3;
	const string PROGRESS_PREF = "TUTORIAL_PROGRESS_KEY";
	const string CONDITIONAL_PREF = "ConditionalTutorialDone_";

	public static event Action OnTutorialEnd;

	public static int checkpointsCleared;
	public static bool isIntroBattle;
	public static bool isIntroBattleReady;
	public static bool tutorialTrueStrike;
	public static bool isShowingLevelUp;
	public static bool pendingConditionalCheck;
	public static bool missionSelected;
	public static bool freeMapControl = true;
	public static bool easyHeroPanelDrag;
	public static bool blockCharacterSelection;
	public static int lockSelectionClassID;
	/// <summary>The hero classes the tutorial lets the player pick: the ones owned when it began.</summary>
	public static List<int> availableClasses = new List<int>();

	/// <summary>The player has not finished the tutorial.</summary>
	public static bool isTutorial
	{
		get { return BlitzHelper.currentUser != null && !BlitzHelper.currentUser.HasKey(KEY_TUTORIAL_END_1); }
	}

	/// <summary>The highest checkpoint passed, by key or as recorded on this device.</summary>
	public static int GetIntroTutorialProgress()
	{
		int progress = PlayerPrefs.GetInt(PROGRESS_PREF, 0);
		for (int i = 1; i < checkpointKeys.Length; i++)
		{
			if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.HasKey(checkpointKeys[i]))
				progress = Mathf.Max(progress, i);
		}
		return progress;
	}

	/// <summary>Records the checkpoint on this device, on the player and on the server.</summary>
	public static void ClearCheckpoint(int checkpoint)
	{
		checkpointsCleared = Mathf.Max(checkpointsCleared, checkpoint);
		if (checkpoint > PlayerPrefs.GetInt(PROGRESS_PREF, 0))
			PlayerPrefs.SetInt(PROGRESS_PREF, checkpoint);
		List<int> keys = new List<int>();
		for (int i = 1; i <= checkpoint && i < checkpointKeys.Length; i++)
		{
			if (!BlitzHelper.currentUser.HasKey(checkpointKeys[i]))
			{
				BlitzHelper.currentUser.keys[checkpointKeys[i]] = 1;
				keys.Add(checkpointKeys[i]);
			}
		}
		if (keys.Count > 0)
			ServerManager.Instance.SendMSG_addKeys(keys.ToArray(), false);
	}

	/// <summary>Passes every checkpoint, ending the tutorial, and tells the listeners.</summary>
	public static void EndTutorial()
	{
		ClearCheckpoint(checkpointKeys.Length - 1);
		isIntroBattle = false;
		if (OnTutorialEnd != null)
			OnTutorialEnd();
	}

	/// <summary>
	/// Tells the conditional tutorial of this type now unless it was told; true when it is told.
	/// </summary>
	public static bool ForceConditionalTutorialCheck(ConditionalTutType type)
	{
		if (BlitzHelper.currentUser == null || PlayerPrefs.GetInt(CONDITIONAL_PREF + type, 0) == 1)
			return false;
		bool told = DB.StoryDB.DoTutorialStoryIfNotDone(type.ToString());
		if (told)
			AddTutorialKey(type);
		return told;
	}

	/// <summary>Marks the conditional tutorial of this type as done without telling it.</summary>
	public static void AddTutorialKey(ConditionalTutType type)
	{
		PlayerPrefs.SetInt(CONDITIONAL_PREF + type, 1);
	}

	/// <summary>
	/// Tells the first untold conditional tutorial whose feature (its lower-case name in
	/// GSLevelUnlock) the player's level has unlocked.
	/// </summary>
	public static void ConditionalTutorialsCheck()
	{
		if (BlitzHelper.currentUser == null || isTutorial || isShowingLevelUp)
			return;
		int level = BlitzHelper.currentUser.GetLevel();
		foreach (ConditionalTutType type in Enum.GetValues(typeof(ConditionalTutType)))
		{
			string feature = type.ToString().ToLowerInvariant();
			if (GSLevelUnlock.IDExists(feature) && level >= GSLevelUnlock.ByFeature(feature) && ForceConditionalTutorialCheck(type))
				return;
		}
	}

	private static IntroTutorialManager s_Instance;

	/// <summary>The object outlives scene loads; a newer one (the next start) replaces it.</summary>
	private void Awake()
	{
		if (s_Instance != null && s_Instance != this)
			Destroy(s_Instance.gameObject);
		s_Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	private IEnumerator Start()
	{
		while (!BlitzHelper.startSceneRan)
			yield return null;
		checkpointsCleared = GetIntroTutorialProgress();
		if (isTutorial)
		{
			availableClasses = BlitzHelper.currentUser.units.Values.Select(c => c.classID).ToList();
			DB.BattleDB.BattleDBItem intro = DB.BattleDB.GetAllBattles().Values.Where(b => b.mapID == INTRO_MAP_ID && !BlitzHelper.currentUser.HasKey(b.winKey)).OrderBy(b => b.ID).FirstOrDefault();
			if (intro != null && checkpointsCleared < INTRO_BATTLE_CHECKPOINT)
			{
				isIntroBattle = true;
				isIntroBattleReady = true;
				BattleManager.onBattleOver += OnIntroBattleOver;
				BattleStart.StartBattle(intro.ID, BlitzHelper.currentUser.units.Values.ToList(), GameMode.Story);
				yield break;
			}
		}
		PostBattleClearManager.Instance.EnterVillage();
	}

	private void OnIntroBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		BattleManager.onBattleOver -= OnIntroBattleOver;
		isIntroBattle = false;
		if (playerWin)
			ClearCheckpoint(INTRO_BATTLE_CHECKPOINT);
	}

	/// <summary>Once the village is set up: the tutorial's closing story, or the conditional ones.</summary>
	private void Update()
	{
		if (!pendingConditionalCheck || VillageManager.Instance == null)
			return;
		pendingConditionalCheck = false;
		if (isTutorial)
			DB.StoryDB.DoTutorialStoryIfNotDone("Tutorial", TutorialProgressManager.tutorialCompleted);
		else
			ConditionalTutorialsCheck();
	}
}
