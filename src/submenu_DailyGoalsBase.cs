/*
 * Shared list logic for the goals tabs. Setup loads the list item prefab, copies and sorts the
 * quests, fills the scroll box with items that call back on Go and Collect, and then lets the
 * subclass finish through OnSetup. Collecting runs one quest at a time: the item leaves the list
 * at once, the server is asked for rewards, the rewards screen is shown, and the quest list may be
 * refreshed. A refresh compares the subclass's visible quests with the shown ones by ID and
 * inserts or removes only the differences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public abstract class submenu_DailyGoalsBase : MonoBehaviour
{
    [SerializeField]
    private ScrollBox2 m_ScrollBox;
    [SerializeField]
    private ScrollRect m_ScrollView;

    protected List<ActiveQuest> m_ActiveQuests;

    private bool m_IsCollecting;

    private GameObject m_ListItemPrefab;
    private DailyGoalGoButtonHandler m_GoButtonHandler;

    protected abstract void OnSetup ();

    protected abstract void OnRewardsCollected (ActiveQuest activeQuest, RectTransform targetTransform);

    protected abstract void OnQuestsRefreshed ();

    protected abstract IEnumerable<ActiveQuest> GetVisibleQuests ();

    public void Setup (ActiveQuest[] quests)
    {
        m_ListItemPrefab = Resources.Load<GameObject>(ResourcePaths.LISTITEM_DAILYQUEST_RESOURCES_PATH);
        // Copied, so later removals do not alter the caller's array. The list must be filled
        // before SetupScrollBox reads it.
        m_ActiveQuests = new List<ActiveQuest>(quests);
        m_ActiveQuests.Sort(DailyQuestSorting.CompareByPriorityAndCompletion);
        m_IsCollecting = false;
        m_GoButtonHandler = new DailyGoalGoButtonHandler ();
        SetupScrollBox();
        OnSetup();
    }

    public void Activate ()
    {
        gameObject.SetActive(true);
        // A vertical normalized position of 1 is the top of the list.
        m_ScrollView.verticalNormalizedPosition = 1f;
    }

    public void Deactivate ()
    {
        gameObject.SetActive(false);
    }

    public bool IsCollecting ()
    {
        return m_IsCollecting;
    }

    protected void RefreshQuests ()
    {
        // When the manager's refresh finishes, it calls the list-taking OnQuestsRefreshed
        // overload.
        QuestManager.Instance.RefreshQuestList(OnQuestsRefreshed);
    }

    private void SetupScrollBox ()
    {
        m_ScrollBox.Clear();

        List<DailyQuestData> questDataList = new List<DailyQuestData>();

        foreach (ActiveQuest activeQuest in m_ActiveQuests)
        {
            questDataList.Add(new DailyQuestData(activeQuest, OnGoButtonClicked, OnCollectButtonClicked));
        }

        m_ScrollBox.AddItems(questDataList, m_ListItemPrefab, animated: true);
    }

    private void OnGoButtonClicked (DB.QuestDB.QuestDaily questData)
    {
        // The menu is closed before the Go handler runs.
        GetComponentInParent<menu_DailyGoalsAndAchievements>().CloseMenu();
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        m_GoButtonHandler.OnGoButtonClicked(questData);
    }

    private void OnCollectButtonClicked (ActiveQuest activeQuest, RectTransform targetTransform)
    {
        // Taps are ignored until the running collect finishes its rewards screen, so only one
        // collect sequence runs at a time.
        if (!m_IsCollecting)
        {
            m_IsCollecting = true;
            StartCoroutine(CollectRewardSequence(activeQuest, targetTransform));
            RemoveQuestFromScrollBox(activeQuest);

            // Clear village menu alert
            AlertManager.AlertType alertType = AlertManager.AlertType.ActionAvailable;
            AlertManager.AlertCategory alertCategory = activeQuest.GetQuestData().isAchievement == 1 ? AlertManager.AlertCategory.VillageAchievements : AlertManager.AlertCategory.VillageCategory;
            AlertManager.Get().ClearNotification(activeQuest.ID, alertType, alertCategory, true);
        }
    }

    private IEnumerator CollectRewardSequence (ActiveQuest activeQuest, RectTransform targetTransform)
    {
        ServerObj_Response response = null;
        QuestManager.Instance.CollectQuest(activeQuest, serverResponse => response = serverResponse);
        // Waits for the server callback before anything else, and the response is then passed to
        // the rewards screen.
        yield return new WaitWhile(() => response == null);

        DB.QuestDB.QuestDaily questData = DB.QuestDB.GetDataForActiveQuest(activeQuest);
        bool rewardComplete = false;
        menu_ShowRewards.ShowRewards(response, b => rewardComplete = true);

        if (questData != null)
        {
            // The refresh starts while the rewards screen is still open, so the list can update
            // underneath it.
            if (questData.refreshAfterCollect == 1 || questData.isAchievement == 1)
            {
                RefreshQuests();
            }
        }

        yield return new WaitUntil(() => rewardComplete);

        m_IsCollecting = false;
        OnRewardsCollected(activeQuest, targetTransform);
    }

    private void OnQuestsRefreshed (List<ActiveQuest> newQuests)
    {
        // Reads the subclass's visible quests rather than the argument.
        List<ActiveQuest> quests = new List<ActiveQuest>(GetVisibleQuests());

        List<ActiveQuest> removedQuests = m_ActiveQuests.FindAll(match => !quests.Exists(q => q.ID == match.ID));
        foreach (ActiveQuest questToRemove in removedQuests)
        {
            RemoveQuestFromScrollBox(questToRemove);
        }

        // Found against the old list, so this must stay before m_ActiveQuests is replaced.
        List<ActiveQuest> addedQuests = quests.FindAll(match => !m_ActiveQuests.Exists(q => q.ID == match.ID));
        
        m_ActiveQuests = quests;
        m_ActiveQuests.Sort(DailyQuestSorting.CompareByPriority);

        foreach (ActiveQuest questToAdd in addedQuests)
        {
            // Insert positions come from the priority order. The scroll box is then sorted again
            // by priority and completion, matching Setup.
            int questIndex = m_ActiveQuests.FindIndex(match => match.ID == questToAdd.ID);
            DailyQuestData questData = new DailyQuestData(questToAdd, OnGoButtonClicked, OnCollectButtonClicked);
            m_ScrollBox.Insert(questIndex, questData, m_ListItemPrefab, animated: false);
        }

        m_ScrollBox.Sort(SortScrollBox);
        // Calls the subclass's parameterless hook, not this method.
        OnQuestsRefreshed();
    }

    private void RemoveQuestFromScrollBox (ActiveQuest questToRemove)
    {
        // Only DailyQuestData items can match, by quest ID. The quest is also dropped from
        // m_ActiveQuests.
        Predicate<ScrollBox2DataSource> predicate = (ScrollBox2DataSource data) =>
        {
            DailyQuestData dailyQuestData = data as DailyQuestData;
            if (dailyQuestData != null)
            {
                return dailyQuestData.ActiveQuest().ID == questToRemove.ID;
            }
            return false;
        };

        m_ScrollBox.Remove(predicate);
        m_ActiveQuests.RemoveAll(match => match.ID == questToRemove.ID);
    }

    private int SortScrollBox(ScrollBox2DataSource x, ScrollBox2DataSource y)
    {
        DailyQuestData xData = x as DailyQuestData;
        DailyQuestData yData = y as DailyQuestData;

        if (xData != null && yData != null)
        {
            return DailyQuestSorting.CompareByPriorityAndCompletion(xData.ActiveQuest(), yData.ActiveQuest());
        }
        // Items of other types fall back to the default comparer.
        return Comparer.Default.Compare(x, y);
    }
}
