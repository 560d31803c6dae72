/*
 * Builds a test screen for choosing up to four player heroes, a map, and either up to five custom
 * enemies or a predefined battle, then launches a battle from those choices. Setup fills each
 * slot's character list and restores the area, battle and full-AI choices from PlayerPrefs, saving
 * them again whenever they change. FightPressed starts a coroutine that waits for the loading
 * fade, writes the choices into the static BattleInitData and asks PreBattleClearManager to enter
 * battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class menu_BattleTester : MonoBehaviour
{
	public listItem_BattleTesterHeroSelect playerTeam1;

	public listItem_BattleTesterHeroSelect playerTeam2;

	public listItem_BattleTesterHeroSelect playerTeam3;

	public listItem_BattleTesterHeroSelect playerTeam4;

	public listItem_BattleTesterHeroSelect enemyTeam1;

	public listItem_BattleTesterHeroSelect enemyTeam2;

	public listItem_BattleTesterHeroSelect enemyTeam3;

	public listItem_BattleTesterHeroSelect enemyTeam4;

	public listItem_BattleTesterHeroSelect enemyTeam5;

	public submenu_BattleTesterHeroInfo heroInfo;

	public Dropdown areaDropdown;

	public Dropdown battleDropdown;

	public Toggle fullAIToggle;

	private List<listItem_BattleTesterHeroSelect> playerTeamSelect;

	private List<listItem_BattleTesterHeroSelect> enemyTeamSelect;

	public void Setup()
	{
		playerTeamSelect = new List<listItem_BattleTesterHeroSelect> { playerTeam1, playerTeam2, playerTeam3, playerTeam4 };
		enemyTeamSelect = new List<listItem_BattleTesterHeroSelect> { enemyTeam1, enemyTeam2, enemyTeam3, enemyTeam4, enemyTeam5 };
		bool sortedAlphabetically = false;
		if (PlayerPrefs.HasKey("BattleTesterCharacterSortedAlphabetically"))
		{
			sortedAlphabetically = PlayerPrefs.GetInt("BattleTesterCharacterSortedAlphabetically") == 1;
		}
		FillCharacterSelect(sortedAlphabetically);
		areaDropdown.ClearOptions();
		// Map names fill the area dropdown, and StartFight later finds the map again from the
		// caption text, so each name also serves as the lookup key.
		areaDropdown.AddOptions((from x in DB.MapDB.getAllMaps().Values
		select new Dropdown.OptionData(x.name)).ToList());
		if (PlayerPrefs.HasKey("BattleTesterAreaIndex"))
		{
			// The saved value is a position in the list, not a name, so it selects whichever map
			// sits at that position now.
			areaDropdown.value = PlayerPrefs.GetInt("BattleTesterAreaIndex");
		}
		areaDropdown.onValueChanged.AddListener(delegate(int val)
		{
			PlayerPrefs.SetInt("BattleTesterAreaIndex", val);
		});
		battleDropdown.ClearOptions();
		// Option 0 is the custom battle, so every predefined battle sits one position later than
		// in GetAllBattles. StartFight undoes that offset with value - 1.
		battleDropdown.AddOptions(new List<string> { "Custom" });
		battleDropdown.AddOptions((from x in DB.BattleDB.GetAllBattles().Values
		select new Dropdown.OptionData(x.ID + " - " + x.localizedDisplayName)).ToList());
		if (PlayerPrefs.HasKey("BattleTesterBattleIndex"))
		{
			battleDropdown.value = PlayerPrefs.GetInt("BattleTesterBattleIndex");
		}
		battleDropdown.onValueChanged.AddListener(delegate(int val)
		{
			PlayerPrefs.SetInt("BattleTesterBattleIndex", val);
			foreach (listItem_BattleTesterHeroSelect item in enemyTeamSelect)
			{
				// Enemy slots can only be edited for the custom battle, because a predefined
				// battle supplies its own enemies.
				item.dropdown.interactable = val == 0;
			}
		});
		// Applies the same rule once for the restored selection, since the listener only fires on
		// later changes.
		foreach (listItem_BattleTesterHeroSelect item in enemyTeamSelect)
		{
			item.dropdown.interactable = battleDropdown.value == 0;
		}
		fullAIToggle.isOn = false;
		if (PlayerPrefs.HasKey("BattleTesterFullAI"))
		{
			fullAIToggle.isOn = PlayerPrefs.GetInt("BattleTesterFullAI") == 1;
		}
		fullAIToggle.onValueChanged.AddListener(delegate(bool on)
		{
			PlayerPrefs.SetInt("BattleTesterFullAI", (!on) ? 0 : 1);
		});
		base.gameObject.SetActive(true);
	}

	private void FillCharacterSelect(bool sortedAlphabetically = false)
	{
		// Player slots come first, so the indexes passed to Setup run 0-3 for players and 4-8 for
		// enemies.
		List<listItem_BattleTesterHeroSelect> list = new List<listItem_BattleTesterHeroSelect>(playerTeamSelect);
		list.AddRange(enemyTeamSelect);
		List<listItem_BattleTesterHeroSelect.Entry> list2 = new List<listItem_BattleTesterHeroSelect.Entry>(GSStaticData<GSCharacter>.data.Count + 1);
		// Entry 0 is "None" with a null character, which StartFight filters out, leaving that slot
		// empty.
		list2.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData("None"), null));
		List<GSCharacter> source = GSStaticData<GSCharacter>.data.Values.Where((GSCharacter x) => !string.IsNullOrEmpty(x.resourceName)).ToList();
		if (sortedAlphabetically)
		{
			// Sorts on display name and name joined by a space, the same text the option shows
			// before the ID.
			source = (from c in source
			orderby c.localizedDisplayName + " " + c.localizedName
			select c).ToList();
		}
		foreach (GSCharacter item in source)
		{
			list2.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData(item.localizedDisplayName + " " + item.localizedName + " (" + item.id + ")"), item));
		}
		for (int i = 0; i < list.Count; i++)
		{
			listItem_BattleTesterHeroSelect currentListItem = list[i];
			// Every slot shares the same entry list and reports the character it picks to the info
			// panel.
			currentListItem.Setup(i, list2, delegate(Character c, listItem_BattleTesterHeroSelect listItem)
			{
				heroInfo.Setup(c, listItem);
			});
		}
	}

	private void OnHeroSelected(Character c)
	{
	}

	public void FightPressed()
	{
		StartCoroutine(StartFight());
	}

	private IEnumerator StartFight()
	{
		Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1f, null, GameState.None, GameMode.None);
		// Choices are read only after the fade has finished.
		while (Singleton<LoadingManager>.Instance.isFading)
		{
			yield return null;
		}
		DB.BattleDB.BattleDBItem battle = null;
		DB.MapDB.MapItem map = DB.MapDB.getMap(areaDropdown.captionText.text);
		if (battleDropdown.value == 0)
		{
			// A custom battle is one wave built from the filled enemy slots in slot order. For
			// example, filling slots 1 and 3 gives one wave of two characters.
			BattleInitData.enemies = new List<Character[]>
			{
				(from x in enemyTeamSelect
				select x.character into x
				where x != null
				select x).ToArray()
			};
		}
		else
		{
			// Relies on GetAllBattles enumerating in the same order it did when the dropdown was
			// filled.
			battle = DB.BattleDB.GetAllBattles().Values.ToList()[battleDropdown.value - 1];
			BattleInitData.enemies = GSBattleEnemy.GetBattleEnemies(battle.ID).Values.Select((List<Character> x) => x.ToArray()).ToList();
		}
		if (map == null)
		{
			yield break;
		}
		BattleInitData.map = map;
		// Custom battles pass -10 as their ID and use the upper-cased arena text as the level name
		// and area name.
		BattleInitData.SetBattleID((battle != null) ? battle.ID : -10);
		BattleInitData.levelName = ((battle != null) ? battle.localizedDisplayName : ScriptLocalization.TXT_UI_Village_Arena.ToUpper());
		BattleInitData.areaName = ((battle == null || !DB.BattleDB.s_BattleZones.ContainsKey(battle.zoneID)) ? ScriptLocalization.TXT_UI_Village_Arena.ToUpper() : DB.BattleDB.s_BattleZones[battle.zoneID].localizedName);
		BattleInitData.heroes = (from x in playerTeamSelect
		select x.character into x
		where x != null
		select x).ToList();
		BattleInitData.isBattleTest = true;
		BattleInitData.fullAIOverride = fullAIToggle.isOn;
		Singleton<PreBattleClearManager>.Instance.EnterBattle();
		// Waits until the game is in the battle state and a battle manager exists, then resets the
		// base time scale to 1.
		while (GameStateManager.GetGameState() != GameState.Battle || ((UnityEngine.Object)BattleManager.Instance() == (UnityEngine.Object)null))
		{
			yield return null;
		}
		Core.TimeScaleManager.SetBaseTimeScale(1f);
	}

	public void DevStartButton()
	{
		SceneManager.LoadScene("real_start_scene");
	}

	public void SortAlphabetically()
	{
		// The chosen order is saved so that Setup rebuilds the lists the same way next time.
		FillCharacterSelect(sortedAlphabetically: true);
		PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 1);
	}

	public void SortInDataOrder()
	{
		FillCharacterSelect();
		PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 0);
	}
}
