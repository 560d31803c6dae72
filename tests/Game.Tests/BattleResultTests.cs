using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class BattleResultTests
{
	[Fact]
	public void WonBattleRewardsFromTheServerReachLocalUserAndTheResultsScreen()
	{
		World.Village();
		long coins = BlitzHelper.currentUser.currency[2], exp = BlitzHelper.currentUser.exp;
		int crystals = BlitzHelper.currentUser.items.ContainsKey(401) ? BlitzHelper.currentUser.items[401] : 0;
		BattleTests.RunStoryBattle(JObject.Parse("{'currency':{'2':" + (coins + 70) + "},'curAdded':[{'currencyType':2,'amount':70}],'itemsAdded':[{'itemID':401,'quantity':2}],"
			+ "'userExpAdded':[40],'battleID':1,'unitExp':[{'unitID':9001,'classID':1,'exp':120,'rank':1}]}"));
		try
		{
			Assert.Equal(coins + 70, BlitzHelper.currentUser.currency[2]);
			Assert.Equal(crystals + 2, BlitzHelper.currentUser.items[401]);
			Assert.Equal(exp + 40, BlitzHelper.currentUser.exp);
			Assert.Equal(120, BlitzHelper.currentUser.units[9001].GetExperience());
			Assert.Equal(120, BattleOverData.unitExpGained[9001]);
			Assert.Equal(2, BattleOverData.itemsGained[401]);
			Assert.True(BattleUIManager.Instance().rewardSequencePVE.gameObject.activeSelf);
		}
		finally { BattleTests.BackToVillage(); }
	}

	[Fact]
	public void LostBattleIsReportedAfterTheTeardownAndItsDefeatScreenLeadsToTheVillage()
	{
		World.Village();
		long coins = BlitzHelper.currentUser.currency[2], exp = BlitzHelper.currentUser.exp;
		Character druid = Character.FromCharacter(GSCharacter.ByClassID(2), 0, 1, 9011);
		BlitzHelper.currentUser.units[druid.unitID] = druid;
		GameServer.Server.Record.pending["battle.battleOver"] = JObject.Parse("{'userExpAdded':[5]}");
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		UnityEngine.Random.InitState(3);
		BattleStart.StartBattle(3, new List<Character> { druid }, GameMode.Story); // alone against stronger waves and a boss
		try
		{
			// the dunes' map rule, shown until the player closes it
			Assert.True(World.Until(() => BattleUIManager.Instance() != null && BattleUIManager.Instance().mapRulePanel.IsOpen(), 600));
			BattleUIManager.Instance().mapRulePanel.CloseTooltip();
			Assert.True(World.Until(() => BattleManager.IsBattleOver(), 6000));
			Assert.False(BattleManager.DidPlayerWin());
			DefeatSequence defeat = BattleUIManager.Instance().defeatSequence;
			Assert.True(World.Until(() => defeat.m_ExpText.text == "+5", 3000)); // set up from the server's answer
			Assert.False(BattleInitData.lastBattleWon);
			Assert.Null(BattleManager.Instance().characterManager); // torn down before the result was sent
			Assert.True(defeat.gameObject.activeSelf);
			Assert.Equal(exp + 5, BlitzHelper.currentUser.exp);
			Assert.Equal(coins, BlitzHelper.currentUser.currency[2]);
			defeat.m_ContinueButton.onClick.Invoke();
			Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
		}
		finally
		{
			BlitzHelper.currentUser.units.Remove(druid.unitID);
			GameServer.Server.Record.pending.Remove("battle.battleOver");
			if (VillageManager.Instance == null)
			{
				Singleton<PostBattleClearManager>.Instance.EnterVillage();
				World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000);
			}
		}
	}
}
