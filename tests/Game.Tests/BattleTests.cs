using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
	/// <summary>Starts story battle 1 as menu_Map does (four heroes of the shipped data, auto battle on) and runs it to its end.</summary>
	public static void RunStoryBattle(JObject serverResult)
	{
		World.Village();
		List<Character> heroes = new List<Character>();
		for (int classID = 1; classID <= 4; classID++)
		{
			Character hero = Character.FromCharacter(GSCharacter.ByClassID(classID), 0, 1, 9000 + classID);
			BlitzHelper.currentUser.units[hero.unitID] = hero;
			heroes.Add(hero);
		}
		GameServer.Server.Record.pending["battle.battleOver"] = serverResult;
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		BattleStart.StartBattle(1, heroes, GameMode.Story);
		Assert.True(World.Until(() => BattleManager.IsBattleOver() && BattleUIManager.Instance().BattleOverResponseReceived, 6000));
	}

	/// <summary>Leaves the battle by the results screen's village button, as the player does.</summary>
	public static void BackToVillage()
	{
		BattleUIManager.Instance().rewardSequencePVE.ButtonVillage();
		Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
		foreach (int unitID in new[] { 9001, 9002, 9003, 9004 })
			BlitzHelper.currentUser.units.Remove(unitID);
	}

	[Fact]
	public void StoryBattleRunsFromBattleStartToItsResult()
	{
		RunStoryBattle(JObject.Parse("{'curAdded':[{'currencyType':2,'amount':60}]}"));
		try
		{
			Assert.True(BattleManager.DidPlayerWin());
			Assert.True(BattleInitData.lastBattleWon);
			Assert.Equal(3, BattleManager.Instance().defeatedEnemies.Count);
			Assert.Equal(60, BattleOverData.currencyGained[0].amount);
		}
		finally { BackToVillage(); }
	}
}
