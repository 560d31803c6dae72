/*
 * Supplies the achievement list to the shared goals submenu base. The setup, refresh and collect
 * hooks are empty, so only the list source differs.
 */
using System.Collections.Generic;

public class submenu_Achievements : submenu_DailyGoalsBase
{
    protected override void OnRewardsCollected(ActiveQuest activeQuest, UnityEngine.RectTransform targetTransform)
    {
    }

    protected override void OnSetup()
    {
    }

    protected override void OnQuestsRefreshed()
    {
    }

    protected override IEnumerable<ActiveQuest> GetVisibleQuests()
    {
        return QuestManager.Instance.GetVisibleAchievements();
    }
}
