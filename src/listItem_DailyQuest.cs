/*
 * Shows one daily quest or achievement in a scrolling list, with title, progress bar, reward cards
 * and Go or Collect buttons. DailyQuestData carries the active quest and two callbacks.
 * Setup(DailyQuestData) stores the callbacks, then Setup(ActiveQuest) resets animation state and
 * fills each section from the quest's data. Pressing Collect starts CollectSequence, which plays
 * effects and after a short delay hands the quest and this item's RectTransform to the collect
 * callback. While enabled, the item listens for other quests being collected so that quests with
 * the collect-goals goal type can refresh.
 */
using DB;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class DailyQuestData : ScrollBox2DataSource
{
    /// <summary>
    /// The data object only holds the quest and callbacks; listItem_DailyQuest copies them in
    /// Setup.
    /// </summary>
    System.Action<QuestDB.QuestDaily> m_OnGoButtonClicked;
    System.Action<ActiveQuest, RectTransform> m_OnCollectButtonClicked;
    ActiveQuest m_ActiveQuest;

    public DailyQuestData(ActiveQuest activeQuest, System.Action<QuestDB.QuestDaily> onGoButtonClicked,
        System.Action<ActiveQuest, RectTransform> onCollectButtonClicked)
    {
        m_ActiveQuest = activeQuest;
        m_OnGoButtonClicked = onGoButtonClicked;
        m_OnCollectButtonClicked = onCollectButtonClicked;
    }

    public System.Action<QuestDB.QuestDaily> OnGoButtonClicked
    {
        get { return m_OnGoButtonClicked; }
    }

    public System.Action<ActiveQuest, RectTransform> OnCollectButtonClicked
    {
        get { return m_OnCollectButtonClicked; }
    }

    public ActiveQuest ActiveQuest()
    {
        return m_ActiveQuest;
    }

    public System.Type ListItemType()
    {
        return typeof (listItem_DailyQuest);
    }
}


public class listItem_DailyQuest : MonoBehaviour, ScrollBox2ListItem<DailyQuestData>
{
    // Inspector
    [SerializeField] Text m_TitleText = null;
    [SerializeField] Text m_DescriptionText = null;
    [SerializeField] Text m_ProgressBarText = null;
    [SerializeField] GameObject m_CollectButtonContainer = null;
    [SerializeField] GameObject m_CollectButtonGlow = null;
    [SerializeField] Button m_CollectButton = null;
    [SerializeField] Button m_GoButton = null;
    [SerializeField] Image m_ProgressBar = null;
    [SerializeField] SpriteSwapper m_Icon = null;
    [SerializeField] SkeletonGraphic m_NewQuestAnim = null;
    [SerializeField] SkeletonGraphic m_CollectAnim = null;
    [SerializeField] SkeletonGraphic m_CollectStateFX = null;
    /// <summary>
    /// Fixed reward card slots; flattened rewards beyond the slot count are not shown.
    /// </summary>
    [SerializeField] listItem_DailyQuestReward[] m_Rewards = null;
    [SerializeField] GameObject m_NewNotifyBanner = null;

    // State
    bool m_IsCollecting;

    // Callbacks
    System.Action<QuestDB.QuestDaily> m_OnGoButtonClicked;
    System.Action<ActiveQuest, RectTransform> m_OnCollectButtonClicked;


    // Parent Menu
    submenu_DailyGoalsBase m_ParentMenu;

    // Data
    QuestDB.QuestDaily m_QuestData;
    ActiveQuest m_ActiveQuest;

    // Unity

    void Awake()
    {
        // Listeners are added once; the callbacks are read from fields at click time, so Setup can
        // swap them without re-registering.
        m_GoButton.onClick.AddListener(OnGoButtonClicked);
        m_CollectButton.onClick.AddListener(OnCollectButtonClicked);
    }

    void Update()
    {
        // The new-quest animation is switched on once the banner is visible in the hierarchy, and
        // Setup switches it off, so it replays when the item is rebound.
        if (m_NewNotifyBanner.activeInHierarchy && !m_NewQuestAnim.gameObject.activeInHierarchy)
        {
            m_NewQuestAnim.gameObject.SetActive(true);
        }
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps inactive items off the
        // static event.
        QuestManager.onQuestCollected += OnQuestCollected;
    }

