/*
 * Drives the player-versus-player main screen. Setup counts finished placement matches from the
 * user's keys, then either shows the placement panel or fetches the current brawl from
 * BrawlManager and hands it through the static OnSetupWithBrawl to SetupWithBrawl, which fills
 * rank tooltips, tier rewards, season popups and the mini leaderboard. Update runs the daily chest
 * countdown and re-fetches the brawl once nextRefresh has passed, with the refreshing flag keeping
 * one fetch in flight at a time. Stored uncollected reward JSON spawns a chest button whose
 * despawn animation event opens the reward sequence, and StartMatchmaking gates on CheckMax before
 * ShowVersusMenu takes the opponent response.
 */
using System;
using System.Text;
using I2.Loc;
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ServerObjects;
using Spine.Unity;
using Newtonsoft.Json;

public class menu_Pvp : GameMenu, IGameMenu
{
    // Strings defined here in the village to reduce build issues with hotfixes
    public static readonly string GAUNTLET_CHEST_COUNT_PROPERTY = "daily pvp chest count";
    /// <summary>
    /// PlayerPrefs key holding a serialized server response whose rewards are not yet collected;
    /// Setup reads it and StartRewardSequence clears it.
    /// </summary>
    public static readonly string UNCOLLECTED_REWARDS_JSON_KEY = "UncollectedPvpRewards";
    /// <summary>
    /// Format string taking the one-based chest number, so chest 2 yields the property ID holding
    /// that chest's cumulative kill requirement.
    /// </summary>
    public static readonly string GAUNTLET_CHEST_REQUIREMENTS_PROPERY = "daily pvp chest {0} kills required";

	/// <summary>
	/// PlayerPrefs key storing the daily kill count last shown, so the progress bar animates only
	/// from that value to the current one.
	/// </summary>
	public static readonly string PREVIOUS_KILLS_FOR_DAILY_CHEST = "PREVIOUS_KILLS_FOR_DAILY_CHEST";

	// 1.8 Store start and end week when the rewards popup was last opened
	private const string SEASON_START_WEEK_REWARDS_PREF_KEY = "PVP_SEASON_REWARD_SEEN_START_";
	/// <summary>
	/// Same scheme for the end-week popup, kept under its own key so both popups are tracked
	/// separately per season.
	/// </summary>
	private const string SEASON_END_WEEK_REWARDS_PREF_KEY = " PVP_SEASON_REWARD_SEEN_END_";

    /// <summary>
    /// Active only once all placement matches are done; Setup sets each one's active state to
    /// placementCompleted.
    /// </summary>
    public GameObject[] disabledPrePlacementObjects;
    /// <summary>
    /// Index i maps to chest ID i + 1 and to progress bar segment i.
    /// </summary>
    public listitem_GauntletChest[] gauntletChests;
    /// <summary>
    /// Interactable only once all placement matches are done, set by Setup.
    /// </summary>
    public Button[] notInteractablePrePlacementObjects;

    public GameObject mainWindow;
    public Text playerNameText;
    public Text playerGuildText;
    public SpriteSwapper playerGuildImage;
    public GameObject noGuildImage;
    public Image playerLeagueIcon;
    public Text trophyCountText;
    public Text chestNextResetText;

    public listItem_LeagueHeader leagueHeader;
    public SpriteSwapper leagueChest;
    public Text rankNameText;
    public Text rankNumberText;
    public SpriteSwapper rankImage;
    public GameObject chestNextResetGo;

    public Text progressBarText;
    public UISegmentedFillBar progressBar;


	public Button battleLogsButton;
	public Button leaderboardButton;
	public Button fightButton;
	public subMenu_PvpTournamentRewards submenuPvpTournyRewards;
	public submenu_GauntletInfo submenuGauntletInfo;

	public ToolTipAnimated toolTipTrophies;
	public ToolTipAnimated toolTipTourny;
	public ToolTipAnimated toolTipArenaChest;
	public Text txtToolTipTourny_CurrentRank;
	public Text txtToolTipTourny_HighestRank;
	public Text txtToolTipTourny_CurrentTrophies;
	public Text txtToolTipTourny_HighestTrophies;

	public subMenu_TournamentEnd subMenuTournamentEnd;
	public subMenu_SeasonsLeaderboard subMenuSeasonsLeaderboard;

	public RectTransform currentRewardsParent;
	public bool endTournyMenuShown;

	/// <summary>
	/// Reduced by frame time in UpdateChestTimer; stays infinite until ShowDailyChestProgress sets
	/// it from the reset timestamp.
	/// </summary>
	private float chestSecondsRemaining = float.PositiveInfinity;

	public GameObject leagueHeaderPrefab;
	public GameObject leaderboardUserMiniPrefab;

	public menu_PvpPlacementMatches placementMatchMenu;
	private bool placementCompleted = true;

