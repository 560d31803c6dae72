/*
 * Drives the story-mode world map. It builds a table of locations, difficulties and missions from
 * the battle database, shows the locations in a carousel, and lets the player pick a mission and
 * open a hero picker to start the battle. Awake fills m_Locations and the carousel. Each OnEnable
 * creates a fresh hero picker and runs a coroutine that restores the saved difficulty and location
 * and may play a story. Every frame, Update copies the carousel's current index into the selection
 * and refreshes the texts, stamina cost, difficulty buttons and progress bar; once the carousel
 * stops, it sets up the mission picker. The selection persists through PlayerPrefs and the static
 * difficulty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class menu_Map : GameMenu, IGameMenu
{
	// ---- public static Variables -----
	public static readonly string LAST_SELECTED_DIFFICULTY_PREFKEY = "LastSelectedDifficulty"; // its not guaranteed that if you have a difficulty beat that you got 100% of the missions in the previous difficultly so we cant base that off of level anyfore
	public static readonly string LAST_SELECTED_LOCATION_PREFKEY = "LastSelectedLocationIndex";
	/// <summary>
	/// Static, so all map instances share it; ScrollToLastSelectedBattle sets it true when a recent
	/// win unlocks an island.
	/// </summary>
	public static bool s_PlayingIslandUnlockSequence = false;
	/// <summary>
	/// Static, so the chosen difficulty outlasts closing and reopening the menu; it indexes
	/// MapLocation.m_Difficulties, and ValidateDifficulty may lower it.
	/// </summary>
	public static int s_SelectedDifficulty = 0;	
		
	// ----- public Variables -----
	public	CarouselMenu				m_LocationCarousel;
	[SerializeField] private subMenu_HeroPicker		m_HeroPickerPrefab;
	
	// ----- Inspector Variables -----
	[SerializeField] private Text					m_LocationNameText;
	[SerializeField] private Text					m_LocationDescriptionText;
	[SerializeField] private Text					m_LocationLevelText;
	[SerializeField] private Text					m_ChapterText;
	[SerializeField] private Image					m_ProgressBar;
	[SerializeField] private Text					m_ProgressText;
	[SerializeField] private MapMissionPicker		m_MissionPicker;
	[SerializeField] private Text					m_TxtStamCost2;
	[SerializeField] private Button					m_OpenHeroPickerButton;
	[SerializeField] private GameObject 			m_Map;
	[SerializeField] private GameObject				m_LeftArrow;
	[SerializeField] private GameObject				m_RightArrow;
	[SerializeField] private GameObject				m_TutorialGlowMap;
	[SerializeField] private MapDifficultyButton[] m_DifficultyButtons;
	public GameObject               m_FightButton;
	public Text                     m_FightButtonEventText;
	public GameObject               m_FightButtonFXEvent;
	public GameObject				m_QuickButton;
	public GameObject				m_QuickLoot;
	public GameObject				m_QuickToolTip;
	public int						QUICK_LOOT_UNLOCK_LEVEL = 5;
	
	// ----- private Variables -----
	private subMenu_HeroPicker	m_HeroPicker;
	/// <summary>
	/// Index into m_Locations; Update copies the carousel's current index here each frame through
	/// SetLocation.
	/// </summary>
	private int					m_SelectedLocation = 0;
	/// <summary>
	/// -1 means no mission is chosen; the getters then return -1 or an empty string and the hero
	/// picker button is disabled.
	/// </summary>
	private int					m_SelectedMission = -1;
	private int			 		m_RecentlyUnlockedLocation = 0;
	/// <summary>
	/// Set at the end of Awake; ReSetupOnEnabled exits early and TutorialScrollToIndex waits while
	/// it is false.
	/// </summary>
	private bool				isReady = false;
	/// <summary>
	/// Lets Update react only to the change between moving and stopped, not on every frame.
	/// </summary>
	private bool				m_CarouselIsMoving = false;
	private bool				m_LerpingProgress = false;
	/// <summary>
	/// Becomes true when the restoring scroll finishes in ScrollComplete; until then Update does
	/// not unlock the carousel and OnDisable does not save the selection.
	/// </summary>
	public bool					m_CarouselReady = false;
	/// <summary>
	/// Progress bar animation: the bar eases from m_SrcProgress to m_DestProgress over
	/// PROGRESS_LERP_DURATION seconds, with m_Timer counting elapsed time.
	/// </summary>
	private float				m_SrcProgress = 0f;
	private float				m_DestProgress = 0f;
	private float				m_Timer = 0f;
	private bool 				isTutorialScrolling = false;
	public GameObject			Background;
	
	/// <summary>
	/// One entry per battle zone in the order Awake reads them, so a carousel index equals an array
	/// index; set to null by OnMenuClose.
	/// </summary>
	private MapLocation[] 		m_Locations = new MapLocation[0];
	private Canvas 				canvas;
	private CanvasScaler 		scaler;
	
	private static readonly float PROGRESS_LERP_DURATION = 0.33f;
    
	public subMenu_HeroPicker heroPicker
	{
		get { return m_HeroPicker; }
	}

	// scroll one location to the left
	public void ButtonScrollLeft()
	{
		// At the first location this asks for index -1; Update hides the arrows at both ends.
		m_LocationCarousel.ScrollToIndex(m_LocationCarousel.GetCurrentIndex() - 1, false, null);
	}
	
	// scroll one location to the right
	public void ButtonScrollRight()
	{
		m_LocationCarousel.ScrollToIndex(m_LocationCarousel.GetCurrentIndex() + 1, false, null);
	}

	public void SetLocation(int locationIndex)
	{
		// Only a real change resets anything, since Update calls this every frame; the picker
		// clears with animation and UpdateMissionPicker sets it up again once the carousel stops.
		if(m_SelectedLocation != locationIndex)
		{			
			m_SelectedLocation = locationIndex;
			ValidateDifficulty();
			m_MissionPicker.AnimatedClear();
		}
	}

	public void SetMission(int missionIndex)
	{
		m_SelectedMission = missionIndex;
	}
	
	/// <summary>
	/// Unlike SetMission, this also selects the mission in the picker itself.
	/// </summary>
	public void TutorialSetMission(int m)
	{
		m_SelectedMission = m;
		m_MissionPicker.SelectMission(m, true);
	}
	
	public bool TutorialSelectBattle(int battleID)
	{
		// Searches only difficulty 0 missions, so the indices found refer to the easy mission
		// list.
		int location = -1;
		int mission = -1;
		for(int i = 0; i < m_Locations.Length; i++)
		{
			for(int j = 0; j < m_Locations[i].m_Difficulties[0].m_Missions.Length; j++)
			{
				if(m_Locations[i].m_Difficulties[0].m_Missions[j].m_BattleID == battleID)
				{
					location = i;
					mission = j;
					break;
				}
			}
		}
		
		if(mission < 0 || location < 0)
		{
			Debug.LogError("menu_Map.TutorialSelectBattle: Could select battle with id " + battleID + ".");
			return false;
		}
		
		// When the location or difficulty must change, the picker gets cleared, so the location
		// and mission go to PlayerPrefs instead of being selected directly; only when both already
		// match is the mission picked at once.
		if(m_LocationCarousel.GetCurrentIndex() != location)
		{
			PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, location);
			PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, mission);
			s_SelectedDifficulty = 0;
			m_LocationCarousel.ScrollToIndex(location, true, null);
		}
		else if(s_SelectedDifficulty != 0)
		{
			PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, location);
			PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, mission);
			SelectDifficulty(0);
		}
		else
		{
			TutorialSetMission(mission);
		}
		// Locked in all three cases, so the player cannot pick another mission during the tutorial
		// step.
		TutorialLockMissionSelection();		
		return true;
	}
	
	public void TutorialLockMissionSelection()
	{
		m_MissionPicker.LockMissionSelection();
	}
	
	public void TutorialUnlockMissionSelection()
	{
		m_MissionPicker.UnlockMissionSelection();
	}
	
	public void ButtonOpenHeroPicker()
	{		
		// GetBattleID returns -1 while the carousel or picker is moving or no mission is chosen,
		// so the picker opens only on a settled selection.
		if(GetBattleID() <= 0)
		{
			return;
		}
		
		Background.SetActive(false);

		if(IntroTutorialManager.isTutorial)
			IntroTutorialManager.missionSelected = true;

		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		int staminaCost = 0;
		if(s_SelectedDifficulty >= 0 && m_SelectedLocation >= 0 && m_SelectedMission >= 0) // second and third check are most likely caused by having the menu out after its been deleted on a later popup
		{
			staminaCost = DB.BattleDB.GetBattleStaminaCost(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID);
		}

		// Stops here if the player cannot pay the stamina cost.
		if(!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, staminaCost, true))
		{
			return;
		}
		m_HeroPicker.gameObject.SetActive(true);
		// ButtonStartBattle becomes the picker's start callback; the close callback shows the map
		// again, undoing the hide below.
		m_HeroPicker.SetUpPve(m_Locations[m_SelectedLocation], 
							m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission],
							staminaCost, ButtonStartBattle, () => { m_Map.SetActive(true); } );
		m_Map.SetActive(false);	
		m_MissionPicker.Clear();
		
		// Saved now so reopening the map returns to this location and mission.
		PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_SelectedLocation);
		PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_SelectedMission);

		if(!IntroTutorialManager.isTutorial && m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID == 203)
			IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.PRE_CAER_PROPERTY);
	}
	
	public int GetZoneID()
	{
		// Same guards as GetBattleID and GetBattleName: a value only while the carousel is
		// stopped, the picker is settled and filled, and a mission is chosen.
		if(!m_LocationCarousel.IsStopped())
			return -1;
		if(m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear() || m_SelectedMission < 0)
			return -1;
		return m_Locations[m_SelectedLocation].m_ZoneID;
	}
	
	public int GetBattleID()
	{
		if(!m_LocationCarousel.IsStopped())
			return -1;
		if(m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear() || m_SelectedMission < 0)
			return -1;
		return m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID;
	}
	
	public string GetBattleName()
	{
		if(!m_LocationCarousel.IsStopped())
			return string.Empty;
		if(m_MissionPicker.IsAnimating() || m_MissionPicker.IsClear() || m_SelectedMission < 0)
			return string.Empty;
		return m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_MissionName;
	}
	
	public void ButtonStartBattle()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);

		if (DialogueManager.Get() != null)
		{
			DialogueManager.Get().Hide();
		}
		
		// Slots holding -1 are empty and skipped; IDs missing from the user's units are logged and
		// skipped, so the list can be shorter than the slot array.
		int[] selectedUnits = m_HeroPicker.GetSelectedUnits();
		List<Character> units = new List<Character>(selectedUnits.Length);
		for(int i = 0; i < selectedUnits.Length; i++)
		{
			if(selectedUnits[i] == -1)
				continue;
			if(!BlitzHelper.currentUser.units.ContainsKey(selectedUnits[i]))
			{
				Debug.LogError("menu_Map.ButtonStartBattle() Invalid unit id " + selectedUnits[i]);
				continue;
			}
			units.Add(BlitzHelper.currentUser.units[selectedUnits[i]]);
		}
		// Static fields set before StartBattle so they hold this selection when the battle begins.
		BattleInitData.areaName = m_Locations[m_SelectedLocation].m_LocationName;
		BattleInitData.levelName = m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_MissionName;
		BattleInitData.difficulty = s_SelectedDifficulty;
		
		// Passes the running invasion event's id, or an empty string when none is running.
		string eventId = string.Empty;
		if (InvasionEvent.currentEvent != null)
		{
			eventId = InvasionEvent.currentEvent.id;
		}
		BattleStart.StartBattle(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID, units, GameMode.Story, eventId);
	}
	
	public void ButtonSelectDifficulty(int difficulty)
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
		SelectDifficulty(difficulty);
	}
	
	public void SelectDifficulty(int difficulty)
	{
		// Rejects values outside 0 to DIFFICULTY_COUNT - 1 and leaves the current difficulty
		// unchanged.
		if(difficulty < 0 || difficulty >= DB.BattleDB.DIFFICULTY_COUNT)
		{
			Debug.LogError(string.Format("menu_Map.ButtonSelectDifficulty: Trying to select invalid difficulty {0}.", difficulty));
			return;
		}
		
		s_SelectedDifficulty = difficulty;
		// The requested difficulty may be lowered here if this location has no unlocked mission at
		// that level.
		ValidateDifficulty();
		m_MissionPicker.AnimatedClear();
	}

	public void ButtonAddStam()
	{
		VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.staminaPVE);
	}

	public void ButtonQuickMenu()
	{
		if(GetBattleID() > 0)
		{
			ZoopAnimation.StartZoop(m_QuickLoot, true, null);
			m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>().Setup();
		}
	}

	private void Awake()
	{
		//needed for the dynamic scaling system
		canvas = GetComponentInParent<Canvas>();
		scaler = canvas.GetComponent<CanvasScaler>();
		
		m_Locations = null;
		// The carousel order follows the dictionary's key enumeration order.
		Dictionary<int,DB.BattleDB.BattleZone> battleZones = DB.BattleDB.GetAllBattleZones();
		m_Locations = new MapLocation[battleZones.Keys.Count];
		int i = 0;
		foreach(int zoneID in battleZones.Keys)
		{
			m_Locations[i] = new MapLocation();
			m_Locations[i].m_ZoneID = zoneID;
			m_Locations[i].m_LocationName = battleZones[zoneID].localizedName;
			m_Locations[i].m_ChapterName = battleZones[zoneID].localizedChapterName;
			m_Locations[i].m_IslandPrefabName = battleZones[zoneID].bgSprite;
			m_Locations[i].m_LocationDescription = battleZones[zoneID].localizedDescription;
			m_Locations[i].m_BGSprite = battleZones[zoneID].bgSprite;
			m_Locations[i].m_LevelRequirement = battleZones[zoneID].lvlReq;

			// Every location gets DIFFICULTY_COUNT entries, even for a difficulty with no battles
			// (an empty mission array), so indexing by s_SelectedDifficulty stays in range.
			m_Locations[i].m_Difficulties = new MapLocation.Difficulty[DB.BattleDB.DIFFICULTY_COUNT];
			for(int j = 0; j < DB.BattleDB.DIFFICULTY_COUNT; j++)
			{
				List<DB.BattleDB.BattleDBItem> battles = DB.BattleDB.GetBattlesInZone(zoneID, j);
				m_Locations[i].m_Difficulties[j] = new MapLocation.Difficulty();
				m_Locations[i].m_Difficulties[j].m_Missions = new MapLocation.Mission[battles.Count];
				for(int k = 0; k < m_Locations[i].m_Difficulties[j].m_Missions.Length; k++)
				{
					m_Locations[i].m_Difficulties[j].m_Missions[k] = new MapLocation.Mission();
					m_Locations[i].m_Difficulties[j].m_Missions[k].m_BattleID = battles[k].ID;
					m_Locations[i].m_Difficulties[j].m_Missions[k].m_MissionDescription = battles[k].localizedDesc;
					m_Locations[i].m_Difficulties[j].m_Missions[k].m_MissionName = battles[k].localizedDisplayName;
				}
			}
			
			i++;
		}
		
		RectTransform[] baseRectTransforms = new RectTransform[m_Locations.Length];
		for(int j = 0; j < m_Locations.Length; j++)
		{	
			int k = j;
			// Each item is instantiated under the carousel and told its index; the carousel then
			// receives the item rects in the same order as m_Locations.
			m_Locations[j].Setup(m_LocationCarousel.transform, k);
			baseRectTransforms[j] = m_Locations[j].m_ListItem.GetComponent<RectTransform>();
		}
		m_LocationCarousel.Setup(baseRectTransforms, null);
		
		if(m_DifficultyButtons != null)
		{
			for(int j = 0; j < m_DifficultyButtons.Length; j++)
			{
				m_DifficultyButtons[j].glowImg.SetActive(j == s_SelectedDifficulty);
				m_DifficultyButtons[j].desaturator.SetGreyscaled(false);
			}
		}

		// Marks the table as built, so ReSetupOnEnabled runs its full setup.
		isReady = true;

		// if there is active schedulables for the invasion event, show the story
		List<ISchedulable> l = GSSchedule.GetSchedulablesForCurrentDate();
		// Keeps valid schedulables sorted by ascending priority; the first invasion event whose
		// story's hide key the user lacks plays its story, and the loop stops.
		l = l.Where(TrackingBadgeListController.SchedulableIsValid).OrderBy(x => x.schedule.priority).ToList();
		for(int j = 0; j < l.Count; j++)
		{
			if(l[j] is InvasionEvent)
			{
				InvasionEvent ie = (InvasionEvent)l[j];
				if(ie.storyId != -1)
				{
					DB.StoryDB.BattleStory s = DB.StoryDB.ByID(ie.storyId);
					if(s != null && !BlitzHelper.currentUser.HasKey(s.hideKey))
					{
						VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
						StartCoroutine(PlayStory(s));
						break;
					}
				}
			}
		}
		
		// EXP event banner handling
		if(m_FightButtonFXEvent != null && m_FightButtonEventText != null)
		{
			List<ExpEvent> expEvents = GSExpEvent.GetSchedulablesForCurrentDate();
			if(expEvents != null && expEvents.Count > 0)
			{
				// The lowest minimum level among the running events gates the banner.
				int lvlReqMin = expEvents.Min(x=>x.schedule.minPlayerLevel);
				if(BlitzHelper.currentUser.GetLevel() >= lvlReqMin)
				{	
					// Each event overwrites the banner state, so the last event in the list
					// decides whether it shows.
					foreach(ExpEvent expEvent in expEvents)
					{
						if(expEvent.CurrentlyRunningPeriod() != null)
						{
							m_FightButtonFXEvent.SetActive(true);					
							m_FightButtonEventText.gameObject.SetActive(true);						
							m_FightButtonEventText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", expEvent.BattleXP);
						}
						else
						{
							m_FightButtonFXEvent.SetActive(false);					
							m_FightButtonEventText.gameObject.SetActive(false);						
							m_FightButtonEventText.text = Core.Str.EMPTY;
						}
					}
				}
			}
		}
	}
	
	IEnumerator PlayStory(DB.StoryDB.BattleStory story)
	{
		var isShowingStoryPopup = true;
		// The close callback clears the flag, and the coroutine waits one frame at a time until
		// the popup is dismissed.
		PopupManager.Instance().NewStoryPopup(story, ()=> { isShowingStoryPopup = false; }, true);
		while(isShowingStoryPopup)
			yield return null;
	}

	public override void OnMenuClose()
	{
		// Destroys the carousel items Awake created and drops the location table.
		foreach(MapLocation loc in m_Locations)
		{
			Destroy(loc.m_ListItem.gameObject);
			loc.m_ListItem = null;
		}
	
		m_Locations = null;
		
		VillageManager.Instance.fxCamera.transform.DetachChildren(); //Detach all ships so the map doesn't delete them
	}
	
	private void ValidateDifficulty()
	{
		// Steps down until the current location has an unlocked mission at that level, never below
		// 0. Example: selected 2, none unlocked at 2 and three at 1, so it ends at 1. Difficulty 0
		// is kept even when nothing is unlocked.
		while(s_SelectedDifficulty > 0 && m_Locations[m_SelectedLocation].GetUnLockedMissionCount(s_SelectedDifficulty) == 0) 
		{
			s_SelectedDifficulty--;
		}
		
		// Persisted so ReSetupOnEnabled can restore it.
		PlayerPrefs.SetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, s_SelectedDifficulty);

		if(m_DifficultyButtons != null)
		{
			for(int i = 0; i < m_DifficultyButtons.Length; i++)
			{
				m_DifficultyButtons[i].glowImg.SetActive(i == s_SelectedDifficulty);
				m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
			}
		}
	}
	
	private IEnumerator ReSetupOnEnabled()
	{
		// The tutorial glows show only during the tutorial while free map control is off.
		if (!IntroTutorialManager.isTutorial || (IntroTutorialManager.isTutorial && IntroTutorialManager.freeMapControl))
		{
			m_HeroPicker.m_TutorialFightGlow.SetActive(false);
			m_TutorialGlowMap.SetActive(false);
		}
		else
		{
			m_HeroPicker.m_TutorialFightGlow.SetActive(true);
			m_TutorialGlowMap.SetActive(true);
		}

		if(isReady == false)
		{
			// don't execute the following code if the map hasn't been loaded yet. instead let Awake() do it
			yield break;
		}
		AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP);
		// Restores the saved difficulty; SelectDifficulty checks the range and ValidateDifficulty
		// may lower it for the current location.
		SelectDifficulty(PlayerPrefs.GetInt(LAST_SELECTED_DIFFICULTY_PREFKEY, 0));
		m_HeroPicker.gameObject.SetActive(false);
		foreach(MapLocation loc in m_Locations)
		{
			// Darkens each carousel item whose location has no unlocked difficulty-0 mission.
			loc.Update(s_SelectedDifficulty);
		}
		VillageManager.Instance.SetBottomVisible(false);
		// Snaps the bar to the last target so it does not animate from an old value on reopen.
		m_ProgressBar.fillAmount = m_DestProgress;
		LoadingManager.Instance.HideSmallLoad(null);

		// The village story check runs only when no tutorial story started; if one exists, the map
		// waits for its popup to close, with the audio state on its story variant meanwhile.
		var showingFTUE = DB.StoryDB.DoTutorialStoryIfNotDone("Map");
		if(!showingFTUE)
		{
			DB.StoryDB.BattleStory villageStory = DB.StoryDB.CheckForVillageStory(DB.StoryDB.storyType.villageWorldMap);
	
			var isShowingCutscene = false;
			if(villageStory != null)
			{
				isShowingCutscene = true;
				PopupManager.Instance().NewStoryPopup(villageStory, ()=> { isShowingCutscene = false; }, true);
				AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP, "story");
				while(isShowingCutscene)
					yield return null;
				AudioManager.Instance.SetGameState(AudioManager.GameState.VILLAGE_MAP);
			}
		}

		// Runs only after any story popup has closed.
		ScrollToLastSelectedBattle();
		UpdateProgress();
		UpdateLocationInfo();
		yield return null;
	}
	

	private void OnEnable()
	{
		// A new hero picker is created on every enable, parented without keeping its world
		// position, and starts hidden.
		m_HeroPicker = Instantiate(m_HeroPickerPrefab);
		m_HeroPicker.transform.SetParent(transform, false);
		m_HeroPicker.gameObject.SetActive(false);
		
		StartCoroutine(ReSetupOnEnabled());
		
		base.OnEnable();
	}

	public void ScrollToLastSelectedBattle()
	{
		// -1 when no recent win is stored.
		int completedBattleID = PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1);
		if(completedBattleID >= 0) // a battle was completed do a check on if it unlocks an island
		{
			for(int i = 0; i < m_Locations.Length; i++)
			{
				// A location's unlock key is the needKey of its first difficulty-0 battle, or -1
				// when the location is not set up; -1 never matches because completedBattleID is
				// at least 0 here.
				int unlockKey = m_Locations[i].GetUnlockKey();
				if(unlockKey == completedBattleID)
				{
					// The unlock sequence forces easy difficulty, darkens the item and scrolls to
					// it, with UnlockLocation as the completion callback.
					s_PlayingIslandUnlockSequence = true;
					s_SelectedDifficulty = 0;
					ValidateDifficulty();
					
					m_Locations[i].m_ListItem.SetDarkened(true);
					
					m_LocationCarousel.Unlock();
					m_LocationCarousel.ScrollToIndex(i, false, UnlockLocation);
					// If the carousel did not land at once, it is locked so the player cannot
					// scroll away mid-animation; Update can unlock it once m_CarouselReady is set.
					if(i != m_LocationCarousel.GetCurrentIndex())
					{
						m_LocationCarousel.Lock();			
					}
					
					return;
				}
			}
		}
		
		// Otherwise restores the last saved location, defaulting to the first.
		int lastIndex = PlayerPrefs.GetInt(LAST_SELECTED_LOCATION_PREFKEY, 0);
		m_LocationCarousel.ScrollToIndex(lastIndex, false, ScrollComplete);
		if(lastIndex != m_LocationCarousel.GetCurrentIndex())
		{
			m_LocationCarousel.Lock();			
		}		
	}

	private void UnlockLocation(int i)
	{
		m_Locations[i].m_ListItem.PlayUnlockAnim();
		ScrollComplete (i);
	}
	
	private void ScrollComplete(int i)
	{
		IntroTutorialManager.ConditionalTutorialsCheck();
		// Lets Update unlock the carousel and lets OnDisable save the selection.
		m_CarouselReady = true;
	}
	
	private void OnDisable()
	{
		// Skipped until the restoring scroll has finished, so closing during it keeps the
		// previously saved location and mission.
		if(m_CarouselReady)
		{
			PlayerPrefs.SetInt(LAST_SELECTED_LOCATION_PREFKEY, m_SelectedLocation);
			PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, m_SelectedMission);
		}
		if(VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible(true);
		}
		base.OnDisable();
	}
	
	private void PerformScaleAdjustments()
	{
		float scaleAdj = 1f;
		
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		// Example: 1024x768 gives 1.333 - 1.333 = 0, so items grow by 1.15; 1920x1080 gives 1.778,
		// a difference of 0.444, so the scale stays 1.
		if(aspectRatio - (4.0f / 3.0f) < 0.01f) // only adjust on 4:3 and narrower resolutions
		{
			scaleAdj = 1.15f;
		}
		// Computed from the Original values each time, so calling this every frame does not
		// compound the factor.
		m_LocationCarousel.m_MaxScale = m_LocationCarousel.m_OriginalMaxScale * scaleAdj;
		m_LocationCarousel.m_MinScale = m_LocationCarousel.m_OriginalMinScale * scaleAdj;
		m_LocationCarousel.m_Spacing = m_LocationCarousel.m_OriginalSpacing * scaleAdj;
		m_LocationCarousel.m_SpacingAdjustment = m_LocationCarousel.m_OriginalSpacingAdjustment * scaleAdj;
	}
	
	private void UpdateProgress()
	{
		for(int i = 0; i < DB.BattleDB.DIFFICULTY_COUNT; i++)
		{			
			// Easy is always unlocked; any other difficulty needs at least one unlocked mission at
			// the current location.
			bool unlocked = (i == 0) || (m_Locations[m_SelectedLocation].GetUnLockedMissionCount(i) > 0);

			// hack for preventing hard mode to be enabled before its unlock level
			if (i == 1)
			{
				unlocked = unlocked && (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("hard mode"));
			}

			// If the selected difficulty turns out to be locked, that difficulty button's click
			// listeners are invoked.
			if(i == s_SelectedDifficulty && !unlocked)
			{
				m_DifficultyButtons[i].button.onClick.Invoke();
			}
			
			if(IntroTutorialManager.isTutorial)
			{
				m_DifficultyButtons[i].button.interactable = unlocked && UITutorialStateHandler.IsEnabled(m_DifficultyButtons[i].gameObject);
			}
			
			if(!unlocked && m_DifficultyButtons != null)
			{
				m_DifficultyButtons[i].glowImg.SetActive(false);
				m_DifficultyButtons[i].lockImg.SetActive(true);
				m_DifficultyButtons[i].desaturator.SetGreyscaled(true);
			}
			else if(unlocked && m_DifficultyButtons != null)
			{
				m_DifficultyButtons[i].lockImg.SetActive(false);
				m_DifficultyButtons[i].desaturator.SetGreyscaled(false);
			}
		}
		
		// Progress counts beaten missions over all difficulties. Example: 3 of 8 gives 0.375 and
		// the text "38"; a location with no missions divides by 1 and shows 0.
		float missionCount = Mathf.Max((float)m_Locations[m_SelectedLocation].GetAllMissionCount(), 1.0f);
		float completedMissionCount = (float)m_Locations[m_SelectedLocation].GetAllCompletedMissionCount();
		float progress = completedMissionCount / missionCount;
		if(!Core.Util.Approximately(m_DestProgress, progress))
		{
			// On a new target, the start point becomes the bar's current eased value, so a change
			// mid-animation continues from where the bar is.
			m_SrcProgress = Mathf.Lerp(m_SrcProgress, m_DestProgress, m_Timer / PROGRESS_LERP_DURATION);
			m_DestProgress = progress;
			m_LerpingProgress = true;
			m_Timer = 0.0f;
		}
		
		if(m_LerpingProgress)
		{
			// Mathf.Lerp clamps its t, so once the timer passes the duration the bar rests at the
			// target.
			m_Timer += Time.deltaTime;
			m_ProgressBar.fillAmount = Mathf.Lerp(m_SrcProgress, m_DestProgress, m_Timer / PROGRESS_LERP_DURATION);
		
			if(m_Timer > PROGRESS_LERP_DURATION)
			{
				m_LerpingProgress = false;
			}
		}
		
		m_ProgressText.text = string.Format("{0:0}", progress * 100.0f);
	}
	
	private void UpdateMissionPicker()
	{
		// Update calls this on every frame the carousel is stopped; it sets up only when the
		// picker is clear, which follows a location or difficulty change.
		if(!m_MissionPicker.IsClear())
		{
			return;
		}

		Background.SetActive(true);
		m_MissionPicker.SetUp(m_Locations[m_SelectedLocation], s_SelectedDifficulty, SetMission);
	}
	
	/// <summary>
	/// Same setup as UpdateMissionPicker, without the check that the picker is clear.
	/// </summary>
	public void ResetMissionPicker()
	{
		Background.SetActive(true);
		m_MissionPicker.SetUp(m_Locations[m_SelectedLocation], s_SelectedDifficulty, SetMission);
	}
	
	private void UpdateLocationInfo()
	{
		MapLocation loc = m_Locations[m_SelectedLocation];
		m_ChapterText.text = loc.m_ChapterName.ToUpper();
		m_LocationNameText.text = loc.m_LocationName.ToUpper();
		m_LocationDescriptionText.text = loc.m_LocationDescription;
		// Joins two leading spaces, the upper-cased localized level word, the zone's level
		// requirement and a plus sign.
		m_LocationLevelText.text = "  " +I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " " + loc.m_LevelRequirement + "+";
	}
	
	void DoStopBloop()
	{
		BloopAnimation.StartBloop(m_LeftArrow.gameObject, 1.3f);
		BloopAnimation.StartBloop(m_RightArrow.gameObject, 1.3f);
	}

	private void UpdateStamina()
	{
		if(m_CarouselIsMoving)
			return;
		
		int cost = 0;
		if(s_SelectedDifficulty >= 0 && m_SelectedLocation >= 0 && m_SelectedMission >= 0 && // First 3 checks shouldn't be needed but are necesesary to not crash when debuging on the editor side
	   m_SelectedLocation < m_Locations.Length &&
	   s_SelectedDifficulty < m_Locations[m_SelectedLocation].m_Difficulties.Length &&
	   m_SelectedMission < m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions.Length)
		{
			cost = DB.BattleDB.GetBattleStaminaCost(m_Locations[m_SelectedLocation].m_Difficulties[s_SelectedDifficulty].m_Missions[m_SelectedMission].m_BattleID);
		}
		
		float stamina = 0f;
		float staminaMax = 0f;
		if(BlitzHelper.currentUser != null)
		{
			stamina = StaminaManager.Instance.GetStamina();
			staminaMax = StaminaManager.Instance.GetStaminaMax();
		}
		m_TxtStamCost2.text = cost.ToString("0");
		// White when the player can pay the cost, otherwise the out-of-resources color.
		m_TxtStamCost2.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, cost, false) ? Color.white : ColorConstants.outOfResources;
	}
	
	private void Update()
	{
		//Make left and right buttons appear only when not at either end and picking a mission is not blocked by the hero picker
		m_LeftArrow.SetActive(!m_LocationCarousel.IsLocked() && m_LocationCarousel.GetCurrentIndex() > 0);
		m_RightArrow.SetActive(!m_LocationCarousel.IsLocked() && m_LocationCarousel.GetCurrentIndex() < m_Locations.Length - 1);
		
		// While the hero picker is open, the carousel stays locked and the rest of this frame's
		// refresh is skipped.
		if(m_HeroPicker.gameObject.activeSelf)
		{
			m_LocationCarousel.Lock();
			return;
		}
		
		//Allow scrolling only when not in popups or FTUE
		if(PopupManager.Instance().IsPopupActive() 
			|| (IntroTutorialManager.isTutorial && !isTutorialScrolling))
		{
			m_LocationCarousel.Lock();
		}
		else
		{
			// Unlocking waits for the restoring scroll, so the player cannot interrupt it.
			if(m_CarouselReady)
			{
				m_LocationCarousel.Unlock();
			}
		}
		
		//make the glow on the map go off after the player hits it at the begining of the tutorial
		if(m_TutorialGlowMap.activeInHierarchy && !IntroTutorialManager.isTutorial)
		{
			m_TutorialGlowMap.SetActive(false);
			VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false);
		}

		// During the tutorial, the button is also disabled unless its tutorial state handler
		// enables it.
		m_OpenHeroPickerButton.interactable = (m_SelectedMission >= 0);
		if(IntroTutorialManager.isTutorial && !UITutorialStateHandler.IsEnabled(m_OpenHeroPickerButton.gameObject))
		{
			m_OpenHeroPickerButton.interactable = false;
		}
		
		//Carousel scale adjustment
		PerformScaleAdjustments();
		
		// The carousel is the source of the selected location; this also clears the mission picker
		// when the location changes.
		SetLocation(m_LocationCarousel.GetCurrentIndex());
		
		MapLocation loc = m_Locations[m_SelectedLocation];
		// Moved to the last sibling so the current location draws above its neighbours.
		loc.m_ListItem.transform.SetAsLastSibling();

		UpdateStamina();
		UpdateLocationInfo();		
		UpdateProgress();
		
		// When the carousel stops, the arrows bloop once; when it starts moving, the mission
		// picker clears once, and the next stop sets it up again.
		if(m_LocationCarousel.IsStopped())
		{
			UpdateMissionPicker();
			
			if(m_CarouselIsMoving)
			{
				m_CarouselIsMoving = false;
				DoStopBloop();
			}
		}
		else
		{
			if(!m_CarouselIsMoving)
			{
				m_CarouselIsMoving = true;
				m_MissionPicker.AnimatedClear();
			}
		}

		// Quick loot is usable only for a settled selection whose battle has quick loot unlocked;
		// the tooltip shows only when a battle is selected but its quick loot is still locked.
		if(GetBattleID() > 0)
		{
			if(DB.BattleDB.BattleQuickLootUnlocked(GetBattleID()))
			{
				m_QuickToolTip.SetActive(false);
				m_QuickButton.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
				m_QuickButton.gameObject.GetComponent<UIDesaturater>().SetGreyscaled(false);
			}
			else
			{
				m_QuickToolTip.SetActive(true);
				m_QuickButton.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
				m_QuickButton.gameObject.GetComponent<UIDesaturater>().SetGreyscaled(true);
			}
		}
		else
		{
			m_QuickToolTip.SetActive(false);
			m_QuickButton.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
			m_QuickButton.gameObject.GetComponent<UIDesaturater>().SetGreyscaled(true);
		}
	}
	
	public IEnumerator TutorialScrollToIndex(int i)
	{
		// Waits for the built table and the first completed scroll, then until the carousel has
		// brought location i into selection; it does no scrolling itself.
		while(!m_CarouselReady || !isReady)
			yield return null;
		
		while(m_SelectedLocation != i)
			yield return null;
	}
	
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetBottomVisible (false);
			VillageManager.Instance.SetTopVisible (true, false, false, false, false, false, false, false);
		}
	}
    
	/// <summary>
	/// Per-zone data built in Awake, holding the mission arrays per difficulty and the zone's
	/// carousel list item.
	/// </summary>
	public class MapLocation
	{
		public int m_ZoneID = -1;
		public string m_LocationName = Core.Str.EMPTY;
		public string m_ChapterName = Core.Str.EMPTY;
		public string m_IslandPrefabName = Core.Str.EMPTY;
		public int m_LevelRequirement = 0;
		public string m_BGSprite;
		[TextArea]
		public string m_LocationDescription = string.Empty;
		public Difficulty[] m_Difficulties = new Difficulty[0];
		[System.NonSerialized]
		public ListItem_MapLocation m_ListItem = null;
		[System.NonSerialized]
		public int m_Index = -1;
		
		public class Mission
		{
			public int m_BattleID;
			public string m_MissionName = string.Empty;
			public string m_MissionDescription = string.Empty;
		}
		
		public class Difficulty
		{
			public Mission[] m_Missions = new Mission[0];
		}
		
		public void Setup(Transform menuTransform, int index)
		{
			m_Index = index;
			// Loads the list item prefab from Resources, links the item to this location and
			// parents it while keeping its local layout.
			GameObject itemPrefab = Resources.Load<GameObject>("UI/ListItems/ListItem_MapLocation");
			GameObject itemObj = GameObject.Instantiate(itemPrefab);
			m_ListItem = itemObj.GetComponent<ListItem_MapLocation>();
			m_ListItem.Setup(this);
			RectTransform itemRT = m_ListItem.GetComponent<RectTransform>();
			itemRT.SetParent(menuTransform, false);
		}

		public int GetUnlockKey()
		{
			// Returns -1 and logs an error when the location has no difficulty-0 mission or its
			// first one is missing from the battle table.
			if(m_Difficulties.Length <= 0 || m_Difficulties[0].m_Missions.Length <= 0 || !DB.BattleDB.s_Battles.ContainsKey(m_Difficulties[0].m_Missions[0].m_BattleID))
			{
				Debug.LogError(string.Format("menu_Map.MapLocation.GetUnlockKey: Map location {0} is not properly setup.", m_LocationName));
				return -1;
			}			
			return DB.BattleDB.s_Battles[m_Difficulties[0].m_Missions[0].m_BattleID].needKey;
		}
		
		public int GetUnLockedMissionCount(int difficulty)
		{
			int unlockedMissionCount = 0;
			foreach(Mission iter in m_Difficulties[difficulty].m_Missions)
			{
				if(DB.BattleDB.BattleIsUnlocked(iter.m_BattleID))
				{
					unlockedMissionCount++;
				}
			}
			return unlockedMissionCount;
		}
    
		/// <summary>
		/// Sums missions over every difficulty; UpdateProgress divides by this.
		/// </summary>
		public int GetAllMissionCount()
		{
			int missionCount = 0;
			foreach(Difficulty iter in m_Difficulties)
			{
				missionCount += iter.m_Missions.Length;
			}		
			return missionCount;
		}
	
		public int GetCompletedMissionCount(int difficulty)
		{
			int completedMissionCount = 0;
			foreach(Mission iter in m_Difficulties[difficulty].m_Missions)
			{
				if(DB.BattleDB.BattleIsBeaten(iter.m_BattleID))
				{
					completedMissionCount++;
				}
			}
			return completedMissionCount;		
		}
		
		public int GetAllCompletedMissionCount()
		{
			int completedMissionCount = 0;
			foreach(Difficulty dIter in m_Difficulties)
			{
				foreach(Mission mIter in dIter.m_Missions)
				{
					if(DB.BattleDB.BattleIsBeaten(mIter.m_BattleID))
					{
						completedMissionCount++;
					}
				}
			}
			return completedMissionCount;		
		}
		
		public void Update(int difficulty)
		{
			// Darkened when no difficulty-0 mission is unlocked.
			m_ListItem.SetDarkened(GetUnLockedMissionCount(0) == 0);
		}
	}
}
