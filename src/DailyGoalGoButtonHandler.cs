/// <summary>
/// Takes the player from a daily goal's Go button to the village screen where that goal is done.
/// </summary>
public class DailyGoalGoButtonHandler
{
    public void OnGoButtonClicked(DB.QuestDB.QuestDaily questData)
    {
        VillageManager village = VillageManager.Instance;
        if (village == null || questData == null)
            return;

        switch (questData.goalType)
        {
            case QuestManager.GOAL_SUMMON:
                village.ButtonSummoner();
                break;
            case QuestManager.GOAL_JOIN_GUILD:
                village.ButtonGuilds();
                break;
            case QuestManager.GOAL_COLLECT_GOALS:
                break;
            default:
                // Battles, damage, potions and quick loot are all done from the campaign map.
                village.ButtonMap();
                break;
        }
    }
}
