/*
 * Shows one battle log's stats in two rows, flagged true for the player and false for the
 * opponent, and hides the village top bar when one exists.
 */
using UnityEngine.UI;
using UnityEngine;
using static DB.PvpDB;

public class menu_PvpBattleStats : GameMenu, IGameMenu
{
	[SerializeField] private listItem_PvpBattleStatPlayer player;
	[SerializeField] private listItem_PvpBattleStatPlayer opponent;

	public void Setup(BattleLog log)
	{
		player.Setup(log, true);
		opponent.Setup(log, false);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false);
		}
	}
}
