using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
	/// <summary>Fights the map's mission with the player's heroes of these classes (as many as the team select takes when none is named), with auto battle, to its end (a won battle: to the server's answer).</summary>
	internal static void RunStoryBattle(JObject serverResult, params int[] classIDs)
	{
		menu_Map map = MapTests.OpenMap();
		GameServer.Server.Record.pending["battle.battleOver"] = serverResult;
		MapTests.Fight(map, classIDs);
		AutoBattle(true);
		Assert.True(World.Until(() => BattleManager.IsBattleOver() && (BattleUIManager.Instance().BattleOverResponseReceived || !BattleManager.DidPlayerWin()), 6000));
	}

	/// <summary>Once the battle has begun, turns auto battle on or off with the battle options' button, as the player does.</summary>
	internal static void AutoBattle(bool on)
	{
		Assert.True(World.Until(() => BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION || BattleManager.GetCurrentState() == BattleManager.BattleState.CPU_SKILL_SELECTION, 1200));
		if (menu_BattleOptions.IsAutoBattleOn() != on)
			menu_BattleOptions.Get().m_AutoBattleButton.onClick.Invoke();
		Assert.Equal(on, menu_BattleOptions.IsAutoBattleOn());
	}

	/// <summary>Leaves the battle by the results screen's village button, as the player does.</summary>
	internal static void BackToVillage()
	{
		BattleUIManager.Instance().rewardSequencePVE.ButtonVillage();
		Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
	}

	/// <summary>Flees the battle through the battle options and the confirmation's quit button.</summary>
	internal static void Flee()
	{
		menu_BattleOptions.Get().m_QuitButton.onClick.Invoke();
		PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Last().m_LeftButton.onClick.Invoke();
		Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
	}

	/// <summary>A hero's turn played by hand: the skill panel shows its skills, a tap on the selected one uses it on the default target; auto battle then wins the rest.</summary>
	[Fact]
	public void StoryBattleFromTheMapIsPlayedByHandThroughTheSkillPanelAndWon()
	{
		menu_Map map = MapTests.OpenMap();
		GameServer.Server.Record.pending["battle.battleOver"] = JObject.Parse("{'curAdded':[{'currencyType':2,'amount':60}]}");
		MapTests.Fight(map);
		AutoBattle(false);
		BattleManager battle = BattleManager.Instance();
		SkillSelectionPanelBehaviour panel = BattleUIManager.Instance().skillSelectionPanel;
		Assert.True(World.Until(() => BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION, 1200));
		BattleCharacter hero = battle.characterTurnManager.activeCharacter, target = battle.skillManager.m_TargetedCharacter;
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal(hero.activeSkills.Count, panel.m_SkillButtons.Count(b => b.gameObject.activeSelf));
		Assert.False(target.isHeroTeam);
		// The bottom panel's more info opens the skill info popup on the first tap; the next closes it.
		TeamPanel info = BattleUIManager.Instance().bottomPanel;
		info.ButtonShowMoreInfo();
		Assert.True(World.Until(() => info.skillInfoPopup.activeSelf && info.closeSkillInfoPopup.activeSelf));
		info.ButtonShowMoreInfo();
		Assert.False(info.closeSkillInfoPopup.activeSelf);

		panel.m_SkillButtons[0].onClick.Invoke(); // the first skill is selected: a tap on it uses it
		Assert.True(World.Until(() => battle.characterTurnManager.activeCharacter != hero, 600));
		Assert.Same(hero.activeSkills[0], hero.lastUsedSkill.skill);
		Assert.Same(target, hero.lastUsedSkill.primaryTarget);

		AutoBattle(true);
		Assert.True(World.Until(() => BattleManager.IsBattleOver() && BattleUIManager.Instance().BattleOverResponseReceived, 6000));
		Assert.True(BattleManager.DidPlayerWin());
		Assert.True(BattleInitData.lastBattleWon);
		Assert.Equal(3, battle.defeatedEnemies.Count);
		Assert.Equal(60, BattleOverData.currencyGained[0].amount);
		BackToVillage();
		MapTests.Restore();
	}
}
