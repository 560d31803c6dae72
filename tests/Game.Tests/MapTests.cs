using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MapTests
{
	/// <summary>The player's four heroes and the coast's first two battles won: the server's record holds them, and a login (the game launched again) brings them to the player.</summary>
	internal static void Heroes()
	{
		World.Village();
		if (BlitzHelper.currentUser.units.ContainsKey(7004))
			return;
		for (int classID = 1; classID <= 4; classID++)
			GameServer.Server.Record.units[7000 + classID] = new JObject { { "unitID", 7000 + classID }, { "classID", classID }, { "exp", 0 }, { "rank", 1 } };
		foreach (int battleID in new[] { 1, 2 })
			GameServer.Server.Record.keys[DB.BattleDB.GetBattleByID(battleID).winKey] = 1;
		World.Relaunch();
		Assert.True(BlitzHelper.currentUser.units.ContainsKey(7004));
	}

	/// <summary>Opens the map from the village and picks a mission of its first location with the mission's button.</summary>
	internal static menu_Map OpenMap(int mission = 0)
	{
		Heroes();
		VillageManager.Instance.ButtonMap();
		menu_Map map = VillageManager.Instance.GetMenu<menu_Map>();
		Assert.True(World.Until(() => map.GetBattleID() > 0));
		map.GetComponentsInChildren<MapMissionPanel>()[mission].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
		Assert.Equal(mission + 1, map.GetBattleID());
		return map;
	}

	/// <summary>Opens the team select, picks the heroes of these classes (all when none is named) and fights.</summary>
	internal static int[] Fight(menu_Map map, params int[] classIDs)
	{
		map.ButtonOpenHeroPicker();
		subMenu_HeroPicker picker = map.heroPicker;
		Assert.True(picker.gameObject.activeSelf);
		// The last team is remembered: its slots are cleared first; a panel's tap then picks its hero.
		for (int slot = 0; slot < picker.GetSelectedUnits().Length; slot++)
			picker.ButtonClearSlot(slot);
		foreach (MapHeroPanel panel in picker.GetComponentsInChildren<MapHeroPanel>().Where(p => p.GetUnitID() > 0))
			if (classIDs.Length == 0 || classIDs.Contains(BlitzHelper.currentUser.units[panel.GetUnitID()].classID))
				panel.m_InfoButton.onClick.Invoke();
		int[] team = picker.GetSelectedUnits().Where(u => u > 0).ToArray();
		picker.ButtonFight();
		Assert.True(World.Until(() => GameStateManager.GetGameState() == GameState.Battle && PreBattleClearManager.Instance.IsDone() && menu_BattleOptions.Get() != null));
		return team;
	}

	/// <summary>What the server reports of the player's stamina and quick loot tokens, as any answer carries them.</summary>
	internal static void ServerReports(float stamina, float quickLoot, long secondsAgo = 0)
	{
		long at = DBTimeHelper.GetCurrentDBTimestamp() - secondsAgo;
		string json = new JObject { { "success", true }, { "stamina", stamina }, { "staminaTimestamp", at }, { "quickLootStamina", quickLoot }, { "quickLootStaminaTimestamp", at } }.ToString();
		new ServerResponseHandler().ProcessWWWResponse("test", json, JsonConvert.DeserializeObject<ServerObjects.ServerObj_Response>(json), null);
	}

	/// <summary>Takes back what a map or battle test changed: the server's decisions, the heroes and won battles its record was given (the game launched again without them), the spent stamina and tokens (as the server reports them full).</summary>
	internal static void Restore()
	{
		GameServer.PlayerRecord record = GameServer.Server.Record;
		foreach (string cmd in new[] { "battle.battleStart", "battle.quickLoot", "battle.battleOver" })
			record.pending.Remove(cmd);
		if (record.units.Remove(7001) | record.units.Remove(7002) | record.units.Remove(7003) | record.units.Remove(7004))
		{
			foreach (int battleID in new[] { 1, 2 })
				record.keys.Remove(DB.BattleDB.GetBattleByID(battleID).winKey);
			World.Relaunch();
		}
		World.Village();
		ServerReports(StaminaManager.Instance.GetStaminaMax(), QuickLootStaminaManager.Instance.GetQuickLootStaminaMax());
	}

	[Fact]
	public void BattleFromTheMapSpendsTheStaminaTheServerReportsAndTooLittleRefusesTheNext()
	{
		menu_Map map = OpenMap();
		int battleID = map.GetBattleID(), cost = DB.BattleDB.GetBattleStaminaCost(battleID);
		GameServer.Server.Record.pending["battle.battleStart"] = new JObject { { "stamina", cost - 1 }, { "staminaTimestamp", DBTimeHelper.GetCurrentDBTimestamp() } };
		try
		{
			int[] team = Fight(map);
			Assert.Equal(BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("fourth slot") ? 3 : 4, team.Length);
			Assert.Equal(team, BattleInitData.heroes.Select(c => c.unitID).ToArray());
			Assert.Equal(battleID, BattleInitData.GetBattleID());
			Assert.Equal(DB.BattleDB.GetBattleByID(battleID).mapID, BattleInitData.map.ID);
			Assert.InRange(StaminaManager.Instance.GetStamina(), cost - 1, cost - 0.5f);

			BattleTests.Flee();

			map = OpenMap();
			map.ButtonOpenHeroPicker();
			Assert.False(map.heroPicker.gameObject.activeSelf);
			Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_OutOfPVEStamina));
			VillageManager.Instance.GetMenu<menu_OutOfPVEStamina>().CloseMenu();
			map.CloseMenu();
			Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)));
		}
		finally { Restore(); }
	}

	[Fact]
	public void QuickLootClaimsTheLootForItsTokensAndIsRefusedWithoutThem()
	{
		menu_Map map = OpenMap();
		LocalUser user = BlitzHelper.currentUser;
		int items = user.items.ContainsKey(2) ? user.items[2] : 0;
		GameServer.Server.Record.pending["battle.quickLoot"] = new JObject { { "quickLootStamina", 0 }, { "quickLootStaminaTimestamp", DBTimeHelper.GetCurrentDBTimestamp() },
			{ "itemsAdded", new JArray(new JObject { { "itemID", 2 }, { "quantity", 1 } }) } };
		try
		{
			map.ButtonQuickMenu();
			DB.SubMenu_QuickLoot quickLoot = map.m_QuickLoot.GetComponent<DB.SubMenu_QuickLoot>();
			Assert.True(World.Until(() => quickLoot.gameObject.activeInHierarchy));
			quickLoot.ButtonGO();
			Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
			Assert.Equal(items + 1, user.items[2]);
			Assert.InRange(QuickLootStaminaManager.Instance.GetQuickLootStamina(), 0f, 0.5f);
			VillageManager.Instance.GetMenu<RewardSequenceScreen>().CloseMenu();

			// No tokens left: refused before anything is sent.
			JObject next = new JObject { { "quickLootStamina", 0 } };
			GameServer.Server.Record.pending["battle.quickLoot"] = next;
			map.ButtonQuickMenu();
			Assert.True(World.Until(() => quickLoot.gameObject.activeInHierarchy));
			quickLoot.ButtonGO();
			Assert.True(World.Until(() => quickLoot.OutOfLootTokensTooltip.activeSelf));
			Assert.Same(next, GameServer.Server.Record.pending["battle.quickLoot"]);
			Assert.True(quickLoot.m_ButtonStart.interactable);
			quickLoot.ButtonTapToClose();
			map.CloseMenu();
			Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)));
		}
		finally { Restore(); }
	}

	/// <summary>
	/// A hero away on a side quest is shown away in the map's team select, also when a quest that
	/// holds no heroes (the server sends its units as []) comes before it in the player's list.
	/// </summary>
	[Fact]
	public void HeroAwayOnASideQuestIsShownAwayInTheTeamSelect()
	{
		Heroes();
		GameServer.PlayerRecord record = GameServer.Server.Record;
		int end = (int)GameServer.Server.Now() + 3600;
		record.sideQuests = new List<JObject> {
			new JObject { { "userSideQuestID", 61 }, { "sideQuestID", 1 }, { "units", new JArray() }, { "complete", 0 }, { "endTS", end } },
			new JObject { { "userSideQuestID", 62 }, { "sideQuestID", 1 }, { "units", new JArray(7001) }, { "complete", 0 }, { "endTS", end } } };
		try
		{
			// The village fetches the side quests after the login.
			World.Relaunch();
			Assert.True(World.Until(() => Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests().Count == 2));
			Assert.Null(Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests()[0].units);
			menu_Map map = OpenMap();
			map.ButtonOpenHeroPicker();
			Assert.True(map.heroPicker.gameObject.activeSelf);
			// The list holds every hero: the one on the quest is away on it, the others are free.
			ScrollBox2 list = map.heroPicker.GetComponentInChildren<ScrollBox2>();
			Assert.Equal(new[] { 62, 0, 0, 0 }, Enumerable.Range(7001, 4).Select(id => list.Find<MapHeroPanelData>(d => d.GetUnitID() == id).SideQuest?.userSideQuestID ?? 0));
			// The player scrolls the list to the hero: its panel shows it away.
			int index = list.FindIndex<MapHeroPanelData>(d => d.GetUnitID() == 7001);
			list.scrollRect.horizontalNormalizedPosition = (float)index / Mathf.Max(1, list.GetCount() - 1);
			MapHeroPanel away = null;
			Assert.True(World.Until(() => (away = list.GetComponentsInChildren<MapHeroPanel>().FirstOrDefault(p => p.GetUnitID() == 7001)) != null));
			Assert.Equal(62, away.currentUserSideQuest.userSideQuestID);
			Assert.True(away.awayOnQuest.activeSelf);
			map.CloseMenu();
			Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)));
		}
		finally
		{
			record.sideQuests = new List<JObject>();
			Restore();
		}
	}

	/// <summary>A hero picked into the team select and then sent on a side quest is not restored when the team select opens again: its slot is empty and its model is gone.</summary>
	[Fact]
	public void HeroSentOnASideQuestLeavesAnEmptySlotWhenTheTeamSelectOpensAgain()
	{
		try
		{
			menu_Map map = OpenMap();
			map.ButtonOpenHeroPicker();
			subMenu_HeroPicker picker = map.heroPicker;
			for (int slot = 0; slot < picker.GetSelectedUnits().Length; slot++)
				picker.ButtonClearSlot(slot);
			picker.GetComponentsInChildren<MapHeroPanel>().First(p => p.GetUnitID() == 7001).m_InfoButton.onClick.Invoke();
			Transform anchor = VillageManager.Instance.m_MapHeroWindows.m_Windows[0].m_HeroAnchor;
			Assert.True(World.Until(() => anchor.Cast<Transform>().Any(c => c.gameObject.activeInHierarchy)));
			picker.ButtonBack();
			GameServer.Server.Record.sideQuests = new List<JObject> { new JObject { { "userSideQuestID", 63 }, { "sideQuestID", 1 }, { "units", new JArray(7001) }, { "complete", 0 }, { "endTS", (int)GameServer.Server.Now() + 3600 } } };
			bool fetched = false;
			Singleton<SideQuestManager>.Instance.GetSideQuests(q => fetched = true);
			Assert.True(World.Until(() => fetched));
			map.ButtonOpenHeroPicker();
			Assert.Equal(subMenu_HeroPicker.INVALID_ID, picker.GetSelectedUnits()[0]);
			Assert.True(World.Until(() => !anchor.Cast<Transform>().Any(c => c.gameObject.activeInHierarchy)));
			map.CloseMenu();
			Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map)));
		}
		finally
		{
			GameServer.Server.Record.sideQuests = new List<JObject>();
			Restore();
		}
	}

	[Theory]
	[InlineData(3f, 0L, 3f)]
	[InlineData(3f, 10000000L, -1f)]
	[InlineData(1000f, 10000000L, 1000f)]
	public void StaminaRegeneratesUpToTheCapAndKeepsAnExcess(float stored, long secondsAgo, float expected)
	{
		World.Village();
		ServerReports(stored, 0f, secondsAgo);
		try
		{
			Assert.Equal(expected < 0 ? StaminaManager.Instance.GetStaminaMax() : expected, StaminaManager.Instance.GetStamina(), 1);
		}
		finally { Restore(); }
	}
}
