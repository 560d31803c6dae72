/*
 * Plays whole battles and checks that their results reach the player's data and the results
 * screens: a won story battle, a lost battle, exp that crosses a level, and a PvP win. Each test
 * notes the player's counts, gives the battle a server answer as JSON (directly, or under a key of
 * GameServer.Server.Record.pending), drives the battle and its screens, and compares the counts
 * with the old ones plus that answer's amounts. The tests share static state, so each one ends
 * with MapTests.Restore, and the last two undo their record edits in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class BattleResultTests
{
	/// <summary>
	/// Gives 0 when the user has no entry for the item, so starting counts work for items not yet
	/// held. Afterwards the test indexes items directly, so the rewards must create those entries.
	/// </summary>
	static int Owned(int itemID)
	{
		return BlitzHelper.currentUser.items.ContainsKey(itemID) ? BlitzHelper.currentUser.items[itemID] : 0;
	}

	[Fact]
	public void WonBattleRewardsFromTheServerReachThePlayerAndTheResultsScreenWithItsHeroPieces()
	{
		MapTests.Heroes();
		LocalUser user = BlitzHelper.currentUser;
		long coins = user.currency[2], exp = user.exp;
		int crystals = Owned(401), pieces = Owned(201);
		// The answer adds 70 of currency 2 (a total of coins + 70), 2 of item 401, 3 of item 201,
		// 40 user exp and 120 exp to unit 7001. The assertions below check each of these amounts.
		BattleTests.RunStoryBattle(JObject.Parse("{'currency':{'2':" + (coins + 70) + "},'curAdded':[{'currencyType':2,'amount':70}],'itemsAdded':[{'itemID':401,'quantity':2},{'itemID':201,'quantity':3}],"
			+ "'userExpAdded':[40],'battleID':1,'unitExp':[{'unitID':7001,'classID':1,'exp':120,'rank':1}]}"), 1, 2, 3);
		Assert.Equal(coins + 70, user.currency[2]);
		Assert.Equal(crystals + 2, user.items[401]);
		Assert.Equal(pieces + 3, user.items[201]);
		Assert.Equal(exp + 40, user.exp);
		Assert.Equal(120, user.units[7001].GetExperience());
		Assert.Equal(120, BattleOverData.unitExpGained[7001]);
		RewardSequencePVE results = BattleUIManager.Instance().rewardSequencePVE;
		Assert.True(World.Until(() => results.gameObject.activeSelf));
		// Assert.Single needs exactly one hero-piece entry, counting inactive ones too; its "x3"
		// is the 3 of item 201 in the answer.
		listItem_HeroPiece piece = Assert.Single(results.GetComponentsInChildren<listItem_HeroPiece>(true)); // the knight's pieces lead the rewards
		Assert.Equal("hero_knight", piece.m_CachedCharacter.id);
		Assert.Equal("x3", piece.m_Quantity.text);
		BattleTests.BackToVillage();
		MapTests.Restore();
	}

	[Fact]
	public void LostBattleIsReportedAfterTheTeardownAndItsDefeatScreenLeadsToTheVillage()
	{
		menu_Map map = MapTests.OpenMap(2); // the dunes: stronger waves and a boss
		long coins = BlitzHelper.currentUser.currency[2], exp = BlitzHelper.currentUser.exp;
		// The answer carries only exp, so the checks below expect exp up by 5, "+5" on the defeat
		// screen and currency 2 unchanged.
		GameServer.Server.Record.pending["battle.battleOver"] = JObject.Parse("{'userExpAdded':[5]}");
		MapTests.Fight(map, 3); // the mage alone
		Assert.True(World.Until(() => BattleUIManager.Instance().mapRulePanel.IsOpen(), 600)); // the dunes' map rule, shown until the player closes it
		BattleUIManager.Instance().mapRulePanel.CloseTooltip();
		BattleTests.AutoBattle(true);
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
		MapTests.Restore();
	}

	[Fact]
	public void ExpCrossingALevelShowsTheLevelUpWithTheServersRewardsOnReturningToTheVillage()
	{
		MapTests.Heroes();
		LocalUser user = BlitzHelper.currentUser;
		long exp = user.exp, coins = user.currency[2];
		int level = user.GetLevel();
		DB.AccountLevelObj next = DB.AccountLevelDB.GetAccountLevelData(level + 1);
		// The next level's key and the 500 of currency 2 in this answer are what the checks below
		// expect to find on the user and as the single reward item.
		GameServer.Server.Record.pending["village.craft"] = JObject.Parse("{'keysAdded':[" + next.keyID + "],'curAdded':[{'currencyType':2,'amount':500}],'currency':{'2':" + (coins + 500) + "}}");
		// Adds next.exp minus the current exp, so the total lands exactly on next.exp: with exp
		// 950 and next.exp 1000, the answer adds 50.
		BattleTests.RunStoryBattle(JObject.Parse("{'userExpAdded':[" + (next.exp - exp) + "]}"));
		try
		{
			BattleTests.BackToVillage();
			Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_UserLevelPopup)));
			LevelUpSequence sequence = null;
			// The lambda assigns sequence, so the object found by the check that passed is still
			// usable after the wait.
			Assert.True(World.Until(() => (sequence = Object.FindObjectOfType<LevelUpSequence>()) != null && sequence.m_RewardItems.Count == 1));
			Assert.True(user.keys.ContainsKey(next.keyID));
			Assert.Equal(coins + 500, user.currency[2]);
			Assert.Equal("Level " + (level + 1), sequence.m_TxtNewUserLvl.text);
			VillageManager.Instance.GetMenu<menu_UserLevelPopup>().ButtonOkAnim();
			VillageManager.Instance.GetMenu<menu_UserLevelPopup>().ButtonOkAnim();
			Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_UserLevelPopup) && VillageManager.Instance.AtVillageHome()));
		}
		finally
		{
			// The record is shared, so this answer is removed even when an assertion fails; that
			// keeps it from reaching later tests.
			GameServer.Server.Record.pending.Remove("village.craft");
			IntroTutorialManager.isShowingLevelUp = false;
			MapTests.Restore();
		}
	}
	[Fact]
	public void PvpWinShowsTheServersTrophiesAndBattleEndRewards()
	{
		World.Village();
		GameServer.PlayerRecord record = GameServer.Server.Record;
		long exp = record.exp;
		int pvpLevel = GSLevelUnlock.ByFeature("pvp");
		JObject brawl = record.brawl;
		List<int> lent = new List<int>();
		for (int level = 1; level <= pvpLevel; level++) // at the PvP level, its level-ups claimed
		{
			int key = DB.AccountLevelDB.GetAccountLevelData(level).keyID;
			// Only keys the record lacked are added and noted in lent, so the finally block
			// removes just those.
			if (!record.keys.ContainsKey(key)) { record.keys[key] = 1; lent.Add(key); }
		}
		record.exp = DB.AccountLevelDB.ExpToLevel(pvpLevel);
		MapTests.Heroes();
		LocalUser user = BlitzHelper.currentUser;
		int trophies = user.pvpTrophies;
		// The brawl ranks the user 2nd with trophies + 25, which is what the check on the rank
		// text "2" expects.
		record.brawl = JObject.Parse("{'tier':1,'week':3,'end':" + (GameServer.Server.Now() + 3600) + ",'users':[{'userID':" + user.ID + ",'username':'Me','rank':2,'trophies':" + (trophies + 25) + "},{'userID':900,'username':'Rival','rank':1,'trophies':40}]}");
		// A numTrophies of trophies + 25 gives both the trophy count that is checked and the "+25"
		// text; the 3 of item 1 is what the second reward slot shows.
		record.pending["pvp.matchOver"] = JObject.Parse("{'numTrophies':" + (trophies + 25) + ",'pvpDayKills':1,'itemsAdded':[{'itemID':1,'quantity':3}]}");
		List<Character> heroes = user.units.Values.ToList();
		BattleStart.StartMultBattle(heroes, new List<Character> { Character.FromCharacter(GSCharacter.ByClassID(2), 0, 1, 9101) }, new Dictionary<int, int>(), 7,
			new ServerObjects.pvpOppData { userID = 900, username = "Rival", numTrophies = 40 });
		try
		{
			BattleTests.AutoBattle(true); // PvP does not keep the saved auto battle: the player presses it
			RewardSequencePVP2 pvp = null;
			Assert.True(World.Until(() => BattleUIManager.Instance() != null && (pvp = BattleUIManager.Instance().rewardSequencePVP).gameObject.activeSelf, 6000));
			// The condition is never true and the result is ignored, so this call only waits out
			// its 30 before the checks below.
			World.Until(() => false, 30); // the battle's UI fades out under the results
			Assert.True(pvp.gameObject.activeInHierarchy);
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
			record.brawl = brawl;
			record.pending.Remove("pvp.matchOver");
			foreach (int key in lent)
				record.keys.Remove(key);
			record.exp = exp;
			MapTests.Restore();
		}
	}
}
