/*
 * Supplies two comparison methods with the Comparison<ActiveQuest> shape for sorting daily quests;
 * the second puts completed quests first and falls back to the first for ties.
 */
using System;
using UnityEngine;
using DB;

public class DailyQuestSorting 
{
    /// <summary>
    /// The arguments are swapped in the comparison, so a higher displayPriority sorts earlier,
    /// giving descending order.
    /// </summary>
    public static int CompareByPriority(ActiveQuest x, ActiveQuest y)
    {
        QuestDB.QuestDaily xQuest = x.GetQuestData();
        QuestDB.QuestDaily yQuest = y.GetQuestData();
       
        // More important quests go on top.
        return yQuest.displayPriority.CompareTo(xQuest.displayPriority);
    }

    public static int CompareByPriorityAndCompletion(ActiveQuest x, ActiveQuest y)
    {
        // Completed quests get presedence
        if (x.IsComplete() && !y.IsComplete())
        {
            return -1;
        }

        if (y.IsComplete() && !x.IsComplete()) {
            return 1;
        }

        // Reached when both quests are complete or both are incomplete.
        return CompareByPriority(x, y);
    }
}
