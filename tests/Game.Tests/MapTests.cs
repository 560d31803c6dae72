using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MapTests
{
	/// <summary>Opens the map from the village (tutorial over, four heroes owned) and waits for its first mission to be picked.</summary>
	internal static menu_Map OpenMap()
	{
		World.Village();
		Assert.True(World.Until(() => !IntroTutorialManager.isTutorial));
		int id = 7000;
		foreach (int classID in new[] { 1, 2, 3, 4 })
			if (!BlitzHelper.currentUser.units.ContainsKey(++id))
				BlitzHelper.currentUser.units[id] = Character.FromCharacter(GSCharacter.ByClassID(classID), 0, 1, id);
		VillageManager.Instance.ButtonMap();
		menu_Map map = VillageManager.Instance.GetMenu<menu_Map>();
		Assert.True(World.Until(() => map.GetBattleID() > 0));
		Assert.Equal(DB.BattleDB.GetAllBattleZones().Count, map.m_LocationCarousel.GetComponentsInChildren<ListItem_MapLocation>().Length);
		return map;
	}

	/// <summary>Takes back what the map tests gave: the heroes, the server's decision, full stamina.</summary>
	internal static void Restore()
	{
		for (int id = 7001; id <= 7004; id++)
			BlitzHelper.currentUser.units.Remove(id);
		GameServer.Server.Record.pending.Remove("battle.battleStart");
		FillStamina();
	}

	static void FillStamina()
	{
		StaminaManager.Instance.UpdateStamina(StaminaManager.Instance.GetStaminaMax(), DBTimeHelper.GetCurrentDBTimestamp(), "test");
	}

	[Fact]
	public void BattleFromTheMapGoesThroughTeamSelectAndSpendsStamina()
	{
		menu_Map map = OpenMap();
		int battleID = map.GetBattleID();
		float left = StaminaManager.Instance.GetStamina() - DB.BattleDB.GetBattleStaminaCost(battleID);
		GameServer.Server.Record.pending["battle.battleStart"] = new JObject { { "stamina", left }, { "staminaTimestamp", DBTimeHelper.GetCurrentDBTimestamp() } };
		try
		{
			map.ButtonOpenHeroPicker();
			subMenu_HeroPicker picker = map.heroPicker;
			Assert.True(picker.gameObject.activeSelf);
			foreach (MapHeroPanel panel in picker.GetComponentsInChildren<MapHeroPanel>().Where(p => p.GetUnitID() > 0))
				panel.m_InfoButton.onClick.Invoke();
			int[] team = picker.GetSelectedUnits().Where(u => u > 0).ToArray();
			Assert.NotEmpty(team);

			picker.ButtonFight();
			Assert.True(World.Until(() => BattleInitData.battleOverKey != null && GameStateManager.GetGameState() == GameState.Battle && PreBattleClearManager.Instance.IsDone() && BattleManager.Instance() != null));
			Assert.Equal(battleID, BattleInitData.GetBattleID());
			Assert.Equal(DB.BattleDB.GetBattleByID(battleID).mapID, BattleInitData.map.ID);
			Assert.Equal(team, BattleInitData.heroes.Select(c => c.unitID).ToArray());
			Assert.InRange(StaminaManager.Instance.GetStamina(), left, left + 0.5f);
		}
		finally
		{
			Restore();
			if (VillageManager.Instance == null)
				PostBattleClearManager.Instance.EnterVillage();
			World.Village();
		}
	}

	[Fact]
	public void ShortStaminaRefusesTheBattleAndOffersStamina()
	{
		menu_Map map = OpenMap();
		int battleID = map.GetBattleID();
		JObject marker = new JObject { { "stamina", 0 } };
		GameServer.Server.Record.pending["battle.battleStart"] = marker;
		StaminaManager.Instance.UpdateStamina(DB.BattleDB.GetBattleStaminaCost(battleID) - 1, DBTimeHelper.GetCurrentDBTimestamp(), "test");
		try
		{
			map.ButtonOpenHeroPicker();
			Assert.False(map.heroPicker.gameObject.activeSelf);
			Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfPVEStamina));

			BattleStart.StartBattle(battleID, BlitzHelper.currentUser.units.Values.Take(2).ToList(), GameMode.Story);
			World.Until(() => false, 10);
			Assert.Same(marker, GameServer.Server.Record.pending["battle.battleStart"]);
			Assert.True(PreBattleClearManager.Instance.IsDone());
			Assert.NotNull(VillageManager.Instance);
		}
		finally
		{
			Restore();
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_OutOfPVEStamina);
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Map);
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void QuickLootClaimsTheLootForItsTokensAndIsRefusedWithoutThem(bool hasTokens)
	{
		menu_Map map = OpenMap();
		int cost = DB.BattleDB.GetQuickLootCost(map.GetBattleID());
		LocalUser user = BlitzHelper.currentUser;
		int items = user.items.ContainsKey(2) ? user.items[2] : 0;
		JObject decided = new JObject { { "quickLootStamina", 0 }, { "quickLootStaminaTimestamp", DBTimeHelper.GetCurrentDBTimestamp() }, { "itemsAdded", new JArray(new JObject { { "itemID", 2 }, { "quantity", 1 } }) } };
		GameServer.Server.Record.pending["battle.quickLoot"] = decided;
		QuickLootStaminaManager.Instance.UpdateQuickLootStamina(hasTokens ? cost : cost - 1, DBTimeHelper.GetCurrentDBTimestamp(), "test");
		try
		{
			map.ButtonQuickMenu();
			DB.SubMenu_QuickLoot quickLoot = map.m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>();
			Assert.True(World.Until(() => quickLoot.gameObject.activeInHierarchy));
			quickLoot.ButtonGO();
			if (hasTokens)
			{
				Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
				Assert.Equal(items + 1, user.items[2]);
				Assert.InRange(QuickLootStaminaManager.Instance.GetQuickLootStamina(), 0f, 0.5f);
			}
			else
			{
				Assert.True(World.Until(() => quickLoot.OutOfLootTokensTooltip.activeSelf));
				Assert.Same(decided, GameServer.Server.Record.pending["battle.quickLoot"]);
				Assert.True(quickLoot.m_ButtonStart.interactable);
			}
		}
		finally
		{
			GameServer.Server.Record.pending.Remove("battle.quickLoot");
			QuickLootStaminaManager.Instance.UpdateQuickLootStamina(QuickLootStaminaManager.Instance.GetQuickLootStaminaMax(), DBTimeHelper.GetCurrentDBTimestamp(), "test");
			Restore();
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_RewardSequence);
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Map);
		}
	}

	[Theory]
	[InlineData(3f, 0L, 3f)]
	[InlineData(3f, 10000000L, -1f)]
	[InlineData(1000f, 10000000L, 1000f)]
	public void StaminaRegeneratesUpToTheCapAndKeepsAnExcess(float stored, long secondsAgo, float expected)
	{
		World.Village();
		StaminaManager.Instance.UpdateStamina(stored, DBTimeHelper.GetCurrentDBTimestamp() - secondsAgo, "test");
		try
		{
			Assert.Equal(expected < 0 ? StaminaManager.Instance.GetStaminaMax() : expected, StaminaManager.Instance.GetStamina(), 1);
		}
		finally
		{
			FillStamina();
		}
	}
}
