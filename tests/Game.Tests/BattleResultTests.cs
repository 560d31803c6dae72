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
	[Fact]
	public void ExpCrossingALevelShowsTheLevelUpWithTheServersRewardsOnReturningToTheVillage()
	{
		World.Village();
		LocalUser user = BlitzHelper.currentUser;
		long exp = user.exp, coins = user.currency[2];
		int level = user.GetLevel();
		DB.AccountLevelObj next = DB.AccountLevelDB.GetAccountLevelData(level + 1);
		GameServer.Server.Record.pending["village.craft"] = JObject.Parse("{'keysAdded':[" + next.keyID + "],'curAdded':[{'currencyType':2,'amount':500}],'currency':{'2':" + (coins + 500) + "}}");
		BattleTests.RunStoryBattle(JObject.Parse("{'userExpAdded':[" + (next.exp - exp) + "]}"));
		try
		{
			BattleTests.BackToVillage();
			Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_UserLevelPopup)));
			LevelUpSequence sequence = null;
			Assert.True(World.Until(() => (sequence = Object.FindObjectOfType<LevelUpSequence>()) != null && sequence.m_RewardItems.Count == 1));
			Assert.True(user.keys.ContainsKey(next.keyID));
			Assert.Equal(coins + 500, user.currency[2]);
			Assert.Equal(LocUtil.Localize("TXT_UI_PlayerLevelUp", (level + 1).ToString()), sequence.m_TxtNewUserLvl.text);
			VillageManager.Instance.GetMenu<menu_UserLevelPopup>().ButtonOkAnim();
			VillageManager.Instance.GetMenu<menu_UserLevelPopup>().ButtonOkAnim();
			Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_UserLevelPopup) && VillageManager.Instance.AtVillageHome()));
		}
		finally
		{
			GameServer.Server.Record.pending.Remove("village.craft");
			user.keys.Remove(next.keyID);
			user.exp = exp;
			user.currency[2] = coins;
			IntroTutorialManager.isShowingLevelUp = false;
		}
	}
	[Fact]
	public void PvpWinShowsTheServersTrophiesAndBattleEndRewards()
	{
		World.Village();
		LocalUser user = BlitzHelper.currentUser;
		long exp = user.exp;
		int trophies = user.pvpTrophies, pvpLevel = GSLevelUnlock.ByFeature("pvp");
		JObject brawl = GameServer.Server.Record.brawl;
		List<int> lent = new List<int>();
		for (int level = 1; level <= pvpLevel; level++) // at the PvP level, its level-ups claimed
		{
			int key = DB.AccountLevelDB.GetAccountLevelData(level).keyID;
			if (!user.keys.ContainsKey(key)) { user.keys[key] = 1; lent.Add(key); }
		}
		user.exp = DB.AccountLevelDB.ExpToLevel(pvpLevel);
		GameServer.Server.Record.brawl = JObject.Parse("{'tier':1,'week':3,'end':" + (GameServer.Server.Now() + 3600) + ",'users':[{'userID':" + user.ID + ",'username':'Me','rank':2,'trophies':" + (trophies + 25) + "},{'userID':900,'username':'Rival','rank':1,'trophies':40}]}");
		GameServer.Server.Record.pending["pvp.matchOver"] = JObject.Parse("{'numTrophies':" + (trophies + 25) + ",'pvpDayKills':1,'itemsAdded':[{'itemID':1,'quantity':3}]}");
		List<Character> heroes = new List<Character>();
		for (int classID = 1; classID <= 4; classID++)
			heroes.Add(user.units[9000 + classID] = Character.FromCharacter(GSCharacter.ByClassID(classID), 0, 1, 9000 + classID));
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		BattleStart.StartMultBattle(heroes, new List<Character> { Character.FromCharacter(GSCharacter.ByClassID(2), 0, 1, 9101) }, new Dictionary<int, int>(), 7,
			new ServerObjects.pvpOppData { userID = 900, username = "Rival", numTrophies = 40 });
		try
		{
			Assert.True(World.Until(() => menu_BattleOptions.Get() != null, 600));
			menu_BattleOptions.ToggleAutoBattle(true); // PvP does not keep the saved auto battle: the player presses it
			RewardSequencePVP2 pvp = null;
			Assert.True(World.Until(() => BattleUIManager.Instance() != null && (pvp = BattleUIManager.Instance().rewardSequencePVP).gameObject.activeSelf, 6000));
			Assert.True(BattleManager.DidPlayerWin());
			Assert.Equal(trophies + 25, user.pvpTrophies);
			Assert.Equal("Rival", pvp.m_OpponentNameText.text);
			Assert.Equal("3", pvp.m_RewardSlot2.m_QuantityText.text); // slot 1 holds the enemies defeated
			pvp.UpdateValuesEvent(); // as its animation calls it
			Assert.Equal("+25", pvp.m_PlayerTrophyChangeText.text);
			Assert.Equal("2", pvp.m_PlayerRankText.text);
			pvp.ButtonOkay();
			pvp.ButtonOkay();
			Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
		}
		finally
		{
			GameServer.Server.Record.brawl = brawl;
			GameServer.Server.Record.pending.Remove("pvp.matchOver");
			foreach (int key in lent)
				user.keys.Remove(key);
			for (int classID = 1; classID <= 4; classID++)
				user.units.Remove(9000 + classID);
			user.exp = exp;
			user.pvpTrophies = trophies;
			user.items.Remove(1);
		}
	}
}
