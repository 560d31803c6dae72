/*
 * Runs the post-battle victory screen: it builds reward rows, plays the reveal animation and fills
 * the player level bar. Setup reads the server response, BattleInitData and BattleOverData. From
 * these it picks which navigation buttons show, places a reward chest in the world, creates list
 * items for unit XP, player XP, hero shards, items, notes, pets and currency, and then hides the
 * panel. Update waits for the chest to be opened by a click (or for a battle without rewards) and
 * counts down a short delay before starting DoAnimSequence once. When the item reveal ends, it
 * raises XPFXTimer. From then on Update drives XPFXLanded and XPGainedFX frame by frame to animate
 * the level bar.
 */
using Core.UI;
using DarkTonic.MasterAudio;
using DB;
using DG.Tweening;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class RewardSequencePVE : MonoBehaviour
{
	[SerializeField]
	private GameObject tutorialGlowVillage;

	[SerializeField]
	private GameObject tutorialGlowWorld;

	[SerializeField]
	private GameObject SkipButton;

	[SerializeField]
	private Transform m_UnitRewardArea;

	[SerializeField]
	private Transform m_ItemRewardArea;

	[SerializeField]
	private Button m_ReplayButton;

	[SerializeField]
	private Button m_WorldMapButon;

	[SerializeField]
	private Button m_NextButton;

	[SerializeField]
	private Button m_VillageButton;

	[SerializeField]
	private SkeletonGraphic m_VictorySpine;

	[SerializeField]
	private SkeletonGraphic m_TrumpetLeftSpine;

	[SerializeField]
	private SkeletonGraphic m_TrumpetRightSpine;

	[SerializeField]
	private submenu_SummonerProgressionTracker m_ProgressionEventTrackerPrefab;

	[SerializeField]
	private RectTransform m_ProgressionEventTrackerLocator;

	[SerializeField]
	private UILayout m_rect;

	[SerializeField]
	private RectTransform m_RectMain;

	/// <summary>
	/// RectTransforms of the hero shard items. RewardListItemAnimate animates these together first,
	/// then leaves them out of the item-by-item pass.
	/// </summary>
	private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();

	/// <summary>
	/// Friendship number labels that Setup creates hidden, one for each rewarded unit whose class
	/// gained friendship.
	/// </summary>
	private List<RectTransform> m_UnitFriendRewards = new List<RectTransform>();

	/// <summary>
	/// Seconds between opening the chest and starting DoAnimSequence. A click that misses the chest
	/// halves it, for example 0.7 becomes 0.35.
	/// </summary>
	private float m_RewardsTimer = 0.7f;

	/// <summary>
	/// Reward slots shown in the item row. Slots past this are still counted but get no list item,
	/// and Setup logs an error.
	/// </summary>
	private static readonly int MAX_ITEM_REWARDS = 6;

	private GameObject mChestInstance;

	public GameObject mPrefabFXItemReward;

	public GameObject mPrefabFXHeroPieceReward;

	public GameObject mPrefabFXHeroPieceRewardIn;

	public GameObject mPrefabFXNumberCount;

	public Text mPrefabTxtFriendship;

	public GameObject m_ChestPrefab;

	public GameObject m_EventChestPrefab;

	public Image m_BGCover;

	/// <summary>
	/// Off-screen start position of the main panel. Setup places the panel here, and DoAnimSequence
	/// moves it to m_RectMainP2.
	/// </summary>
	public Vector2 m_RectMainP1 = new Vector2(3f, 900f);

	public Vector2 m_RectMainP2 = new Vector2(3f, 45f);

	private float m_RectMainInTime = 0.4f;

	/// <summary>
	/// Set by the first accepted click in OpenChest and never cleared, so Update's timers run every
	/// frame after that.
	/// </summary>
	private bool mOpened;

	/// <summary>
	/// Keeps Update from starting DoAnimSequence more than once.
	/// </summary>
	private bool animStarted;

	/// <summary>
	/// Set when the response carries no curAdded. It lets Update run the sequence without waiting
	/// for a chest click.
	/// </summary>
	private bool noRewards;

	private BattleManager mManager;

	private int userXPShown;

	/// <summary>
	/// Sum of every entry in the response's userExpAdded; 0 means no player XP icon and no level
	/// bar animation.
	/// </summary>
	private int userXPTarget;

	private int friendshipShown;

	private int friendshipTarget;

	/// <summary>
	/// Cover colour captured in Setup before its alpha is zeroed. DoAnimSequence fades back to it
	/// after the white flash.
	/// </summary>
	private Color m_BGCoverOrigColor = default(Color);

	/// <summary>
	/// Set by the skip button. Waits in AnimUnitXP and RewardListItemAnimate that haven't started
	/// yet drop to 0.01 seconds.
	/// </summary>
	private bool skipRewardSequence;

	/// <summary>
	/// True while the loot token tutorial runs; OpenChest ignores clicks during that time.
	/// </summary>
	private bool doingLootTokenTutorial;

	/// <summary>
	/// Starts at -1 and is written only when Setup finds a battle that follows the current one.
	/// </summary>
	private int nextZoneIndex = -1;

	private int nextBattleIndex = -1;

	private BattleDB.BattleZone nextZone;

	private BattleDB.BattleDBItem nextBattle;

	private List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();

	private List<listItem_HeroPiece> m_RewardHeroPieces = new List<listItem_HeroPiece>();

	private List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();

	private List<listItem_GenericItem> m_RewardPets = new List<listItem_GenericItem>();

	/// <summary>
	/// The last progression tracker created by SetupBountyRewards. DoAnimSequence shows it at the
	/// end.
	/// </summary>
	private submenu_SummonerProgressionTracker m_ProgressionEventTracker;

	public AnimationCurve m_AnimationCurve = new AnimationCurve();

	public QuickLootStaminaBox KitsuneBox;

	public GameObject OutOfKitsuneMessage;

	public SkeletonGraphic m_FXXPBarFlash;

	public Text m_PlayerProfileName;

	public Text m_PlayerProfileLevel;

	public Text m_PlayerProfileXP;

	public SpriteSwapper m_PlayerProfileImage;

	public Image m_PlayerLevelProgressBar;

	public SkeletonGraphic m_FXXPZinger;

	/// <summary>
	/// Player XP list item. The XP flash effect is spawned as its child.
	/// </summary>
	private listItem_GenericItem XPItemRef;

	private bool m_EarnedPlayerXPReward;

	/// <summary>
	/// Seconds after XPFXTimer is raised before Update calls XPFXLanded.
	/// </summary>
	private float m_XPDelay = 0.8f;

	/// <summary>
	/// Progress of the current bar fill, from 0 to 1. It advances by Time.deltaTime, so one fill
	/// pass takes about a second.
	/// </summary>
	private float m_Timer;

	private float m_FXTimer;

	private float m_CurrentValue;

	/// <summary>
	/// While true, Update calls XPGainedFX every frame; it is a flag, not a running coroutine.
	/// </summary>
	private bool XPFXCouroutine;

	private bool XPFXTimer;

	/// <summary>
	/// True once the bar has reached the end of the old level and restarted from empty for the
	/// second pass.
	/// </summary>
	private bool XPRollOver;

	private bool LevelGained;

	/// <summary>
	/// Amount by which the bar's anchorMax.x grows during the current fill pass.
	/// </summary>
	private float inbetweenValue;

	/// <summary>
	/// Pause between the last item reveal and the player XP flash.
	/// </summary>
	public float m_XPSequenceStartDelay;

	public ParticleSystem m_ConfettiRight;

	public ParticleSystem m_ConfettiLeft;

	public menu_BattleOptions m_BattleUI;

	public GraphicRaycaster m_GraphicBlocker;

	/// <summary>
	/// Builds the whole screen for one victory. Only m_HeroPieceRewardsItems is cleared here; the
	/// other reward lists are emptied in OnDestroy. The method turns the game object on near the
	/// end, which lets Update begin polling for the chest click.
	/// </summary>
	public void Setup(ServerObjects.ServerObj_Response respObj)
	{
		mManager = UnityEngine.Object.FindObjectOfType<BattleManager>();
		m_HeroPieceRewardsItems.Clear();
		tutorialGlowVillage.SetActive(value: false);
		tutorialGlowWorld.SetActive(value: false);
		nextZone = null;
		nextBattle = null;
		m_NextButton.gameObject.SetActive(value: false);
		// battleIndex is never reset per zone, so it counts battles across all zones in
		// enumeration order. If zone 0 holds three battles, the second battle of zone 1 gets index
		// 4.
		int zoneIndex = 0;
		int battleIndex = 0;
		BattleDB.BattleDBItem battleDBItem = BattleDB.s_Battles[BattleInitData.GetBattleID()];
		foreach (BattleDB.BattleZone value in BattleDB.GetAllBattleZones().Values)
		{
			foreach (BattleDB.BattleDBItem battlesInZone in BattleDB.GetBattlesInZone(value.ID, BattleInitData.difficulty))
			{
				// A battle counts as next when its needKey equals this battle's winKey. break
				// leaves only the inner loop, so a match in a later zone overwrites an earlier
				// one.
				if (battleDBItem.winKey == battlesInZone.needKey)
				{
					nextZone = value;
					nextBattle = battlesInZone;
					nextZoneIndex = zoneIndex;
					nextBattleIndex = battleIndex;
					m_NextButton.gameObject.SetActive(value: true);
					break;
				}
				battleIndex++;
			}
			zoneIndex++;
		}
		// The blocks below set button visibility in sequence, and later blocks override earlier
		// ones. For example, a tutorial battle with an ID of 0 or less ends with only the village
		// button still shown.
		if (BattleInitData.gameMode == GameMode.ChallangeEvent)
		{
			m_WorldMapButon.gameObject.SetActive(value: false);
			m_ReplayButton.gameObject.SetActive(value: false);
			m_VillageButton.gameObject.SetActive(value: false);
			m_NextButton.gameObject.SetActive(value: true);
		}
		else if (BattleInitData.GetBattleID() > 0 && BattleDB.BattleIsLastInZone(BattleInitData.GetBattleID()))
		{
			m_WorldMapButon.gameObject.SetActive(value: true);
			m_ReplayButton.gameObject.SetActive(value: false);
			m_VillageButton.gameObject.SetActive(value: false);
			m_NextButton.gameObject.SetActive(value: false);
		}
		if (BattleManager.Instance().isTutorialBattle)
		{
			tutorialGlowVillage.SetActive(value: true);
			m_VillageButton.gameObject.SetActive(value: true);
			m_ReplayButton.gameObject.SetActive(value: false);
			m_NextButton.gameObject.SetActive(value: false);
			m_WorldMapButon.gameObject.SetActive(value: false);
		}
		// Battles with an ID of 0 or less, and PVP battles, lose the world map, replay and next
		// buttons, and keep the village button as earlier set.
		if (BattleInitData.GetBattleID() <= 0 || BattleInitData.pvpID > 0)
		{
			m_WorldMapButon.gameObject.SetActive(value: false);
			m_ReplayButton.gameObject.SetActive(value: false);
			m_NextButton.gameObject.SetActive(value: false);
		}
		else if (BattleInitData.GetBattleID() == 105 || BattleInitData.GetBattleID() == 106 || BattleInitData.GetBattleID() == 107)
		{
			// Only the first clear of battles 105–107 is forced to show the glowing village button
			// alone.
			if (!BattleInitData.battleHasBeenBeatenBefore)
			{
				m_VillageButton.gameObject.SetActive(value: true);
				tutorialGlowVillage.SetActive(value: true);
				m_WorldMapButon.gameObject.SetActive(value: false);
				m_ReplayButton.gameObject.SetActive(value: false);
				m_NextButton.gameObject.SetActive(value: false);
			}
		}
		else if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, BattleDB.GetBattleStaminaCost(BattleInitData.GetBattleID())))
		{
			m_ReplayButton.interactable = false;
		}
		// A non-null curAdded puts a chest in the world. A null one sets noRewards, and Update
		// then starts the sequence without waiting for a click.
		if (respObj.curAdded != null)
		{
			if (KitsuneBox != null && BattleInitData.battleHasBeenBeatenBefore)
			{
				KitsuneBox.gameObject.SetActive(value: true);
			}
			if (OutOfKitsuneMessage != null)
			{
				OutOfKitsuneMessage.SetActive(value: false);
			}
			if (mManager != null)
			{
				if (BattleInitData.pvpID <= 0)
				{
					// The event chest prefab is used on a first clear, and the regular chest on a
					// repeat.
					mChestInstance = ((!BattleInitData.battleHasBeenBeatenBefore) ? UnityEngine.Object.Instantiate(m_EventChestPrefab) : UnityEngine.Object.Instantiate(m_ChestPrefab));
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear");
				}
				// The chest sits at the current enemy controller's position. Its rotation looks
				// along the camera's reversed forward, so it faces the camera.
				mChestInstance.transform.position = mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
				mChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
			}
		}
		else
		{
			noRewards = true;
			if (OutOfKitsuneMessage != null)
			{
				OutOfKitsuneMessage.SetActive(value: true);
			}
		}
		userXPTarget = 0;
		// For example, userExpAdded of [20, 15] gives a userXPTarget of 35.
		if (respObj.userExpAdded != null)
		{
			for (int i = 0; i < respObj.userExpAdded.Length; i++)
			{
				userXPTarget += respObj.userExpAdded[i];
			}
		}
		// This sums friendship per class ID across all inner entries. totalFriendship holds the grand total
		// over all classes.
		Dictionary<int, int> friendshipByClass = new Dictionary<int, int>();
		int totalFriendship = 0;
		if (BattleOverData.classFriendshipGained != null)
		{
			foreach (int key in BattleOverData.classFriendshipGained.Keys)
			{
				foreach (int key2 in BattleOverData.classFriendshipGained[key].Keys)
				{
					totalFriendship += BattleOverData.classFriendshipGained[key][key2];
					if (!friendshipByClass.ContainsKey(key))
					{
						friendshipByClass.Add(key, BattleOverData.classFriendshipGained[key][key2]);
					}
					else
					{
						friendshipByClass[key] += BattleOverData.classFriendshipGained[key][key2];
					}
				}
			}
		}
		friendshipTarget = totalFriendship;
		// An empty dictionary lets the loop below add zero-XP rows.
		if (BattleOverData.unitExpGained == null)
		{
			BattleOverData.unitExpGained = new Dictionary<int, int>();
		}
		foreach (Character hero in BattleInitData.heroes)
		{
			// Every owned hero in the battle gets a row, with 0 XP if it gained none. Heroes
			// missing from the user's units are left out.
			if (!BattleOverData.unitExpGained.ContainsKey(hero.unitID) && BlitzHelper.currentUser.units.ContainsKey(hero.unitID))
			{
				BattleOverData.unitExpGained.Add(hero.unitID, 0);
			}
		}
		foreach (int unitID in BattleOverData.unitExpGained.Keys)
		{
			// xpMultiplier stays 0 when the server sent no multiplier for this unit, and that 0 is
			// passed to the list item.
			float xpMultiplier = 0f;
			if (respObj.xpMultipliersApplied != null && respObj.xpMultipliersApplied.TryGetValue(unitID, out xpMultiplier))
			{
				Singleton<AnalyticsManager>.Instance.DieHeroXPApplied(BlitzHelper.currentUser.units[unitID], BattleOverData.unitExpGained[unitID], xpMultiplier, BattleOverData.battleID);
			}
			// Each row gets the unit's displayExp, the XP gained and the multiplier.
			listItem_RewardUnit listItem_RewardUnit = listItem_RewardUnit.Instantiate(BlitzHelper.currentUser.units[unitID], BlitzHelper.currentUser.units[unitID].displayExp, BattleOverData.unitExpGained[unitID], xpMultiplier);
			m_RewardUnits.Add(listItem_RewardUnit);
			listItem_RewardUnit.transform.SetParent(m_UnitRewardArea, worldPositionStays: false);
			// The label is parented to this object at the unit row's position and stays hidden. It
			// shows the class total, so two units of the same class show the same number.
			if (friendshipByClass.ContainsKey(BlitzHelper.currentUser.units[unitID].classID))
			{
				Text text = UnityEngine.Object.Instantiate(mPrefabTxtFriendship);
				text.transform.SetParent(base.transform, worldPositionStays: false);
				text.name = "txtEffect";
				text.text = string.Empty + friendshipByClass[BlitzHelper.currentUser.units[unitID].classID];
				text.transform.localScale = new Vector3(1f, 1f, 1f);
				text.GetComponent<RectTransform>().position = listItem_RewardUnit.transform.position;
				text.gameObject.SetActive(value: false);
				m_UnitFriendRewards.Add(text.GetComponent<RectTransform>());
			}
		}
		int rewardSlotCount = 0;
		// rewardSlotCount counts every reward slot, including ones not shown. The player XP icon takes the
		// first slot when any XP was gained.
		if (rewardSlotCount <= MAX_ITEM_REWARDS && userXPTarget > 0)
		{
			rewardSlotCount++;
			new GSItem().category = 19;
			// The XP icon shows userXPTarget as its amount.
			XPItemRef = listItem_GenericItem.InstantiateWithSprite("UI_Ico_XP_Icon", showBackground: true, useAlternateBG: false, userXPTarget);
			XPItemRef.GetComponent<TooltipButton>().SetCustomTooltip(GSStaticData<GSTooltip>.ByID("ListItem_PlayerXP"));
			m_RewardItems.Add(XPItemRef);
			XPItemRef.transform.SetParent(m_ItemRewardArea, worldPositionStays: false);
			m_EarnedPlayerXPReward = true;
		}
		if (BattleOverData.itemsGained != null)
		{
			// Hero shards are placed first so they lead the row. The second loop
			// adds every other category, so each item is placed exactly once.
			foreach (int itemID in BattleOverData.itemsGained.Keys)
			{
				GSItem item = ItemDB.GetItem(itemID);
				if (item.category != (int)ItemCategory.HeroPiece)
				{
					continue;
				}
				// Slots are counted even when no list item is created. With the XP icon in slot 1,
				// at most five items appear, and the sixth and seventh reach counts 7 and 8 and
				// are skipped.
				rewardSlotCount++;
				if (rewardSlotCount <= MAX_ITEM_REWARDS)
				{
					GSCharacter character = GSCharacter.ByTokenID(item.ID);
					listItem_HeroPiece listItem_HeroPiece = listItem_HeroPiece.Instantiate(character, BattleOverData.itemsGained[itemID]);
					m_RewardHeroPieces.Add(listItem_HeroPiece);
					m_HeroPieceRewardsItems.Add(listItem_HeroPiece.GetComponent<RectTransform>());
					listItem_HeroPiece.transform.SetParent(m_ItemRewardArea, worldPositionStays: false);
				}
			}
			foreach (int itemID in BattleOverData.itemsGained.Keys)
			{
				GSItem item = ItemDB.GetItem(itemID);
				if (item.category == (int)ItemCategory.HeroPiece)
				{
					continue;
				}
				rewardSlotCount++;
				if (rewardSlotCount <= MAX_ITEM_REWARDS)
				{
					listItem_GenericItem listItem_GenericItem = listItem_GenericItem.InstantiateAsItem(itemID, BattleOverData.itemsGained[itemID], showBackground: true, useAlternateBG: false, BattleOverData.GetBonusItemAmount(itemID));
					m_RewardItems.Add(listItem_GenericItem);
					listItem_GenericItem.transform.SetParent(m_ItemRewardArea, worldPositionStays: false);
				}
			}
		}
		// Trackers and note items added by these two calls don't advance rewardSlotCount.
		SetupBountyRewards(respObj);
		SetUpInvasionRewards(respObj);
		if (BattleOverData.petsAdded != null)
		{
			foreach (Pet item3 in BattleOverData.petsAdded)
			{
				rewardSlotCount++;
				if (rewardSlotCount <= MAX_ITEM_REWARDS)
				{
					listItem_GenericItem petItem = listItem_GenericItem.InstantiateAsPet(item3);
					petItem.transform.SetParent(m_ItemRewardArea, worldPositionStays: false);
					m_RewardPets.Add(petItem);
				}
			}
		}
		// Currency items are kept in no list; they exist only as children of m_ItemRewardArea.
		if (BattleOverData.currencyGained != null)
		{
			for (int j = 0; j < BattleOverData.currencyGained.Length; j++)
			{
				rewardSlotCount++;
				if (rewardSlotCount <= MAX_ITEM_REWARDS)
				{
					int currencyType = BattleOverData.currencyGained[j].currencyType;
					listItem_GenericItem currencyItem = listItem_GenericItem.InstantiateAsCurrency(currencyType, BattleOverData.currencyGained[j].amount, showBackground: true, showCurrencyAmount: true, useAlternateBG: false, BattleOverData.GetBonusCurrencyAmount(currencyType));
					currencyItem.transform.SetParent(m_ItemRewardArea, worldPositionStays: false);
				}
			}
		}
		// This is only logged, because the extra rewards were already skipped above.
		if (rewardSlotCount > MAX_ITEM_REWARDS)
		{
			Debug.LogError(string.Format("RewardsSequencePVE.Setup: Trying to display {0} item rewards, max is {1}", rewardSlotCount, MAX_ITEM_REWARDS));
		}
		m_BGCoverOrigColor = m_BGCover.color;
		m_BGCover.color = new Color(m_BGCover.color.r, m_BGCover.color.g, m_BGCover.color.b, 0f);
		m_RectMain.anchoredPosition = m_RectMainP1;
		m_VictorySpine.gameObject.SetActive(value: false);
		m_TrumpetLeftSpine.gameObject.SetActive(value: false);
		m_TrumpetRightSpine.gameObject.SetActive(value: false);
		// Every item row child with a UITintable starts fully transparent before the reveal;
		// children without one are left as they are.
		foreach (Transform item4 in m_ItemRewardArea)
		{
			UITintable component = item4.GetComponent<UITintable>();
			if (!(component == null))
			{
				component.SetAlpha(0f);
			}
		}
		base.gameObject.SetActive(value: true);
		// The player panel starts from the level, fraction and text saved in PlayerPrefs before
		// the battle, falling back to current values. XPGainedFX later animates from these saved
		// values to the post-battle ones.
		if (m_EarnedPlayerXPReward)
		{
			m_PlayerProfileName.text = BlitzHelper.currentUser.GetUsername();
			m_PlayerProfileLevel.text = LocUtil.Localize("Text_LVL_Abreviated", PlayerPrefs.GetInt(AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel()));
			Vector2 anchorMax = m_PlayerLevelProgressBar.rectTransform.anchorMax;
			anchorMax.x = PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel());
			m_PlayerLevelProgressBar.rectTransform.anchorMax = anchorMax;
			m_PlayerProfileXP.text = PlayerPrefs.GetString(AccountLevelDB.S_PlayerTextToLevelBeforeBattle, AccountLevelDB.GetExpTextToNextLevel());
			Util.SetPlayerAvatarSprite(m_PlayerProfileImage);
			m_PlayerLevelProgressBar.GetComponent<UITintable>().SetTint(ColorConstants.FromHex("#562EA4FF"));
		}
		else
		{
			// Hides the parent of the name text, which holds the player profile block.
			m_PlayerProfileName.transform.parent.gameObject.SetActive(value: false);
		}
		CheckLootTokenTutorial();
	}

	/// <summary>
	/// When the conditional check for the loot token tutorial passes, this blocks chest clicks
	/// until LootTokenTutorial sees the tutorial end.
	/// </summary>
	private void CheckLootTokenTutorial()
	{
		if (IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.LOOT_TOKEN))
		{
			doingLootTokenTutorial = true;
			StartCoroutine(LootTokenTutorial());
		}
	}

	/// <summary>
	/// Checks IntroTutorialManager.isTutorial once per frame and clears the flag when it turns
	/// false.
	/// </summary>
	private IEnumerator LootTokenTutorial()
	{
		while (IntroTutorialManager.isTutorial)
		{
			yield return null;
		}
		doingLootTokenTutorial = false;
	}

	/// <summary>
	/// Each progression event key that resolves to a ProgressionEvent gets a tracker under the
	/// locator, initialized and hidden at once. The field keeps only the last one created, and only
	/// that one is shown later.
	/// </summary>
	private void SetupBountyRewards(ServerObjects.ServerObj_Response respObj)
	{
		if (respObj.allProgressionEventProgress == null)
		{
			return;
		}
		foreach (string key in respObj.allProgressionEventProgress.Keys)
		{
			ProgressionEvent item = GSSchedule.GetSchedulableByItem<ProgressionEvent>(key);
			if (item != null)
			{
				m_ProgressionEventTracker = UnityEngine.Object.Instantiate(m_ProgressionEventTrackerPrefab);
				m_ProgressionEventTracker.transform.SetParent(m_ProgressionEventTrackerLocator, worldPositionStays: false);
				m_ProgressionEventTracker.transform.localPosition = Vector3.zero;
				m_ProgressionEventTracker.Initialize(item);
				m_ProgressionEventTracker.HideImmediate();
			}
		}
	}

	/// <summary>
	/// Picks one of the notes that share this ID at random; the integer Random.Range leaves out its
	/// upper bound, so the index runs from 0 to Count-1.
	/// </summary>
	private GSInvasionEventNotes GetNote(string noteID)
	{
		List<GSInvasionEventNotes> source = GSInvasionEventNotes.ByNoteId(noteID);
		return source[UnityEngine.Random.Range(0, source.Count)];
	}

	/// <summary>
	/// Does nothing when quick loot stamina is exactly 0 or no invasion progress arrived. For each
	/// event whose phase isn't complete and whose schedule entry resolves, it chooses at most one
	/// special note. Priority runs from same battle, to same zone, to difficulty change. Only when
	/// none applies does it use the event's regular notes.
	/// </summary>
	private void SetUpInvasionRewards(ServerObjects.ServerObj_Response resp)
	{
		if (Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() == 0f)
		{
			return;
		}
		if (resp.eventProgress == null || resp.eventProgress.invasionEventProgress == null || resp.eventProgress.invasionEventProgress.Count == 0)
		{
			return;
		}
		GSInvasionEventNotes shownNote = null;
		for (int i = 0; i < resp.eventProgress.invasionEventProgress.Count; i++)
		{
			InvasionEventProgress invasionEventProgress = resp.eventProgress.invasionEventProgress[i];
			if (invasionEventProgress.IsPhaseComplete())
			{
				continue;
			}
			InvasionEvent invasionEvent = GSSchedule.GetSchedulableByItem<InvasionEvent>(invasionEventProgress.event_id);
			if (invasionEvent == null)
			{
				continue;
			}
			List<GSInvasionEventNotes> list = new List<GSInvasionEventNotes>();
			string specialNoteID = null;
			if (invasionEventProgress.same_battle && !Core.Str.IsEmpty(invasionEvent.firstBattleNoteID))
			{
				specialNoteID = invasionEvent.firstBattleNoteID;
			}
			else if (invasionEventProgress.same_zone && !Core.Str.IsEmpty(invasionEvent.closeNoteID))
			{
				specialNoteID = invasionEvent.closeNoteID;
			}
			else if ((invasionEventProgress.to_easy && !Core.Str.IsEmpty(invasionEvent.toEasyNoteID)) || (invasionEventProgress.to_hard && !Core.Str.IsEmpty(invasionEvent.toHardNoteID)))
			{
				if (invasionEventProgress.to_easy && invasionEventProgress.to_hard && !Core.Str.IsEmpty(invasionEvent.splitDifficultyNoteID))
				{
					specialNoteID = invasionEvent.splitDifficultyNoteID;
				}
				else if (invasionEventProgress.to_easy && !Core.Str.IsEmpty(invasionEvent.toEasyNoteID))
				{
					specialNoteID = invasionEvent.toEasyNoteID;
				}
				else if (invasionEventProgress.to_hard && !Core.Str.IsEmpty(invasionEvent.toHardNoteID))
				{
					specialNoteID = invasionEvent.toHardNoteID;
				}
			}
			else if (invasionEventProgress.notes != null)
			{
				for (int j = 0; j < invasionEventProgress.notes.Length; j++)
				{
					list.Add(GetNote(invasionEventProgress.notes[j]));
				}
			}
			if (!Core.Str.IsEmpty(specialNoteID))
			{
				list.Add(GetNote(specialNoteID));
			}
			// At most one popup per call. It opens the last note of the first event that hasn't
			// set its "ShownFirstNote" key, and the key is written first so it never reopens.
			if (shownNote == null && list.Count > 0)
			{
				string shownFirstNoteKey = Core.Str.Build("ShownFirstNote", invasionEventProgress.event_id);
				if (!BlitzPlayerPrefs.HasKey(shownFirstNoteKey))
				{
					BlitzPlayerPrefs.SetInt(shownFirstNoteKey, 1);
					shownNote = list[list.Count - 1];
					BattleUIManager.Instance().OpenNote(shownNote, invasionEvent);
				}
			}
			// Every chosen note also becomes an item in the reward row.
			for (int k = 0; k < list.Count; k++)
			{
				listItem_NoteItem listItem_NoteItem = listItem_NoteItem.Instantiate(list[k], invasionEvent);
				m_RewardItems.Add(listItem_NoteItem);
				listItem_NoteItem.transform.SetParent(m_ItemRewardArea, worldPositionStays: false);
			}
		}
	}

	/// <summary>
	/// Differs from ButtonMap only by setting returnToVillageHome before EnterVillage.
	/// </summary>
	public void ButtonVillage()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		BattleInitData.returnToVillageHome = true;
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	/// <summary>
	/// The flag affects only waits that haven't started yet; m_XPSequenceStartDelay and the 0.8
	/// second flash wait are never shortened.
	/// </summary>
	public void ButtonSkipRewardSequence()
	{
		if (SkipButton != null)
		{
			UnityEngine.Object.Destroy(SkipButton);
		}
		skipRewardSequence = true;
	}

	public void ButtonMap()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	/// <summary>
	/// Waits a single frame and does nothing else.
	/// </summary>
	private IEnumerator AnimPlayerFriendship()
	{
		yield return null;
	}

	/// <summary>
	/// Runs the character XP count sound over the unit bars. It starts every row's animation at
	/// once, waits RewardXPBar.BASE_ANIMATION_DURATION (0.01 seconds when skipping) and then stops
	/// the sound, logging an error instead if PlaySound returned null.
	/// </summary>
	private IEnumerator AnimUnitXP()
	{
		string soundName = "ui_victorypanel_characterxp_count_loop";
		PlaySoundResult soundRes = Singleton<AudioManager>.Instance.PlaySound(soundName, 0f, false);
		foreach (Transform item in m_UnitRewardArea)
		{
			// Assumes each child of m_UnitRewardArea carries a listItem_RewardUnit.
			item.GetComponent<listItem_RewardUnit>().StartAnim();
		}
		if (!skipRewardSequence)
		{
			yield return new WaitForSeconds(RewardXPBar.BASE_ANIMATION_DURATION);
		}
		else
		{
			yield return new WaitForSeconds(0.01f);
		}
		if (soundRes != null)
		{
			Singleton<AudioManager>.Instance.StopSound(soundRes, 0.1f);
		}
		else
		{
			Debug.LogError(string.Format("RewardsSequnecePVE.AnimUnitXP: Null play sound result from sound id {0}.", soundName));
		}
	}

	/// <summary>
	/// Waits a single frame. The player bar is driven from Update through XPFXLanded and
	/// XPGainedFX.
	/// </summary>
	private IEnumerator AnimPlayerXP()
	{
		yield return null;
	}

	/// <summary>
	/// Runs once, started by Update. It flashes the cover white for 0.3 seconds, hides the battle
	/// UI, snaps the panel to m_RectMainP2 and fires confetti. It then restores the cover, shows
	/// the victory and trumpet Spine objects and plays each sub-sequence in order. Last, it shows
	/// the progression tracker and removes the skip button.
	/// </summary>
	private IEnumerator DoAnimSequence()
	{
		if (KitsuneBox != null && KitsuneBox.gameObject.activeSelf)
		{
			KitsuneBox.gameObject.SetActive(value: false);
		}
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_appear");
		m_BGCover.DOColor(Color.white, 0.3f);
		yield return new WaitForSeconds(0.3f);
		bool wait = true;
		m_BattleUI.gameObject.SetActive(value: false);
		// Even a zero-length tween reports completion through OnComplete. The loop below polls
		// each frame until that callback clears wait.
		m_RectMain.DOAnchorPos(m_RectMainP2, 0f).OnComplete(delegate
		{
			if (m_ConfettiRight != null)
			{
				m_ConfettiRight.gameObject.SetActive(value: true);
				m_ConfettiRight.Clear();
				// Clear and a restarting Simulate put the system back at its start, so Play
				// replays the burst from the beginning.
				m_ConfettiRight.Simulate(0f, withChildren: true, restart: true);
				m_ConfettiRight.Play();
			}
			if (m_ConfettiLeft != null)
			{
				m_ConfettiLeft.gameObject.SetActive(value: true);
				m_ConfettiLeft.Clear();
				m_ConfettiLeft.Simulate(0f, withChildren: true, restart: true);
				m_ConfettiLeft.Play();
			}
			wait = false;
		});
		while (wait)
		{
			yield return null;
		}
		m_BGCover.DOColor(m_BGCoverOrigColor, 0.5f);
		m_VictorySpine.gameObject.SetActive(value: true);
		m_TrumpetLeftSpine.gameObject.SetActive(value: true);
		m_TrumpetRightSpine.gameObject.SetActive(value: true);
		// Disabling this raycaster stops its canvas graphics from receiving clicks once the panel
		// is in place.
		m_GraphicBlocker.enabled = false;
		yield return StartCoroutine(AnimPlayerXP());
		yield return StartCoroutine(AnimPlayerFriendship());
		yield return StartCoroutine(AnimUnitXP());
		yield return StartCoroutine(RewardListItemAnimate());
		if (m_ProgressionEventTracker != null)
		{
			m_ProgressionEventTracker.Show(hideWhenComplete: false, submenu_SummonerProgressionTracker.DelayDuration.Immediate);
		}
		if (SkipButton != null)
		{
			UnityEngine.Object.Destroy(SkipButton);
		}
		yield return null;
	}

	/// <summary>
	/// Reveals the item row, then starts the player XP effect. All hero shards animate together
	/// behind one wait. Every other child then animates in turn, but the per-child wait also runs
	/// for shards. With 2 shards and 3 other items, five waits follow the first one.
	/// </summary>
	private IEnumerator RewardListItemAnimate()
	{
		if (m_HeroPieceRewardsItems != null && m_HeroPieceRewardsItems.Count > 0)
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
			for (int j = 0; j < m_HeroPieceRewardsItems.Count; j++)
			{
				listItem_HeroPiece.Animate(m_HeroPieceRewardsItems[j], m_AnimationCurve);
			}
		}
		if (!skipRewardSequence)
		{
			yield return new WaitForSeconds(listItem_HeroPiece.ANIMATION_WAIT_TIME);
		}
		else
		{
			yield return new WaitForSeconds(0.01f);
		}
		foreach (Transform childTransform in m_ItemRewardArea)
		{
			if (!m_HeroPieceRewardsItems.Contains(childTransform.GetComponent<RectTransform>()))
			{
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
				listItem_GenericItem.Animate(childTransform, m_AnimationCurve);
			}
			if (!skipRewardSequence)
			{
				yield return new WaitForSeconds(listItem_GenericItem.ANIMATION_WAIT_TIME);
			}
			else
			{
				yield return new WaitForSeconds(0.01f);
			}
		}
		yield return new WaitForSeconds(m_XPSequenceStartDelay);
		// After the flash and a 0.8 second pause, the zinger pops and XPFXTimer is raised; Update
		// picks it up for the bar fill.
		if (m_EarnedPlayerXPReward)
		{
			SkeletonGraphic flash = UnityEngine.Object.Instantiate(position: XPItemRef.transform.position, original: m_FXXPBarFlash, rotation: m_FXXPBarFlash.transform.rotation, parent: XPItemRef.transform);
			flash.gameObject.SetActive(value: true);
			yield return new WaitForSeconds(0.8f);
			ZoopAnimation.StartZoop(m_FXXPZinger.gameObject);
			XPFXTimer = true;
		}
		yield return null;
	}

	/// <summary>
	/// Stops both count loop sounds if the AudioManager still exists. Destroy is then called on the
	/// component references held in the reward lists, and on the chest instance.
	/// </summary>
	private void OnDestroy()
	{
		if (Singleton<AudioManager>.Instance != null)
		{
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_playerxp_count_loop", 0.1f);
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_characterxp_count_loop", 0.1f);
		}
		foreach (listItem_RewardUnit rewardUnit in m_RewardUnits)
		{
			UnityEngine.Object.Destroy(rewardUnit);
		}
		m_RewardUnits.Clear();
		foreach (listItem_HeroPiece rewardHeroPiece in m_RewardHeroPieces)
		{
			UnityEngine.Object.Destroy(rewardHeroPiece);
		}
		m_RewardHeroPieces.Clear();
		foreach (listItem_GenericItem rewardItem in m_RewardItems)
		{
			UnityEngine.Object.Destroy(rewardItem);
		}
		foreach (listItem_GenericItem rewardPet in m_RewardPets)
		{
			UnityEngine.Object.Destroy(rewardPet);
		}
		m_RewardItems.Clear();
		if (mChestInstance != null)
		{
			UnityEngine.Object.Destroy(mChestInstance);
		}
	}

	/// <summary>
	/// Returns whether the chest counts as opened. Mouse button 0 is polled while held, and nothing
	/// happens until then or during the loot token tutorial. The first press always opens it. A
	/// press inside the radius also plays the chest animation; any other press only halves
	/// m_RewardsTimer.
	/// </summary>
	private bool OpenChest()
	{
		if (mOpened || !Input.GetMouseButton(0) || doingLootTokenTutorial)
		{
			return mOpened;
		}
		mOpened = true;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open");
		if (mChestInstance != null)
		{
			SkinnedMeshRenderer componentInChildren = mChestInstance.GetComponentInChildren<SkinnedMeshRenderer>();
			Vector3 chestScreenCenter = Camera.main.WorldToScreenPoint(componentInChildren.bounds.center);
			// The radius is the on-screen distance from the chest centre to a point 1.5
			// bounds-extent lengths above it. If that point projects 120 px away, a press within
			// 120 px of the centre hits the chest.
			Vector3 clickRadiusPoint = Camera.main.WorldToScreenPoint(componentInChildren.bounds.center + 1.5f * componentInChildren.bounds.extents.magnitude * Vector3.up);
			// Comparing squared distances gives the same result as comparing distances, without a
			// square root.
			if (Core.Util.SqrDistance(Input.mousePosition, chestScreenCenter) < Core.Util.SqrDistance(clickRadiusPoint, chestScreenCenter))
			{
				Animator[] componentsInChildren = mChestInstance.GetComponentsInChildren<Animator>();
				foreach (Animator animator in componentsInChildren)
				{
					if (animator != null)
					{
						// Setting the "death" bool on every Animator under the chest plays its
						// opening.
						animator.SetBool("death", value: true);
					}
				}
				return true;
			}
		}
		m_RewardsTimer *= 0.5f;
		return true;
	}

	/// <summary>
	/// Nothing runs until the chest is open or there are no rewards. After that, the delay counts
	/// down to start DoAnimSequence. m_FXTimer is never reset, so the XP landing fires once, 0.8
	/// seconds after RewardListItemAnimate raises XPFXTimer.
	/// </summary>
	private void Update()
	{
		if (noRewards || OpenChest())
		{
			m_RewardsTimer -= Time.deltaTime;
			if (m_RewardsTimer <= 0f && !animStarted)
			{
				animStarted = true;
				StartCoroutine(DoAnimSequence());
			}
			if (XPFXTimer)
			{
				m_FXTimer += Time.deltaTime;
				if (m_FXTimer > m_XPDelay)
				{
					XPFXTimer = false;
					// A level was gained when the level saved before battle differs from the
					// current level.
					LevelGained = ((PlayerPrefs.GetInt(AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel()) != BlitzHelper.currentUser.GetLevel()) ? true : false);
					XPFXLanded();
				}
			}
			if (XPFXCouroutine)
			{
				XPGainedFX();
			}
		}
	}

	/// <summary>
	/// Starts one bar fill pass: it shows the flash, hides the XP text, tints the bar and turns on
	/// per-frame filling. With a level gained, the pass covers the rest of the old level, so a
	/// saved 0.7 gives 0.3. Without one, it covers the new fraction minus the saved one, so 0.55
	/// and 0.3 give 0.25. In the second pass the saved fraction is 0, so it runs up to the current
	/// fraction.
	/// </summary>
	public void XPFXLanded()
	{
		m_FXXPBarFlash.gameObject.SetActive(value: true);
		m_PlayerProfileXP.gameObject.SetActive(value: false);
		m_PlayerLevelProgressBar.GetComponent<UITintable>().StartCrossFade(ColorConstants.FromHex("#CF67F2"), 0.3f);
		XPFXCouroutine = true;
		if (LevelGained)
		{
			inbetweenValue = Mathf.Clamp01(1f - PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel()));
		}
		else
		{
			inbetweenValue = AccountLevelDB.GetExpPctToNextLevel() - PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel());
		}
	}

	/// <summary>
	/// Called each frame while XPFXCouroutine is set. The first pass grows the bar from the saved
	/// fraction, and a rollover pass grows it from 0. For example, saved 0.7, a level gained and a
	/// new fraction of 0.4 fill 0.7 to 1.0, then 0 to 0.4. A gain of several levels still plays
	/// only one rollover pass.
	/// </summary>
	private void XPGainedFX()
	{
		if (!(m_Timer > 1f))
		{
			m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
			if (XPRollOver)
			{
				m_CurrentValue = inbetweenValue * m_Timer;
			}
			else
			{
				m_CurrentValue = PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel()) + inbetweenValue * m_Timer;
			}
			Vector2 anchorMax = m_PlayerLevelProgressBar.rectTransform.anchorMax;
			anchorMax.x = m_CurrentValue;
			m_PlayerLevelProgressBar.rectTransform.anchorMax = anchorMax;
			if (m_Timer >= 1f)
			{
				m_PlayerProfileLevel.text = LocUtil.Localize("Text_LVL_Abreviated", BlitzHelper.currentUser.GetLevel());
				// On finishing the first pass of a level gain, it pops the level label and resets
				// the timer. It overwrites the saved fraction with 0, so the next XPFXLanded
				// measures the second pass from an empty bar.
				if (LevelGained && !XPRollOver)
				{
					ZoopAnimation.ForceZoop(m_PlayerProfileLevel.gameObject);
					XPRollOver = true;
					LevelGained = false;
					m_Timer = 0f;
					m_CurrentValue = 0f;
					PlayerPrefs.SetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, 0f);
					XPFXLanded();
				}
				else
				{
					// The final pass restores the tint and sets the bar and text to exact current
					// values, correcting any rounding from the timed fill.
					m_PlayerLevelProgressBar.GetComponent<UITintable>().StartCrossFade(ColorConstants.FromHex("#562EA4FF"), 0.1f);
					m_PlayerProfileXP.gameObject.SetActive(value: true);
					m_PlayerProfileXP.text = AccountLevelDB.GetExpTextToNextLevel();
					anchorMax.x = AccountLevelDB.GetExpPctToNextLevel();
					m_PlayerLevelProgressBar.rectTransform.anchorMax = anchorMax;
					XPFXCouroutine = false;
				}
			}
		}
	}
}