	private int playerIndex;
	private int placementProgress;
	/// <summary>
	/// DB timestamp after which Update re-fetches the brawl; SetupWithBrawl sets it refreshInterval
	/// seconds ahead.
	/// </summary>
	private long nextRefresh;
	private long refreshInterval = 60;
	/// <summary>
	/// True while a brawl fetch or setup is pending; Update starts no new fetch while it is set.
	/// </summary>
	private bool refreshing;
	/// <summary>
	/// Tier of the last joined brawl, used by AddHeroReward and for the league chest and icon
	/// sprites.
	/// </summary>
	private int currentTier;
	public bool isClosing = false;
	public bool isMatchmaking = false;

	/// <summary>
	/// Parsed uncollected rewards, kept between the chest button spawning and StartRewardSequence,
	/// which nulls it.
	/// </summary>
	private ServerObjects.ServerObj_Response rewardsResponseObj;

	public Button gauntletChestButton;
	public UIAnimationSequence gauntletChestDespawnAnimation;
	public UIAnimationSequence gauntletChestSpawnAnimation;
	[SerializeField] private RectTransform m_PlayerAvatarContainer;
	[SerializeField] private ProgressionEventDailyActionInfo m_ProgressionEventDailyActionInfo;

	private float testCD = 3.0f;

	private bool m_FromEvent;

    [Header("PVP Seasons")]
    [SerializeField] private GameObject m_PvpSeasonButton;
	[SerializeField] private GameObject m_PvpSeasonRewardMenuPrefab;
	[SerializeField] private RectTransform m_PvpSeasonRewardMenuParent;
	private submenu_PvpSeasonRewards m_PvpSeasonRewardsMenu;
    /// <summary>
    /// Last brawl in which the current user was found; season popups, the hero reward and the bonus
    /// banners read it.
    /// </summary>
    public Brawl CachedBrawl;

	[Header("Brawl Season End")]
	public Text m_MenuHeader;
	public GameObject m_BannerGilding;
	public SkeletonGraphic m_FightButtonFX;
	public SkeletonGraphic m_MenuHeaderFX;

	/// <summary>
	/// While false, the next AddHeroReward call may prepend the weekly hero item; SetupWithBrawl
	/// sets it false only for rank 1.
	/// </summary>
	private bool weeklyHeroRewardAdded = false;
	/// <summary>
	/// False arms Update's one-time bonus banner pass; each timed refresh sets it false again.
	/// </summary>
	private bool hasZoopedRewards = false;
	/// <summary>
	/// Copy of the last SetupWithBrawl animated flag, deciding whether bonus banners zoom in or
	/// simply appear.
	/// </summary>
	private bool needsToAnimate = false;

	public void Awake()
	{
	}

