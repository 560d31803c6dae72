using Newtonsoft.Json.Linq;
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
}
