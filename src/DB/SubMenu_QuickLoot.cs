/*
 * Shows a battle's possible rewards in a scrolling list and runs a "quick loot" of that battle on
 * the server without fighting it. Setup fills the list from the battle's rewards, adds crafting
 * drops from any current reward events that match this battle, and caches the quick-loot cost.
 * ButtonGO waits for a battle ID, checks the user's resources, and then calls PerformQuickLoot,
 * which sends the request. The server's response opens the reward sequence screen. When that
 * screen finishes, RewardListItemAnimate rebuilds the list for another run. Update redraws the
 * cost colour, the hero-piece reset countdowns and the scroll-edge gradients every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DB
{
public class SubMenu_QuickLoot : MonoBehaviour
{
    public GameObject m_QuickLootPopUp;
    public GameObject m_ScrollingPanelParent;
    public Text m_EnergyCost;
    public Text m_TimeScrollCost;
    public GameObject m_GenericItemPanel;
    public GameObject m_HeroPiecePanel;
    public GameObject m_GradientRight;
    public GameObject m_GradientLeft;
    public Button m_ButtonStart;
    public menu_Map m_MenuMap;
    public MapMissionPicker m_MissionPicker;
    /// <summary>
    /// Holds only the hero-piece rows, so that Update can refresh their reset countdowns. Setup
    /// fills it, and both OnDisable and RewardListItemAnimate clear it when they destroy the rows.
    /// </summary>
    private List<GameObject> m_HeroPieces = new List<GameObject>();
    private List<GameObject> m_RewardObjects = new List<GameObject>();
    private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();
    private List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();
    private List<listItem_HeroPiece> m_RewardHeroPieces = new List<listItem_HeroPiece>();
    private List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();
    private List<listItem_GenericItem> m_RewardPets = new List<listItem_GenericItem>();
    private GameObject mChestInstance;
    public GameObject m_ChestPrefab;
    private bool m_Opened = false;
    public AnimationCurve m_AnimationCurve;
    public Transform m_ItemRewardArea;
    bool skipRewardSequence = false;
    bool quickLootPressed = false;
    public GameObject m_RewardsBG;
    public GameObject m_TapToClose;
    public GameObject m_OpenedFX;
    public bool m_close = false;
    public GameObject OutOfLootTokensTooltip;
    /// <summary>
    /// Set by Setup. Until then it stays 0, so Update shows the start button as affordable whenever
    /// quick-loot stamina is at least 0.
    /// </summary>
    private int m_QuickCost = 0;
    private int m_StamCost = 0;

    public void PerformQuickLoot()
    {
        // BattleInitData is reset before the request is sent, so a quick loot carries no setup
        // left over from an earlier battle.
        quickLootPressed = true;
        BattleInitData.Reset();
        StartCoroutine(QuickLootRoutine());
    }

    /// <summary>
    /// The server call is asynchronous, and all reward handling happens inside its response
    /// callback. The coroutine itself only sends the request, notifies quests and ends after one
    /// frame.
    /// </summary>
    IEnumerator QuickLootRoutine()
    {
        ServerManager.Instance.SendMSG_quickLoot(m_MenuMap.GetBattleID(), (ServerObjects.ServerObj_Response response) => {
            IntroTutorialManager.AddTutorialKey(IntroTutorialManager.ConditionalTutType.QUICK_LOOT);
            int stamCost = BattleDB.GetBattleStaminaCost(m_MenuMap.GetBattleID());
            // Records the quick loot as a battle start followed at once by a won battle end,
            // passing an empty list of heroes and this battle's stamina cost.
            Singleton<AnalyticsManager>.Instance.DoBattleStart(response, "quick_loot", "pve", m_MenuMap.GetBattleID(), new List<int>(), stamCost);
            Singleton<AnalyticsManager>.Instance.DoBattleEnd(response, true, "quick_loot", m_MenuMap.GetBattleID());

            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence,
                            (screen) =>
                            {
                                // Runs when the reward sequence screen completes. It hides the 3D
                                // reward items and then rebuilds this menu's list through
                                // RewardListItemAnimate.
                                screen.Setup(response, RewardSequenceScreen.Skintype.Treasure, () =>
                                {
                                    foreach (Transform child in m_ItemRewardArea)
                                    {
                                        var elem = child.GetComponent<UITintable>();
                                        if (elem == null) continue;
                                        elem.SetAlpha(0);
                                    }
                                    Dictionary<int, List<Character>> dictionary = GSBattleEnemy.GetBattleEnemies(m_MenuMap.GetBattleID());
                                    List<Character> characterList = new List<Character>();
                                    // Reads keys 1 through Count, so the enemy dictionary's keys
                                    // must run without gaps from 1; a missing key throws
                                    // KeyNotFoundException.
                                    for (int index = 1; index <= dictionary.Count; ++index)
                                    {
                                        foreach (Character character in dictionary[index])
                                            characterList.Add(character);
                                    }
                                    StartCoroutine(RewardListItemAnimate());
                                });
                            });
        });

        // Called right after the send call returns, not inside the response callback, so quests
        // are notified whatever the server replies.
        QuestManager.Instance.OnBattleQuickLooted(m_MenuMap.GetBattleID());

        yield return null;
    }

    /// <summary>
    /// Closes a popup and makes the start button usable again. ButtonGO disables it until the
    /// quick-loot attempt resolves.
    /// </summary>
    public void ButtonHideItem(GameObject obj)
    {
        ZoopAnimation.StartZoop(obj, false);
        m_ButtonStart.interactable = true;
    }

    /// <summary>
    /// Hides the two row templates so that only their instantiated copies appear. It then moves the
    /// 3D reward area and the opened FX under the FX camera on the "fx" layer, so the FX camera
    /// renders them instead of the UI canvas.
    /// </summary>
    public void Start()
    {
        //do display: none
        m_GenericItemPanel.SetActive(false);
        m_HeroPiecePanel.SetActive(false);
        m_RewardsBG.SetActive(false);

        //setup item reward area
        m_ItemRewardArea.SetParent(VillageManager.Instance.fxCamera.transform, true);
        Core.Util.SetLayer(m_ItemRewardArea.gameObject, "fx");
        m_ItemRewardArea.GetComponent<RectTransform>().localPosition = new Vector3(0.0f, 2.0f, 100.0f);
        m_ItemRewardArea.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
        m_ItemRewardArea.GetComponent<RectTransform>().localScale = new Vector3(0.1f, 0.1f, 0.1f);

        //setup opened fx
        m_OpenedFX.transform.SetParent(VillageManager.Instance.fxCamera.transform, false);
        Core.Util.SetLayer(m_OpenedFX.gameObject, "fx");
        m_OpenedFX.transform.localPosition = new Vector3(0, -8.0f, 65.0f);
        m_OpenedFX.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
        m_OpenedFX.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// Locks the map's location carousel while the popup is open; OnDisable unlocks it. Setup adds
    /// rows without clearing, so the callers remove old rows first.
    /// </summary>
    public void Setup()
    {
        m_MenuMap.m_CarouselReady = false;
        m_MenuMap.m_LocationCarousel.Lock();

        Singleton<LoadingManager>.Instance.DisableInputBlocker();

        BattleDB.BattleRewardObj rewards = BattleDB.GetBattleRewards(m_MenuMap.GetBattleID());
        List<CraftingDB.QuantityChanceItem> items = BattleDB.FlattenBattleRewardsIntoQCI(m_MenuMap.GetBattleID());
        int currencyType = rewards.currencyType;
        //add currency
        GameObject tempObj = GameObject.Instantiate(m_GenericItemPanel);
        tempObj.gameObject.transform.SetParent(m_ScrollingPanelParent.transform, false);
        tempObj.gameObject.SetActive(true);
        // The currency row always comes first and shows the battle's min-max currency range.
        tempObj.GetComponent<listItem_GenericItem>().SetupCurrency(currencyType, rewards.minCurrency, rewards.maxCurrency, false, true);
        BattleDB.BattleDBItem battle = BattleDB.GetAllBattles()[m_MenuMap.GetBattleID()];
        foreach (RewardEvent rewardEvent in GSSchedule.GetSchedulablesForCurrentDate<RewardEvent>())
        {
            if (rewardEvent.battles != null)
            {
                for (int index = 0; index < rewardEvent.battles.Count; ++index)
                {
                    GSRewardEventBattle battle1 = rewardEvent.battles[index];
                    // In each reward event filter, a zero battle, zone or difficulty acts as a
                    // wildcard. For example, battleID 0 with a zoneID equal to this battle's zone
                    // applies to every battle in that zone at any difficulty when difficulty is
                    // also 0.
                    if (battle1.battleID == 0 || battle1.battleID == m_MenuMap.GetBattleID())
                    {
                        if (battle1.zoneID == 0 || battle1.zoneID == battle.zoneID)
                        {
                            if (battle1.difficulty == 0 || battle1.difficulty == menu_Map.s_SelectedDifficulty)
                            {
                                if (battle1.craftingID != 0)
                                {
                                    items.AddRange(CraftingDB.FlattenCraftQC(battle1.craftingID));
                                }
                            }
                        }
                    }
                }
            }
        }

        foreach (CraftingDB.QuantityChanceItem item in items)
        {
            // Items with zero chance are never shown. Hero pieces get a hero piece panel
            // with an optional reset countdown.
            if (item.item.category == (int)ItemCategory.HeroPiece && item.chance > 0.0f)
            {
                bool timer = false;
                // A reset time of 0 or less means this battle's hero pieces never reset. The row
                // then gets no timer and a countdown of -1.
                int resetTime = BattleDB.GetBattlePieceResetTime(m_MenuMap.GetBattleID());
                float timeTilReset = -1.0f;
                if (resetTime > 0)
                {
                    timer = true;
                    timeTilReset = DBTimeHelper.SecondsUntilTimestamp(resetTime);
                }

                GameObject HeroP = GameObject.Instantiate(m_HeroPiecePanel);
                HeroP.gameObject.transform.SetParent(m_ScrollingPanelParent.transform, false);
                HeroP.gameObject.SetActive(true);

                string quantityText = string.Empty;
                // Equal bounds give "x3"; unequal bounds give "2-5".
                if (item.minQuantity == item.maxQuantity)
                {
                    quantityText = "x" + item.minQuantity;
                }
                else
                {
                    quantityText = item.minQuantity + "-" + item.maxQuantity;
                }
                HeroP.GetComponent<listItem_HeroPiece>().Setup(item.item, quantityText, timer, timeTilReset, true, true);
                m_HeroPieces.Add(HeroP);
            }
            else if (item.item.category == (int)ItemCategory.Pet && item.chance > 0.0f)
            {
                GameObject Pet = GameObject.Instantiate(m_GenericItemPanel);
                Pet.gameObject.transform.SetParent(m_ScrollingPanelParent.transform, false);
                Pet.gameObject.SetActive(true);
                Pet.GetComponent<listItem_GenericItem>().Setup(item.item, item.minQuantity, item.maxQuantity, false, true);
            }
            else if (item.item.category == (int)ItemCategory.Xp && item.chance > 0.0f)
            {
                GameObject obj = GameObject.Instantiate(m_GenericItemPanel);
                obj.gameObject.transform.SetParent(m_ScrollingPanelParent.transform, false);
                obj.gameObject.SetActive(true);
                obj.GetComponent<listItem_GenericItem>().Setup(item.item, item.minQuantity, item.maxQuantity, false, true);
            }
            else if (item.chance > 0.0f)
            {
                GameObject obj = GameObject.Instantiate(m_GenericItemPanel);
                obj.gameObject.transform.SetParent(m_ScrollingPanelParent.transform, false);
                obj.gameObject.SetActive(true);
                obj.GetComponent<listItem_GenericItem>().Setup(item.item, item.minQuantity, item.maxQuantity, false, true);
            }
        }

        m_QuickCost = BattleDB.GetQuickLootCost(m_MenuMap.GetBattleID());
        m_StamCost = BattleDB.GetBattleStaminaCost(m_MenuMap.GetBattleID());
        // Only the quick-loot cost is displayed. The stamina cost is stored in m_StamCost but not
        // shown here.
        m_TimeScrollCost.text = m_QuickCost.ToString();
    }

    /// <summary>
    /// Disables the button and blocks input before the coroutine starts, so repeated taps cannot
    /// queue a second quick loot. Every branch of WaitForBattleID either restores the button and
    /// input or moves on to the request.
    /// </summary>
    public void ButtonGO()
    {
        m_ButtonStart.interactable = false;
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        StartCoroutine(WaitForBattleID());
    }

    private IEnumerator WaitForBattleID()
    {
        // Waits for as long as needed until the map reports a positive battle ID; the check runs
        // once per frame.
        yield return new WaitUntil(() => m_MenuMap.GetBattleID() > 0);
        int quickCost = BattleDB.GetQuickLootCost(m_MenuMap.GetBattleID());
        // The request is allowed based on the "kitsune" resource. Update's affordability styling
        // uses QuickLootStaminaManager instead.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.kitsune, quickCost))
        {
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            ZoopAnimation.StartZoop(OutOfLootTokensTooltip, true);
            m_ButtonStart.interactable = true;
        }
        else
        {
            PerformQuickLoot();
        }
        yield return null;
    }

    void OnDisable()
    {
        // Destroys the rows and detaches them so the next Setup starts from an empty list.
        foreach (Transform child in m_ScrollingPanelParent.transform)
            Destroy(child.gameObject);
        m_ScrollingPanelParent.transform.DetachChildren();
        m_HeroPieces.Clear();
        m_MenuMap.m_LocationCarousel.Unlock();
        m_MenuMap.m_CarouselReady = true;
    }

    void Update()
    {
        // Any left-button press or touch hides the out-of-tokens tooltip, including the press that
        // just showed it if that happens in the same frame.
        if (Input.GetMouseButtonDown(0) && OutOfLootTokensTooltip != null)
        {
            ZoopAnimation.StartZoop(OutOfLootTokensTooltip, false);
        }

        if (Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() >= m_QuickCost)
        {
            UIDesaturater.SetDesaturated(m_ButtonStart.gameObject, false);
            m_TimeScrollCost.color = Color.white;
        }
        else
        {
            UIDesaturater.SetDesaturated(m_ButtonStart.gameObject, true);
            m_TimeScrollCost.color = ColorConstants.outOfResources;
        }

        // Each frame, every live countdown is recomputed from the battle's reset timestamp. Once a
        // row's stored time reaches 0 or less, its reset panel is hidden and its greyscale
        // removed. After that, the row stays in the else branch because its stored time is no
        // longer updated.
        int resetTime = BattleDB.GetBattlePieceResetTime(m_MenuMap.GetBattleID());
        if (resetTime > 0)
        {
            foreach (var hp in m_HeroPieces)
            {
                var hpScript = hp.GetComponent<listItem_HeroPiece>();
                if (hpScript.m_ResetTimer != null)
                {
                    if (hpScript.m_ResetTime > 0.0f)
                    {
                        hpScript.m_ResetTime = DBTimeHelper.SecondsUntilTimestamp(resetTime);
                        hpScript.m_ResetTimer.text = TimeStringConverter.SecToString((int)hpScript.m_ResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
                    }
                    else
                    {
                        hpScript.m_LootResetPanel.SetActive(false);
                        hpScript.m_Desaturater.SetGreyscaled(false);
                    }
                }
            }
        }


        // The ScrollRect is looked up two levels above the row container every frame; if it isn't
        // there, the gradients are left as they are.
        var scr = m_ScrollingPanelParent.transform.parent.parent.GetComponent<ScrollRect>();
        if(scr != null)
        {
            //this fixes a bug where the scroll rect switches the width and height after it re-stretches
            if(scr.viewport.rect.width > scr.content.rect.width)
            {
                m_GradientLeft.SetActive(false);
                m_GradientRight.SetActive(false);

            }
            else
            {
                // Each edge gradient shows only while there is more content past that edge. At x =
                // 0 only the right gradient shows, and at x = 1 only the left one.
                m_GradientLeft.gameObject.SetActive(scr.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
                m_GradientRight.SetActive(scr.normalizedPosition.x < 1.0f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
            }

        }
        

    }

    /// <summary>
    /// Resets the close flag, reopens the popup and rebuilds the reward list through Setup, which
    /// locks the carousel again. It then empties the 3D reward area and hides the rewards
    /// background one frame later.
    /// </summary>
    IEnumerator RewardListItemAnimate()
    {
        // Tap-to-close is turned on and off again within the same frame, so it ends up hidden.
        m_TapToClose.SetActive(true);
        m_close = false;
        m_TapToClose.SetActive(false);
        m_QuickLootPopUp.SetActive(true);
        // Destroy only takes effect at the end of the frame. DetachChildren removes the old rows
        // at once, so the Setup call just below never sees them.
        foreach (Transform child in m_ScrollingPanelParent.transform)
            Destroy(child.gameObject);
        m_ScrollingPanelParent.transform.DetachChildren();
        m_HeroPieces.Clear();
        Setup();
        m_ButtonStart.interactable = true;
        foreach (Transform child in m_ItemRewardArea)
            Destroy(child.gameObject);
        m_ItemRewardArea.DetachChildren();
        m_ItemRewardArea.gameObject.SetActive(false);
        m_HeroPieceRewardsItems.Clear();
        yield return null;
        m_RewardsBG.SetActive(false);
    }

    /// <summary>
    /// Marks the chest as opened, plays the open sound, shows the reward area, and sets the "death"
    /// flag on every Animator under the chest instance. The result is true whether or not a chest
    /// instance exists.
    /// </summary>
    bool OpenChest()
    {
        m_Opened = true;
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open");
        m_ItemRewardArea.gameObject.SetActive(true);

        if (mChestInstance != null)
        {
            Animator[] animators = mChestInstance.GetComponentsInChildren<Animator>();
            foreach (Animator animator in animators)
            {
                if (animator != null)
                {
                    animator.SetBool("death", true);
                }
            }
            return true;
        }
        else
        {
            //fail case.
            return true;
        }
    }

    /// <summary>
    /// Only sets m_Close; RewardListItemAnimate resets it to false.
    /// </summary>
    public void ButtonTapToClose()
    {
        m_close = true;
    }
}
}