    void OnDisable()
    {
        QuestManager.onQuestCollected -= OnQuestCollected;
    }


    // Public

    public void Setup(DailyQuestData questData)
    {
        // Callbacks are stored before the ActiveQuest overload runs; that overload can be called
        // alone, in which case the previously stored callbacks stay.
        m_OnGoButtonClicked = questData.OnGoButtonClicked;
        m_OnCollectButtonClicked = questData.OnCollectButtonClicked;

        Setup(questData.ActiveQuest());
    }

    public void Setup(ActiveQuest activeQuest)
    {

        // Rebinding resets collect state: StopAllCoroutines cancels a pending CollectSequence from
        // earlier data so its delayed callback cannot fire for the wrong quest, and the button
        // becomes interactable again.
        m_ActiveQuest = activeQuest;
        m_QuestData = m_ActiveQuest.GetQuestData();

        // Reset animations
        StopAllCoroutines();
        m_IsCollecting = false;
        m_CollectButton.interactable = true;
        m_NewQuestAnim.gameObject.SetActive(false);
        m_ParentMenu = GetComponentInParent<submenu_DailyGoalsBase>();
        m_CollectAnim.gameObject.SetActive(false);

        // With no quest data, only a placeholder title and description are set; progress, buttons
        // and rewards keep whatever the item showed before.
        if (m_QuestData != null)
        {
            SetupStaticInfo();
            SetupProgressInfo();
            SetupButtons();
            SetupRewards();
        }
        else
        {
            m_TitleText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Quests_UnknownQuest);
            m_DescriptionText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Quests_QuestIDNotFound);
        }

        // Missing data is treated as a daily quest; isAchievement of 0 selects the daily category,
        // any other value the achievement category.
        var category = (m_QuestData == null || m_QuestData.isAchievement == 0) ?
            AlertManager.AlertCategory.DailyQ : AlertManager.AlertCategory.AchievementQ;

        NotificationHandler.SetAssociatedCategory(gameObject, category);
        NotificationHandler.SetAssociatedID(gameObject, m_ActiveQuest.ID);
    }

    public ActiveQuest GetActiveQuest()
    {
        return m_ActiveQuest;
    }


    // Private

    void SetupStaticInfo()
    {
        // The icon changes only when one is defined, otherwise the previous sprite stays.
        m_TitleText.text = m_QuestData.localizedName.ToUpper();
        m_DescriptionText.text = m_QuestData.localizedDescription;

        if (!string.IsNullOrEmpty(m_QuestData.icon))
        {
            m_Icon.SetSprite(m_QuestData.icon);
        }
    }

    void SetupProgressInfo()
    {
        // progress is a 0..1 fraction of the goal count num; the shown count is rounded, e.g. 0.4
        // of 10 gives "4/10", while the bar fill uses the fraction directly.
        int progress = Mathf.RoundToInt(m_ActiveQuest.progress * m_QuestData.num);
        m_ProgressBarText.text = string.Format("{0}/{1}", progress, m_QuestData.num);

        m_ProgressBar.fillAmount = m_ActiveQuest.progress;
    }

    void SetupButtons()
    {
        bool isComplete = m_ActiveQuest.IsComplete();
        bool isEmblemQuest = m_ActiveQuest.GetQuestData().goalType == QuestManager.GOAL_COLLECT_GOALS;
        // Go is hidden for complete quests and for quests with the collect-goals goal type;
        // Collect appears only when the quest is complete. The glow is only switched on here and
        // is turned off by CollectSequence.
        m_GoButton.gameObject.SetActive(!isComplete && !isEmblemQuest);
        m_CollectButtonContainer.gameObject.SetActive(isComplete);

        if (isComplete)
        {
            m_CollectButtonGlow.SetActive(true);
        }
    }

    /// <summary>
    /// Slots are indexed against and bounded by the flattened list. Key
    /// rewards get no card, so their slot stays empty.
    /// </summary>
    void SetupRewards()
    {
        // One reward item can flatten into several entries: with four slots and three entries
        // where the second is a key, slots 0 and 2 show cards and slots 1 and 3 are hidden.
        List<GSItem> rewardItems = GetRewardItems();
        List<CraftingDB.QuantityChanceItem> flattenedRewardItems = GetFlattenedItems(rewardItems);

        // Setup item cards as available
        for (int i = 0; i < m_Rewards.Length; i++)
        {
            listItem_DailyQuestReward rewardUi = m_Rewards[i];

            // If we have rewards to setup
            if (i < flattenedRewardItems.Count)
            {
                // One slot per flattened reward entry.
                var item = (ItemCategory)flattenedRewardItems[i].item.category;
                bool isKey = item == ItemCategory.Key;

                if (!isKey)
                {
                    rewardUi.gameObject.SetActive(true);
                    rewardUi.Setup(flattenedRewardItems[i]);
                }
                else
                {
                    rewardUi.gameObject.SetActive(false);
                }
            }
            // Hide unavailable reward spots
            else
            {
                rewardUi.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reward IDs with no item in the database are logged and dropped, so they take no slot.
    /// </summary>
    List<GSItem> GetRewardItems()
    {
        List<GSItem> rewardItems = new List<GSItem>();
        
        foreach (int rewardID in m_QuestData.rewardItemIDs)
        {
            GSItem item = ItemDB.GetItem(rewardID);

            if (item != null)
            {
                rewardItems.Add(item);
            }
            else
            {
                Debug.LogWarningFormat("Daily quest has null reward with ID: {0}", rewardID);
            }
        }
        return rewardItems;
    }

    List<CraftingDB.QuantityChanceItem> GetFlattenedItems(IEnumerable<GSItem> rewardItems)
    {
        List<CraftingDB.QuantityChanceItem> flattenedRewardItems = new List<CraftingDB.QuantityChanceItem>();

        foreach (GSItem rewardItem in rewardItems)
        {
            if (rewardItem != null)
            {
                // Each reward ID is expanded by CraftingDB.FlattenItemQC and all results are
                // appended in order.
                List<CraftingDB.QuantityChanceItem> items = CraftingDB.FlattenItemQC(rewardItem.ID);
                flattenedRewardItems.AddRange(items);
            }
        }
        return flattenedRewardItems;
    }

    void OnGoButtonClicked()
    {
        // A missing callback is logged with the same warning as missing quest data.
        if (m_QuestData != null && m_OnGoButtonClicked != null)
        {
            m_OnGoButtonClicked(m_QuestData);
        }
        else
        {
            Debug.LogWarning("Attempting to go to a null quest");
        }
    }

    void OnCollectButtonClicked()
    {
        if (m_ParentMenu == null)
            m_ParentMenu = GetComponentInParent<submenu_DailyGoalsBase>();

        // Collection is refused while this item or its parent menu is already collecting, so
        // repeated taps start only one sequence.
        if (!m_IsCollecting && !m_ParentMenu.IsCollecting())
        {
            AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

            StartCoroutine(CollectSequence());
        }
    }

    void OnQuestCollected(ActiveQuest activeQuest)
    {
        // Sometimes we get a null ptr
        if (m_ActiveQuest == null || m_QuestData == null || activeQuest == null)
        {
            return;
        }

        // The item's own collection is ignored; when another quest is collected, only quests whose
        // goal type is QuestManager.GOAL_COLLECT_GOALS redraw progress and buttons.
        if (activeQuest.ID == m_ActiveQuest.ID)
        {
            return;
        }

        if (m_QuestData.goalType == QuestManager.GOAL_COLLECT_GOALS)
        {
            SetupProgressInfo();
            SetupButtons();
        }
    }

    // COROUTINES

    IEnumerator CollectSequence()
    {
        // m_IsCollecting stays true until the next Setup, so the item cannot start a second
        // collection; glow and state effects are hidden before the delay.
        m_IsCollecting = true;
        m_CollectButton.interactable = false;
        m_CollectButtonGlow.gameObject.SetActive(false);
        m_CollectStateFX.gameObject.SetActive(false);

        // Swap to collectState, has more anims
        m_CollectAnim.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundAndForget("ui_quest_collect");

        // The 0.45 second wait lets the collect animation and sound start before the callback
        // receives this item's RectTransform.
        yield return new WaitForSeconds(0.45f);

        if (m_ActiveQuest != null && m_OnCollectButtonClicked != null)
        {
            m_OnCollectButtonClicked(m_ActiveQuest, transform as RectTransform);
        }
        else
        {
            Debug.LogWarning("Attempting to collect rewards for a null quest");
        }
    }
}
