/*
 * Static entry points fill the shared BattleInitData state for each game mode and then pass
 * control to PreBattleClearManager.EnterBattle. Each one starts with BattleInitData.Reset, so
 * nothing carries over from an earlier battle. The battle-ID path checks stamina and builds waves
 * from the database. It shows a loading screen and asks the server for a battle-over key through
 * BattleStartAuthentication, which also applies invasion phases that match. During the tutorial,
 * that key is cached in PlayerPrefs, so a repeat start skips the server call.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using Newtonsoft.Json;
using ServerObjects;

public class BattleStart
{
	public static void StartBattle (int bID, List<Character> heroes, GameMode gameMode, string eventID = null)
	{
		// An unknown battle ID logs an error and returns before any state is reset.
		if (!DB.BattleDB.GetAllBattles ().ContainsKey(bID)) {
			Debug.LogError ("Battle : " + bID + " not found");
			return;
		}

		DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetAllBattles()[bID];
		int staminaCost = battle.staminaCost;
		// If the stamina check fails, the method returns and BattleInitData stays untouched.
		if (!BlitzHelper.currentUser.UserHasResources (LocalUser.UserResoureType.staminaPVE,staminaCost, true))
			return;
		
		BattleInitData.Reset ();
		BattleInitData.gameMode = gameMode;

		Dictionary<int, List<Character> > enemies = GSBattleEnemy.GetBattleEnemies (bID);

		BattleInitData.SetBattleID (bID);
		BattleInitData.map = DB.MapDB.getMap (battle.mapID);
		BattleInitData.zoneID = battle.zoneID;
		BattleInitData.heroes = heroes;
		BattleInitData.enemies = new List<Character[]> ();
		BattleInitData.battleHasBeenBeatenBefore = DB.BattleDB.BattleIsBeaten (bID);
		BattleInitData.eventID = eventID;

		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.guild != null) {
			BattleInitData.playerGuildTitanInfo = BlitzHelper.currentUser.guild.guildInfo;
		}

		// Dictionary key order is not guaranteed, so the wave keys are sorted first. Keys {3,1,2}
		// become list positions 0,1,2, and gaps collapse: keys {1,3} become positions 0 and 1.
		List<int> waveIndices = enemies.Keys.ToList ();
		waveIndices.Sort ();

		foreach (int waveIndex in waveIndices) {
			BattleInitData.enemies.Add (enemies [waveIndex].ToArray());
		}

		Singleton<LoadingManager>.Instance.ShowBigLoad (null, -1f, null, GameState.Battle, GameMode.Story);
		// EnterBattle is passed as the callback, so entering the battle waits for the server reply
		// or for the cached key. The context is "event" only for ChallangeEvent.
		BattleStartAuthentication (battle.ID, heroes.Select (c => {
			return c.unitID;
		}).ToList (), Singleton<PreBattleClearManager>.Instance.EnterBattle, gameMode == GameMode.ChallangeEvent ? "event" : null);
	}

	public static void BattleStartAuthentication (int battleID, List<int> unitIDs, System.Action onComplete = null, string context = null)
	{
		if (PlayerPrefs.HasKey ("BattleStartAuthenticationSaved")) {
			SavedBattleStart saved = JsonConvert.DeserializeObject<SavedBattleStart> (PlayerPrefs.GetString ("BattleStartAuthenticationSaved"));
			// A cached start matches when the battle ID is the same and the unit IDs form the same
			// set, ignoring order and duplicates. For example, saved [5,7] matches [7,5]. A match
			// reuses the key and skips both the server call and the clearing of eventStories.
			if (saved.battleID == battleID && new HashSet<int> (saved.unitIDs).SetEquals (unitIDs)) {
				BattleInitData.battleOverKey = saved.battleOverKey;
				if (onComplete != null) {
					onComplete ();
				}
				return;
			}
		}

		// This clears event stories from earlier runs before invasion phases can add new ones.
		BattleInitData.eventStories.Clear ();

		// Records the account XP progress and level as they stand before the battle, under the
		// AccountLevelDB keys.
		PlayerPrefs.SetFloat (DB.AccountLevelDB.S_PlayerPctToLevelBeforeBattle, DB.AccountLevelDB.GetExpPctToNextLevel ());
		PlayerPrefs.SetString (DB.AccountLevelDB.S_PlayerTextToLevelBeforeBattle, DB.AccountLevelDB.GetExpTextToNextLevel ());
		PlayerPrefs.SetInt (DB.AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel());

		ServerManager.Instance.SendMSG_battleStart (battleID, unitIDs, (ServerObj_Response resp) => {
			// Success needs all four: a response, its success flag, no error and a battle-over
			// key. Anything else goes to the error popup.
			if (resp != null && resp.success && resp.error == null && resp.battleOverKey != null) {
				BattleInitData.battleOverKey = resp.battleOverKey;
				BattleInitData.stealTokenCounts = resp.stealTokenCounts;
				// Only tutorial starts are cached for reuse.
				if (IntroTutorialManager.isTutorial) {
					SavedBattleStart toSave = new SavedBattleStart (battleID, unitIDs, resp.battleOverKey);
					PlayerPrefs.SetString ("BattleStartAuthenticationSaved", JsonConvert.SerializeObject (toSave));
				}

				int cost = DB.BattleDB.GetBattleStaminaCost(battleID);
				Singleton<AnalyticsManager>.Instance.DoBattleStart(resp, context, "pve", battleID, unitIDs, cost);

				if (resp.invasion != null && resp.invasion.Count > 0) {
					foreach (ServerObjects.invasion invasion in resp.invasion.Values) {
						// An invasion applies only when the user's level lies within min_level to
						// max_level, both inclusive.
						if (BlitzHelper.currentUser.GetLevel () >= invasion.min_level && BlitzHelper.currentUser.GetLevel () <= invasion.max_level) {
							if (invasion.phases != null) {
								foreach (ServerObjects.InvasionPhase invasionPhase in invasion.phases.Values) {
									bool doAdd = false;

									// A phase matches on battle_id when that ID is positive.
									// Otherwise it matches on the battle's name together with the
									// difficulty flag indexed by the battle's difficulty.
									if (invasionPhase.battle_id > 0) {
										doAdd = battleID == invasionPhase.battle_id;
									} else {
										DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByID(battleID);
										doAdd = battle.name == invasionPhase.battle_name && invasionPhase.battleDifficulties [battle.difficulty];
									}

									if (doAdd) {
										List<Character> phaseEnemies = new List<Character> ();
										for (int i = 0; i < invasionPhase.enemies.Count; i++) {
											phaseEnemies.Add (GSBattleEnemy.CreateCharacter (invasionPhase.enemies [i], 0));
										}

										// Phase waves count from 1. A wave is replaced only if it
										// exists: wave 3 against 2 waves skips the replacement,
										// but the ally and the story are still added.
										if (BattleInitData.enemies.Count >= invasionPhase.wave) {
											BattleInitData.enemies [invasionPhase.wave - 1] = phaseEnemies.ToArray ();
											BattleInitData.waveHasEventBanner [invasionPhase.wave - 1] = true;
										}

										if (!string.IsNullOrEmpty (invasionPhase.ally_id)) {
											BattleInitData.heroes.Add (GSBattleEnemy.CreateCharacter (invasionPhase.ally_id, invasionPhase.wave));
										}

										if (invasionPhase.story != null) {
											BattleInitData.eventStories.Add (invasionPhase.wave - 1, invasionPhase.story);
										}
									}
								}
							}
						}
					}
				}
			} else {
				if (resp != null && resp.error != null) {
					Debug.LogError ("Error starting battle: " + resp.error);
				}
				// On failure, pressing OK flees an open battle-options menu if there is one. If
				// not, it flags the battle as canceled.
				PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Connection_ErrorStartingBattle, ScriptLocalization.TXT_SCRIPTS_Connection_PleaseRetryBattleLater, () => {
					menu_BattleOptions battleOptions = GameObject.FindObjectOfType<menu_BattleOptions>();
					if (battleOptions != null) {
						battleOptions.FleeNoQuestionsAsked();
					} else {
						BattleInitData.battleCanceled = true;
					}
 				});
			}
			
			// This runs after success and failure alike, so EnterBattle is reached either way.
			if (onComplete != null) {
				onComplete ();
			}
		});
	}

	/// <summary>
	/// Waits one frame at a time until the game is in the Battle state with a BattleManager. It
	/// then waits until a battle-options menu exists, and flees through it.
	/// </summary>
	private IEnumerator WaitAndFlee ()
	{
		while (GameStateManager.GetGameState () != GameState.Battle || BattleManager.Instance () == null) {
			yield return null;
		}

		while (GameObject.FindObjectOfType<menu_BattleOptions>() == null) {
			yield return null;
		}

		menu_BattleOptions battleOptions = GameObject.FindObjectOfType<menu_BattleOptions>();

		battleOptions.Flee ();
	}

	/// <summary>
	/// Arena setup has a single enemy wave and a fixed map. There is no stamina check and no server
	/// authentication.
	/// </summary>
	public static void StartMultBattle (List<Character> heroes, List<Character> enemies, Dictionary<int, int> stealTokenCounts, int pvpID = 0, ServerObjects.pvpOppData opponent = null, bool pvpFaked = false)
	{
		BattleInitData.Reset ();
		BattleInitData.gameMode = GameMode.Arena;
		BattleInitData.SetBattleID (-10);
		BattleInitData.areaName = ScriptLocalization.TXT_UI_Village_Arena.ToUpper ();
		BattleInitData.map = DB.MapDB.getMap (113);
		BattleInitData.heroes = heroes;
		BattleInitData.enemies = new List<Character[]> ();

		BattleInitData.enemies.Add (enemies.ToArray ());

		BattleInitData.pvpOpponentData = opponent;
		BattleInitData.opponentGuildTitanInfo = opponent.guildCurrentTitanInfo;
		BattleInitData.playerTrophies = BlitzHelper.currentUser.pvpTrophies;
		BattleInitData.stealTokenCounts = stealTokenCounts;

		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.guild != null) {
			BattleInitData.playerGuildTitanInfo = BlitzHelper.currentUser.guild.guildInfo;
		}

		// Brawl ranks are filled in from a callback, while EnterBattle below is called without
		// waiting for it. A user missing from the brawl gets rank 0. A null brawl leaves both
		// ranks as Reset left them.
		Singleton<BrawlManager>.Instance.GetBrawl((Brawl brawl) => {
			if (brawl == null) {
				return;
			}

			BrawlUser player = brawl.UserByID(BlitzHelper.currentUser.ID);
			if (player != null) {
				BattleInitData.playerBrawlRank = player.rank;
			} else {
				BattleInitData.playerBrawlRank = 0;
			}

			BrawlUser opponentBrawlUser = brawl.UserByID(BattleInitData.pvpOpponentData.userID);
			if (opponentBrawlUser != null) {
				BattleInitData.opponentBrawlRank = opponentBrawlUser.rank;
			} else {
				BattleInitData.opponentBrawlRank = 0;
			}
		}, null, false);

		BattleInitData.pvpID = pvpID;
		BattleInitData.pvpFaked = pvpFaked;

		Singleton<PreBattleClearManager>.Instance.EnterBattle ();
	}

	/// <summary>
	/// Tournament setup clears both guild titan infos. Trophies and rank come from the tournament
	/// state when it exists, and are 0 otherwise. The opponent's rank is 0 and pvpID is fixed at 1.
	/// </summary>
	public static void StartTournamentBattle (List<Character> heroes, List<Character> enemies, Dictionary<int, int> stealTokenCounts, ServerObjects.pvpOppData opponent, int mapID)
	{
		BattleInitData.Reset ();
		BattleInitData.gameMode = GameMode.Tournament;
		BattleInitData.SetBattleID (-10);
		BattleInitData.areaName = ScriptLocalization.TXT_UI_Village_Arena.ToUpper ();
		BattleInitData.map = DB.MapDB.getMap (mapID);
		BattleInitData.heroes = heroes;
		BattleInitData.enemies = new List<Character[]> ();

		BattleInitData.enemies.Add (enemies.ToArray ());

		BattleInitData.pvpOpponentData = opponent;
		BattleInitData.opponentGuildTitanInfo = null;
		BattleInitData.stealTokenCounts = stealTokenCounts;
		BattleInitData.playerGuildTitanInfo = null;
		BattleInitData.playerTrophies = 0;
		BattleInitData.playerBrawlRank = 0;

		if (TournamentEvent.currentState != null) {
			BattleInitData.playerTrophies = TournamentEvent.currentState.personalTrophies;
			BattleInitData.playerBrawlRank = TournamentEvent.currentState.personalRank;
		}

		BattleInitData.opponentBrawlRank = 0;
		BattleInitData.pvpID = 1;
		BattleInitData.pvpFaked = false;

		Singleton<PreBattleClearManager>.Instance.EnterBattle ();
	}

	/// <summary>
	/// Builds the waves the same way as StartBattle, sorting the keys into list order, but with no
	/// stamina check or server call.
	/// </summary>
	public static void StartDraftDungeonBattle (List<Character> heroes, Dictionary<int, List<Character>> enemies, int mapID)
	{
		BattleInitData.Reset ();
		BattleInitData.gameMode = GameMode.DraftDungeon;
		BattleInitData.SetBattleID (-10);
		BattleInitData.areaName = ScriptLocalization.TXT_UI_Village_Arena.ToUpper ();
		BattleInitData.map = DB.MapDB.getMap (mapID);
		BattleInitData.heroes = heroes;

		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.guild != null) {
			BattleInitData.playerGuildTitanInfo = BlitzHelper.currentUser.guild.guildInfo;
		}

		BattleInitData.enemies = new List<Character[]> ();
		List<int> waveIndices = enemies.Keys.ToList ();
		waveIndices.Sort ();

		foreach (int waveIndex in waveIndices) {
			BattleInitData.enemies.Add (enemies [waveIndex].ToArray ());
		}

		Singleton<PreBattleClearManager>.Instance.EnterBattle ();
	}

	/// <summary>
	/// This is the JSON shape stored in PlayerPrefs for a cached tutorial start. The empty
	/// constructor gives Newtonsoft a way to create the object when reading it back.
	/// </summary>
	private class SavedBattleStart
	{
		public int battleID;
		public List<int> unitIDs;
		public string battleOverKey;

		public SavedBattleStart ()
		{
		}

		public SavedBattleStart (int battleID, List<int> unitIDs, string battleOverKey)
		{
			this.battleID = battleID;
			this.unitIDs = unitIDs;
			this.battleOverKey = battleOverKey;
		}
	}
}