    void OnEnable()
    {
		// Clears both flags so a reopened menu accepts matchmaking and is not treated as closing.
		this.isClosing = false;
		this.isMatchmaking = false;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // Shows the top bar with this flag pattern and hides the bottom bar; nothing happens
            // when no VillageManager instance exists.
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false);
            VillageManager.Instance.SetBottomVisible(false);
        }
    }

    public override void CloseMenu()
    {
		isClosing = true;
		base.CloseMenu();

        // After the base close, a conditional tutorial check for skill gems is forced.
        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SKILL_GEM);
    }

    void OnDisable()
	{
        // we clear pvp-new-version priority notifications when the pvp screen closes, regardless.
        if ((bool)AlertManager.Get())
        {
            AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Pvp, true);
        }
	}

	public void Setup()
	{
		// Blocks Update's timed refresh; on the placement path nothing here clears it, so no timed
		// refresh runs while placements remain.
		refreshing = true;
		playerNameText.text = BlitzHelper.currentUser.GetUsername();
		trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");

		ShowDailyChestProgress();
		SetupProgressionEventDailyActionInfo();

		if (BlitzHelper.currentUser.guild != null)
		{
			playerGuildText.text = BlitzHelper.currentUser.guild.guildInfo.name;
			playerGuildImage.gameObject.SetActive(true);
			playerGuildImage.SetSprite(VillageManager.Instance.GetGuildFlag(BlitzHelper.currentUser.guild.guildInfo.flag));
            noGuildImage.SetActive(false);
        }
		else
		{
			playerGuildText.text = ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
			playerGuildImage.gameObject.SetActive(false);
			noGuildImage.SetActive(true);
        }

		placementProgress = 0;
		// Each placement key present in the user's keys counts as one finished match, e.g. 3 of 5
		// keys gives progress 3 and keeps the placement panel open.
		for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
		{
			if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
			{
				placementProgress++;
			}
		}

		if (placementProgress < DB.PvpDB.s_PlacementMatchkeys.Length)
		{
			placementMatchMenu.gameObject.SetActive(true);
			// The highest progress shown before is passed in, then the current count is stored so
			// the next Setup receives it.
			placementMatchMenu.Setup(placementProgress, PlayerPrefs.GetInt("pvphighestplacementshown", 0));
			PlayerPrefs.SetInt("pvphighestplacementshown", placementProgress);
		}
		else
		{
            placementMatchMenu.gameObject.SetActive(false);
			// Load the brawl.
			Singleton<LoadingManager>.Instance.EnableInputBlocker();
            // useCache false asks BrawlManager for fresh data rather than its cache.
            Singleton<BrawlManager>.Instance.GetBrawl((brawl) =>
            {
                // On a null brawl the input blocker is released and the periodic refresh in
                // Update fetches again.
                if (brawl == null)
                {
                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    refreshing = false;
                    return;
                }
				Singleton<LoadingManager>.Instance.DisableInputBlocker();
				OnSetupWithBrawl(brawl, true);
			}, useCache: false);
		}

		// Computed after the branch above; both arrays below follow it, so before placements
		// finish those objects are hidden and those buttons disabled.
		placementCompleted = placementProgress >= DB.PvpDB.s_PlacementMatchkeys.Length;
		for (int i = 0; i < disabledPrePlacementObjects.Length; i++)
		{
			disabledPrePlacementObjects[i].SetActive(placementCompleted);
		}
		for (int i = 0; i < notInteractablePrePlacementObjects.Length; ++i)
		{
			notInteractablePrePlacementObjects[i].interactable = placementCompleted;
		}

		string uncollectedRewardsJson = PlayerPrefs.GetString(UNCOLLECTED_REWARDS_JSON_KEY, null);
		// A missing or empty stored string keeps the chest button hidden.
		if (Core.Str.IsEmpty(uncollectedRewardsJson) == false)
		{
			ActivateGauntletChestButton(uncollectedRewardsJson);
		}
		else 
		{
			gauntletChestButton.gameObject.SetActive(false);
		}

		// A fresh avatar is instantiated into the container on each Setup, with a click handler
		// that opens the user's profile.
		PlayerAvatar playerAvatarInstance = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
		playerAvatarInstance.SetupForLocalUser(isParentedToButton: true, onClickedAction: new System.Action(OnPlayerAvatarClicked));
	}

	/// <summary>
	/// Switches the header between two localized terms in upper case and toggles the gilding and
	/// both skeleton effects with the same flag.
	/// </summary>
	private void SetBigBrawlOn(bool EndWeek)
	{
		if(EndWeek)
		{
			LocUtil.LocalizeAndAssignText(m_MenuHeader, Localize.TermModification.ToUpper, "TXT_UI_PvpMenu_BigBrawl");
		}
		else
		{
			LocUtil.LocalizeAndAssignText(m_MenuHeader, Localize.TermModification.ToUpper, "TXT_UI_Pvp_WeeklyBrawl");
		}

		m_BannerGilding.SetActive(EndWeek);
		m_FightButtonFX.gameObject.SetActive(EndWeek);
		m_MenuHeaderFX.gameObject.SetActive(EndWeek);
	}

    public void ButtonGauntletChest()
    {
        // Returns early while hidden or already tapped; disabling the button before the despawn
        // animation makes a second tap during it do nothing.
        if (gauntletChestButton.gameObject.activeSelf == false || gauntletChestButton.interactable == false)
        {
            return;
        }

        gauntletChestButton.interactable = false;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        gauntletChestDespawnAnimation.Play();
    }

    // Called as an event from GauntletChestDespawnAnimation
    public void InitializeRewardsSequenceEvent()
    {
		// The reward sequence menu is opened and StartRewardSequence receives the screen once it
		// is available.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, StartRewardSequence);
    }

    private void ActivateGauntletChestButton(string rewardsJson)
    {
        // Deserialize the server response
        JsonSerializerSettings settings = new JsonSerializerSettings();
        // The project's BoolConverter is added and null values are ignored, so absent fields keep
        // their defaults.
        settings.Converters.Add(new ServerManager.BoolConverter());
        settings.NullValueHandling = NullValueHandling.Ignore;
        rewardsResponseObj = JsonConvert.DeserializeObject<ServerObj_Response>(rewardsJson, settings);

		var itemsLeft = new List<itemsAddedObj>(rewardsResponseObj.itemsAdded);

		// Items that RewardSequencePVP2 treats as battle-end items are removed, so the chest
		// sequence shows only the remaining rewards.
		itemsLeft.RemoveAll((itemsAddedObj item) => {
			return RewardSequencePVP2.IsBattleEndItem(item.itemID);
		});
		
		rewardsResponseObj.itemsAdded = itemsLeft.ToArray();

		gauntletChestButton.interactable = true;
        gauntletChestButton.gameObject.SetActive(true);

        // The chest's skeleton skin on slot 0 is chosen from the stored response's tier, the same
        // mapping StartRewardSequence uses.
        RewardSequenceScreen.Skintype skinType = RewardSequenceScreen.GetSkinForPvpTier(rewardsResponseObj.pvpTier);
        gauntletChestSpawnAnimation.SetSpineSkin(0, skinType.ToString());
        gauntletChestSpawnAnimation.Play();
    }

    private void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
    {
        Singleton<LoadingManager>.Instance.HideSmallLoad();
        RewardSequenceScreen.Skintype skinType = RewardSequenceScreen.GetSkinForPvpTier(rewardsResponseObj.pvpTier);
        // The screen gets the filtered response, the tier skin and EndRewardSequence as its finish
        // callback.
        rewardSequenceScreen.Setup(rewardsResponseObj, skinType, EndRewardSequence);

        // The stored JSON and the cached response are cleared right after handing them over, so
        // the next Setup offers no chest for these rewards.
        PlayerPrefs.SetString(UNCOLLECTED_REWARDS_JSON_KEY, null);
        gauntletChestButton.gameObject.SetActive(false);
        rewardsResponseObj = null;
    }

    /// <summary>
    /// Passed as the sequence's finish callback; its body is empty.
    /// </summary>
    private void EndRewardSequence()
    {

    }    

    private void SetupWithBrawl(Brawl brawl, bool animated)
	{
		// Reload each result cycle.
		nextRefresh = DBTimeHelper.GetCurrentDBTimestamp() + refreshInterval;
		// The season button stays hidden unless the joined branch below finds a season with an ID
		// above 0.
		m_PvpSeasonButton.SetActive(false);

		// A brawl with tier 0, no users or without the current user counts as not joined; the
		// leaderboard button is disabled and no tier, rank or rewards are updated.
		if (brawl != null && brawl.tier > 0 && brawl.users != null && brawl.UserByID(BlitzHelper.currentUser.ID) != null)
		{
			// Re-fetch the player.
			BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
			// CachedBrawl and currentTier change only in this branch, so a refresh where the user
			// is absent keeps the previous values.
			CachedBrawl = brawl;
			currentTier = brawl.tier;

			// Lower rank numbers are better; with nothing stored the default 100 applies, so rank
			// 37 stores 37 while rank 120 stores nothing.
			if (player.rank < PlayerPrefs.GetInt("highestPVPRank", 100))
			{
				PlayerPrefs.SetInt("highestPVPRank", player.rank);
			}

			if (BlitzHelper.currentUser.pvpTrophies > PlayerPrefs.GetInt("highestPVPTrophies", 0))
			{
				PlayerPrefs.SetInt("highestPVPTrophies", BlitzHelper.currentUser.pvpTrophies);
			}

			int highestPVPTrophies = PlayerPrefs.GetInt("highestPVPTrophies", 0);
			int highestPVPRank = PlayerPrefs.GetInt("highestPVPRank", 100);

            // Rank 1 leaves the flag false so AddHeroReward prepends the week hero item once; any
            // other rank sets it true and skips that.
            weeklyHeroRewardAdded = player.rank == 1 ? false : true;

            txtToolTipTourny_CurrentRank.text = player.rank.ToString();
			txtToolTipTourny_HighestRank.text = highestPVPRank.ToString();
			txtToolTipTourny_CurrentTrophies.text = BlitzHelper.currentUser.pvpTrophies.ToString();
			txtToolTipTourny_HighestTrophies.text = highestPVPTrophies.ToString();

			// Clean-out old rewards.
			foreach(Transform child in currentRewardsParent)
			{
				Destroy(child.gameObject);
			}

			// Tournament rewards
			// Get the EXACT reward for this rank			
			List<DB.PvpDB.pvpTournyReward> rewards = DB.PvpDB.GetTournamentRewards(brawl.tier);
			// Picks the first bracket whose inclusive range holds the rank, e.g. rank 5 matches a
			// 4 to 10 bracket; without a match no rewards are shown.
			DB.PvpDB.pvpTournyReward specific = rewards.FirstOrDefault(x => player.rank >= x.rankMin && player.rank <= x.rankMax);

            if (specific != null)
			{
                // Each reward item ID is flattened by CraftingDB with AddHeroReward as callback,
                // and the resulting lists are joined into one.
                var finalItems = specific.rewards.Select(x => DB.CraftingDB.FlattenItem(x.itemID, AddHeroReward)).SelectMany(x => x).ToList();

				// Render the items
				foreach (GSItem item in finalItems)
                {
                    listItem_PvpMainHorizontalReward rewardItem = listItem_PvpMainHorizontalReward.InstantiateAsItem(item);
                    var quantInitPos = rewardItem.quantityText.rectTransform.localPosition;
                    quantInitPos.x = 90;
                    // Parented with worldPositionStays false, then scale and rotation are reset so
                    // each item sits in the horizontal row at its own size.
                    rewardItem.transform.SetParent(currentRewardsParent, false);
                    rewardItem.transform.localScale = Vector3.one;
					rewardItem.transform.rotation = Quaternion.identity;
				}
			}

            if (CachedBrawl.season != null && CachedBrawl.season.ID > 0)
            {
                m_PvpSeasonButton.SetActive(true);

				SetBigBrawlOn(CachedBrawl.season.BigBrawlIsActive());

				// 1.8 
				// Show season rewards popup only on the first week or the end week if this player hasn't seen the popup yet
				// Even though the server response always contains season rewards, the client only needs to show them:
				// 1. During the first week, to explain what kind of rewards players will get from the season
				// 2. During the end week from Day 6 8 pm (last hour). This is the "one final crack of rewards" where
				//    players will only get season rewards and missed daily rewards. (PVP-306)
				if (CanShowSeasonRewardsForStartWeek())
				{
					// The seen mark below is written right after this call even when
					// ShowSeasonRewardsInternal returns early for the tutorial.
					ShowSeasonRewards();
					MarkSeasonRewardsSeenForStartWeek();
				}
				else if (CanShowSeasonRewardsForEndWeek())
				{
					ShowSeasonRewards();
					MarkSeasonRewardsSeenForEndWeek();
				}
            }
        }
		else
		{
			// A brawl that is not joined disables the leaderboard button; a later joined setup
			// does not re-enable it here.
			leaderboardButton.interactable = false;
		}

		// Checked on every setup, including timed refreshes, whenever either kind of reward is
		// ready.
		if (Singleton<BrawlManager>.Instance.AreBrawlRewardsReady() || Singleton<BrawlManager>.Instance.AreSeasonRewardsReady())
		{
			Singleton<BrawlManager>.Instance.GetEndedBrawl(delegate(ServerObj_Response resp)
			{
				// A week at or past start week plus weeks per season means the season is over,
				// e.g. start 10 with 4 weeks ends from week 14; otherwise an ended brawl opens the
				// tournament end menu, whose active state pauses Update's refresh.
				if (resp.season != null && resp.week >= (resp.season.StartWeek + resp.season.WeeksPerSeason))
				{
					// Season end logic
					subMenuSeasonsLeaderboard.Setup(resp);
				}
				else if (resp.endedBrawl != null)
				{
					subMenuTournamentEnd.Setup(resp);
				}
			});
		}

		// Finished loading
		needsToAnimate = animated;

		if (animated)
		{
			Singleton<LoadingManager>.Instance.HideSmallLoad();
			
			// The window is hidden and zoomed in; the mini leaderboard and tutorial story run only
			// in the zoom's completion callback.
			mainWindow.gameObject.SetActive(false);
			ZoopAnimation.StartZoop(mainWindow.gameObject, true, () =>
			{
				// FillMiniLeaderboard dereferences the brawl, so a null one skips it.
				if (brawl != null)
				{
					FillMiniLeaderboard(brawl, animated);
				}
                DB.StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen");
			});
		}
		else
		{
			Singleton<LoadingManager>.Instance.HideSmallLoad();
			mainWindow.gameObject.SetActive(true);
			if (brawl != null)
			{
				FillMiniLeaderboard(brawl, animated);
			}

            DB.StoryDB.DoTutorialStoryIfNotDone("PvP Main Screen");
		}

		// Cleared last, so the next timed refresh waits both for this setup and for nextRefresh.
		refreshing = false;
	}

	/// <summary>
	/// Callback for item flattening; the first call while the flag is false consumes it, even when
	/// no hero matches, and returns the week hero's item ahead of the given item when
	/// weekHeroRewardIDs has a non-empty entry for currentTier. Every other call returns a list
	/// holding only the given item.
	/// </summary>
	public List<GSItem> AddHeroReward(GSItem itemToCheck)
	{
		if (weeklyHeroRewardAdded == false)
		{
			weeklyHeroRewardAdded = true;
			if (CachedBrawl != null && itemToCheck != null && CachedBrawl.parentResponse != null && CachedBrawl.parentResponse.weekHeroRewardIDs != null)
			{
				foreach (KeyValuePair<int, string> pair in CachedBrawl.parentResponse.weekHeroRewardIDs)
				{
					if (pair.Value != Core.Str.EMPTY && currentTier == pair.Key)
					{
						return new List<GSItem>() { DB.ItemDB.GetItem(GSStaticData<GSCharacter>.ByID(pair.Value).itemID), itemToCheck };
					}
				}
			}
		}
		return new List<GSItem>() { itemToCheck };
	}

	/// <summary>
	/// Static entry for brawl callbacks; it finds the menu through VillageManager and does nothing
	/// when none is returned.
	/// </summary>
	public static void OnSetupWithBrawl(Brawl brawl, bool animated = false)
	{
		menu_Pvp pvpMenu = VillageManager.Instance.GetMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp);
		if (pvpMenu != null)
		{
			pvpMenu.SetupWithBrawl(brawl, animated);
		}
	}

	private void SetupProgressionEventDailyActionInfo()
	{
		// The first main-phase progression event of the pvp_kills type sets up the info panel;
		// with none found the panel is hidden.
		if (m_ProgressionEventDailyActionInfo != null)
		{
			List<ProgressionEvent> progressionEvents = GSSchedule.GetPhaseAll<ProgressionEvent>(ScheduleState.MainPhase);
			bool foundProgressionEvent = false;
			for (int progressionEventIndex = 0; progressionEventIndex < progressionEvents.Count; progressionEventIndex++)
			{
				if (progressionEvents[progressionEventIndex].progressionType == GSProgressionEvent.ProgressionType.pvp_kills)
				{
					m_ProgressionEventDailyActionInfo.Setup(progressionEvents[progressionEventIndex]);
					foundProgressionEvent = true;
					break;
				}
			}
			
			m_ProgressionEventDailyActionInfo.gameObject.SetActive(foundProgressionEvent);
		}
	}

	/// <summary>
	/// Requirements are cumulative, so each bar segment weighs the difference from the previous
	/// chest, e.g. 5, 15 and 30 give weights 5, 10 and 15.
	/// </summary>
	private void ShowDailyChestProgress()
	{
		int prevSegmentSum = 0;
		int chestRequirement = 0;
		for (int chestIndex = 0; chestIndex < gauntletChests.Length; chestIndex++)
		{
			int chestId = chestIndex + 1;
			int specificChestRequirement = GSProperties.ByIdAsInt(string.Format(GAUNTLET_CHEST_REQUIREMENTS_PROPERY, chestId));
			gauntletChests[chestIndex].Initialize(chestId, specificChestRequirement, BlitzHelper.currentUser.pvpDailyKills >= specificChestRequirement);
			progressBar.SetSegmentFillWeight(chestIndex, specificChestRequirement - prevSegmentSum);
			prevSegmentSum = specificChestRequirement;

			// Leaves chestRequirement at the first chest not yet reached, or the last chest once
			// all are reached; with requirements 5, 15, 30 and 7 kills it ends at 15 and the text
			// reads 7 / 15.
			if (chestRequirement <= BlitzHelper.currentUser.pvpDailyKills)
			{
				chestRequirement = specificChestRequirement;
			}
		}

		progressBarText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletProgress, GameUtil.FormatNumber(BlitzHelper.currentUser.pvpDailyKills) + " / " + GameUtil.FormatNumber(chestRequirement));

		if (PlayerPrefs.GetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, 0) != BlitzHelper.currentUser.pvpDailyKills)
		{
			// Animates from the previously shown count to the current one over the summed weight.
			progressBar.FillOverTime(PlayerPrefs.GetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, 0), BlitzHelper.currentUser.pvpDailyKills, (int)progressBar.GetSummedFillWeight());
		}
		else
		{
			// Unchanged kills set the fill directly, e.g. 7 kills over a summed weight of 30 fill
			// about 0.23.
			progressBar.m_FillAmount = ((float)BlitzHelper.currentUser.pvpDailyKills) / progressBar.GetSummedFillWeight();
		}
		PlayerPrefs.SetInt(PREVIOUS_KILLS_FOR_DAILY_CHEST, BlitzHelper.currentUser.pvpDailyKills);


		// Unlike the hero missions timer, this timer needs to begin when the kill is actually done, so the time of run is stored in the server request and read from the json from there to set the chest reset. 
        if (BlitzHelper.currentUser.pvpChestResetTS != 0)
        {
            chestSecondsRemaining = GetSecondsTillChestReset();
        }
		else
		{
			// A zero reset timestamp leaves no countdown, so UpdateChestTimer takes its reset
			// branch on the next frame.
			chestSecondsRemaining = 0;
		}
	}

	private void FillMiniLeaderboard(Brawl brawl, bool animated)
	{
		// Setup player path
		LeagueHeaderData leagueHeaderData = new LeagueHeaderData();
		leagueHeaderData.brawl = brawl;
		leagueHeader.Setup(leagueHeaderData);
		// Sprites come from currentTier, not from the passed brawl's tier.
		leagueChest.SetSprite(DB.PvpDB.GetLeagueChest(currentTier));
		rankImage.SetSprite(DB.PvpDB.GetLeagueAccountIcon(currentTier));

		BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
		if (player == null)
		{
			// Header and sprites are already set when the user is missing; only the rank text is
			// skipped.
			Debug.LogError("menu_Pvp.FillMiniLeaderboard: Current user does not exist in the current brawl.");
			return;
		}

		rankNumberText.text = player.rank.ToString();
	}

	public void StartMatchmaking()
	{
        // Ignores taps while a matchmaking request is pending.
        if (isMatchmaking)
        {
            return;
        }

        // On refusal CheckMax's callback clears the flag; on success the small load shows, the
        // flag is set and placement progress is recounted as in Setup before requesting an
        // opponent.
        if (CheckMax(() => { isMatchmaking = false; }) == true)
        {
            Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
            isMatchmaking = true;
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            placementProgress = 0;
            for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
            {
                if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                {
                    placementProgress++;
                }
            }
            Singleton<BrawlManager>.Instance.UpdateOpponent((resp) =>
            {
                // The first action clears the flag if no opponent came back; the second hides this
                // menu once the versus menu is set up.
                ShowVersusMenu(resp, placementProgress, () => { isMatchmaking = false; }, () => gameObject.SetActive(false));
            });
        }
    }

    public static void ShowVersusMenu(ServerObj_Response resp, int placementProgress, System.Action resetMatchmaking = null, System.Action deactivateMenu = null, bool closeToVillage = false)
    {
        // A null response or missing opponent data releases input, resets matchmaking, logs which
        // part was missing and shows an OK popup whose dismissal hides the small load.
        if (resp == null || resp.oppData == null)
        {
            Singleton<LoadingManager>.Instance.DisableInputBlocker();

            if (resetMatchmaking != null)
            {
                resetMatchmaking();
            }

            if (resp == null)
            {
                Debug.LogError("menu_Pvp.StartMatchmaking: Matchmaking response is null.");
            }
            else
            {
                Debug.LogError("menu_Pvp.StartMatchmaking: Matchmaking opponent data is null.");
            }


            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent, () => Singleton<LoadingManager>.Instance.HideSmallLoad());
        }
        else
        {
            // The versus menu is set up with the response before this menu is deactivated.
            VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, (menu) => {
                menu.Setup(resp, closeToVillage: closeToVillage);
                if (deactivateMenu != null)
                {
                    deactivateMenu();
                }
            });

        }
    }

	public static float GetSecondsTillChestReset()
	{
		// Seconds from the current DB time to the user's chest reset timestamp.
		return DBTimeHelper.SecondsUntilTimestamp(BlitzHelper.currentUser.pvpChestResetTS);
	}

    /// <summary>
    /// Returns false, after showing the ArenaMaxKill tooltip and storing the current reset
    /// timestamp, when every chest requirement is reached and no refusal is stored yet for this
    /// reset; later calls in the same day return true.
    /// </summary>
    public static bool CheckMax(System.Action resetMatchmaking = null)
    {
        bool blockScheduableKillCount = false;
        bool blockPVPKillCount = false;

        int num = BlitzPlayerPrefs.GetInt("PVPKillsMax", 0);
        int num2 = BlitzPlayerPrefs.GetInt("ScheduableKillsMax", 0);
        // PVPKillsMax holds the chest reset time of the day whose max-kill refusal was shown, so
        // the refusal comes once each day.
        if (num < BlitzHelper.currentUser.pvpChestResetTS)
        {
            blockPVPKillCount = true;
        }
        if (num2 < GetSecondsTillChestReset())
        {
            blockScheduableKillCount = true;
        }

        int prevSegmentSum = 0;
        int chestRequirement = 0;
        // Same running requirement as ShowDailyChestProgress, e.g. requirements 5, 15, 30 with 40
        // kills end at 30 and 40 meets it, while 15 kills end at 30 and do not.
        for (int chestIndex = 0; chestIndex < GSProperties.ByIdAsInt(GAUNTLET_CHEST_COUNT_PROPERTY); chestIndex++)
        {
            int chestId = chestIndex + 1;
            int specificChestRequirement = GSProperties.ByIdAsInt(string.Format(GAUNTLET_CHEST_REQUIREMENTS_PROPERY, chestId));
			prevSegmentSum = specificChestRequirement;

            if (chestRequirement <= BlitzHelper.currentUser.pvpDailyKills)
            {
                chestRequirement = specificChestRequirement;
            }
        }

        // Input is released whichever result follows.
        Singleton<LoadingManager>.Instance.DisableInputBlocker();

        if (blockPVPKillCount && BlitzHelper.currentUser.pvpDailyKills >= chestRequirement)
        {
			Tooltip.Get().OpenTooltip("ArenaMaxKill");

            BlitzPlayerPrefs.SetInt("PVPKillsMax", (int)BlitzHelper.currentUser.pvpChestResetTS);
            if (resetMatchmaking != null)
            {
                resetMatchmaking();
            }
            return false;
        }

        return true;
    }

    public void ShowBattleLogs()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);
        VillageManager.Instance.OpenMenu<menu_PvpBattleLogs>(VillageManager.MenuType.Menu_PvpBattleLogs, (menu) => { menu.Setup(); });
    }

    public void ShowTournamentRewards()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		submenuPvpTournyRewards.gameObject.SetActive(true);
	}

	public void ButtonGauntletInfo()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		submenuGauntletInfo.Open();
	}

	public void ShowLeaderboard()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
        // Season 0 is sent when no brawl or season is cached.
        int season = (brawl != null && brawl.season != null) ? (brawl.season.ID) : 0;
		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, menu => menu.Setup(null, "brawl", season));
	}

	public void ShowLeaderboard(string state)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
        int season = (brawl != null && brawl.season != null) ? (brawl.season.ID) : 0;
		// Same as the overload above but with the caller's leaderboard state instead of "brawl".
		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, 
			menu => menu.Setup(null, state, season));
	}

	public void ShowSeasonRewards()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// Plays the button sound even when the popup is then skipped or deferred.
		ShowSeasonRewardsInternal();
	}

	public void ButtonOpenToolTipTrophy()
	{
		toolTipTrophies.gameObject.SetActive(true);
	}

	public void ButtonOpenToolTipTournament()
	{
		toolTipTourny.gameObject.SetActive(true);
	}

	public void ButtonOpenToolTipArenaChest()
	{
		toolTipArenaChest.gameObject.SetActive(true);
	}

	void Update()
	{
		UpdateChestTimer(Time.deltaTime);

		// Refresh if it's been a while since the last refresh and we aren't in a tournament end state.
		if (subMenuTournamentEnd.gameObject.activeInHierarchy == false && !refreshing && DBTimeHelper.GetCurrentDBTimestamp() >= nextRefresh)
		{
			// Set before the request; SetupWithBrawl clears it, including for a null brawl.
			refreshing = true;

            Singleton<BrawlManager>.Instance.GetBrawl((brawl) =>
            {
                OnSetupWithBrawl(brawl, false);
            }, useCache: false);
			// Re-arms the bonus banner pass below for the refreshed reward rows.
			hasZoopedRewards = false;
		}

		// Runs once per arming, on the first frame mainWindow has no zoom running; during Big
		// Brawl each currency reward shows its bonus banner, zoomed in when the last setup was
		// animated.
		if (hasZoopedRewards == false && ZoopAnimation.CheckForZoop(mainWindow.gameObject) == false)
		{
			hasZoopedRewards = true;
            if (CachedBrawl != null && CachedBrawl.season != null && CachedBrawl.season.BigBrawlIsActive())
			{
				// Zoop finished, see if a reward can be shown
				listItem_PvpMainHorizontalReward[] items = currentRewardsParent.GetComponentsInChildren<listItem_PvpMainHorizontalReward>();
                for (int i = 0; i < items.Length; ++i)
                {
					if (items[i].m_RewardCategory == (int)ItemCategory.Currency)
					{
						if (needsToAnimate)
						{
							// Start zoop animation funcall here
							ZoopAnimation.StartZoop(items[i].m_BonusRewardsBanner, true, null);
						}
						else
						{
							items[i].m_BonusRewardsBanner.SetActive(true);
						}
					}
				}
			}
		}
	}

	private void UpdateChestTimer(float deltaTime)
	{
		// While time remains the countdown shows, in whole seconds, in both the menu and the
		// gauntlet info submenu.
		if (chestSecondsRemaining > 0)
		{
			chestNextResetGo.SetActive(true);
			chestSecondsRemaining -= deltaTime;
            string timerString = TimeStringConverter.SecToString((int)chestSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			chestNextResetText.text = timerString;
            submenuGauntletInfo.m_ResetTimerText.text = timerString;

        }
        else
		{
			// At or below zero every frame hides the timer, sets the user's daily kills to 0 and
			// shows 0/1 with an empty bar.
			chestNextResetGo.SetActive(false);
			BlitzHelper.currentUser.pvpDailyKills = 0;
			progressBarText.text = string.Format("{0}/{1}", 0, 1);
			progressBar.m_FillAmount = 0;
			chestNextResetText.text = Core.Str.EMPTY;
			submenuGauntletInfo.m_ResetTimerText.text = Core.Str.EMPTY;
		}
	}


	void OnPlayerAvatarClicked()
	{
		VillageManager.Instance.OpenPlayerProfile(BlitzHelper.currentUser.ID);
	}

    bool CanShowSeasonRewardsForStartWeek()
    {
        if (CachedBrawl != null && CachedBrawl.season != null)
        {
            // True only during the season's start week while the start-week pref for that season
            // ID is still 0.
            return (
                CachedBrawl.week == CachedBrawl.season.StartWeek
                && BlitzPlayerPrefs.GetInt(SEASON_START_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 0) == 0
            );
        }
        return false;
    }

	bool CanShowSeasonRewardsForEndWeek()
	{
		if (CachedBrawl != null && CachedBrawl.season != null)
		{
			// True while Big Brawl is active and the end-week pref for that season ID is still 0.
			return CachedBrawl.season.BigBrawlIsActive() && BlitzPlayerPrefs.GetInt(SEASON_END_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 0) == 0;
		}
		return false;
	}

    void MarkSeasonRewardsSeenForStartWeek()
    {
        if (CachedBrawl != null && CachedBrawl.season != null)
        {
            BlitzPlayerPrefs.SetInt(SEASON_START_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 1);
        } 
    }

	void MarkSeasonRewardsSeenForEndWeek()
	{
		if (CachedBrawl != null && CachedBrawl.season != null)
		{
			BlitzPlayerPrefs.SetInt(SEASON_END_WEEK_REWARDS_PREF_KEY + CachedBrawl.season.ID, 1);
		}
	}

	void ShowSeasonRewardsInternal()
	{
		// Let the tutorial complete first - so that we don't show more than one popup at a time
		if (IntroTutorialManager.isTutorial)
		{
			Debug.Log("Not showing season rewards menu because we are in the tutorial");
			return;
		}

		// While the cached brawl has not ended, the rewards menu is instantiated once under its
		// parent, set up with this menu and reused on later opens.
		if (CachedBrawl != null && CachedBrawl.end > DBTimeHelper.GetCurrentDBTimestamp())
		{
			if (m_PvpSeasonRewardsMenu == null)
			{
				GameObject seasonRewardMenu = GameObject.Instantiate(m_PvpSeasonRewardMenuPrefab, m_PvpSeasonRewardMenuParent, false);
				m_PvpSeasonRewardsMenu = seasonRewardMenu.GetComponent<submenu_PvpSeasonRewards>();
				m_PvpSeasonRewardsMenu.Setup(this);
			}

			m_PvpSeasonRewardsMenu.OpenMenu();
		}
		else
		{
			// Delay the pop up a bit
			StartCoroutine(ShowSeasonRewardsCoroutine());
		}
	}

	/// <summary>
	/// Waits one frame only when no brawl is cached or its end has passed, then calls
	/// ShowSeasonRewardsInternal again.
	/// </summary>
	IEnumerator ShowSeasonRewardsCoroutine()
	{
		if (CachedBrawl == null || CachedBrawl.end < DBTimeHelper.GetCurrentDBTimestamp())
		{
			yield return null;
		}
		ShowSeasonRewardsInternal();
	}
}
