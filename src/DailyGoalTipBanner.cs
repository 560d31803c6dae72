using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Village banner naming the player's next unfinished daily goal; tapping it goes to where that
/// goal is done. Shown only while no menu is open.
/// </summary>
public class DailyGoalTipBanner : MonoBehaviour
{
    [SerializeField] Text m_GoalText;
    [SerializeField] GameObject m_Root;

    DB.QuestDB.QuestDaily m_Quest;
    DailyGoalGoButtonHandler m_GoButtonHandler = new DailyGoalGoButtonHandler();

    public void Setup()
    {
        ActiveQuest next = QuestManager.Instance.GetVisibleQuests()
            .Where(q => !q.IsComplete() && q.GetQuestData().goalType != QuestManager.GOAL_COLLECT_GOALS)
            .OrderBy(q => q, Comparer<ActiveQuest>.Create(DailyQuestSorting.CompareByPriority))
            .FirstOrDefault();
        m_Quest = next != null ? next.GetQuestData() : null;

        bool show = m_Quest != null && VillageManager.Instance != null && !VillageManager.Instance.IsAnyMenuOpen();
        m_Root.SetActive(show);
        if (show)
            m_GoalText.text = m_Quest.localizedDescription;
    }

    public void ButtonGo()
    {
        if (m_Quest == null)
            return;
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        m_GoButtonHandler.OnGoButtonClicked(m_Quest);
    }
}
