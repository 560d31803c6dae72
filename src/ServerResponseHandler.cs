/*
 * Applies a server reply to client state. ProcessWWWResponse first passes the raw text to
 * callback. If a parsed response exists, ProcessParsedResponse fans a successful reply out through
 * the Get* helpers to the currency, PvP, item, unit, key, pet, guild, stamina, schedule,
 * experience and event managers. A failed reply flagged as logged out or "invalid session" instead
 * shows a disconnect popup that restarts the game. processedCallback runs last, with the parsed
 * object, or with null when none was given.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ServerResponseHandler {

	/// <summary>
	/// The raw-text callback always runs before any parsed data is applied.
	/// </summary>
	public void ProcessWWWResponse( string source, string text, ServerObjects.ServerObj_Response respObj, Action<string> callback, Action<ServerObjects.ServerObj_Response> processedCallback = null ) {
		if( callback != null ) {  callback( text );  }
		if( respObj != null ) {
			ProcessParsedResponse( respObj, source, processedCallback );
		} else {
			if( processedCallback != null ) {  processedCallback( null );  }
		}
	}

	/// <summary>
	/// Each section checks its own field, so a reply carrying only some fields leaves the other
	/// state untouched. processedCallback receives the object on failure as well as on success.
	/// </summary>
	private void ProcessParsedResponse( ServerObjects.ServerObj_Response respObj, string source, Action<ServerObjects.ServerObj_Response> processedCallback = null ) {
		if( respObj.success ) {
			GetCurrencyChange(respObj, source);
			GetPvpData( respObj, source );
			GetItemUpdates( respObj, source );
			GetUnitsAdded(respObj, source);
			GetUnitsRemoved(respObj, source);
			GetKeysAdded( respObj, source );
            GetPetsData(respObj, source);
          
            InterpretGuildManager( respObj );

			// Guild gifts are applied only while a VillageManager exists; otherwise this reply's
			// gifts are not stored.
			if( respObj.gGifts != null && VillageManager.Instance != null ) {
				BlitzHelper.currentUser.SetGuildGifts( respObj.gGifts );
				VillageManager.Instance.m_TrackingBadgeList.UpdateBadges();
			}

			// Negative stamina or timestamp values count as absent. The update also waits for
			// DBTimeHelper to be initialized.
			if( respObj.stamina >= 0 && respObj.staminaTimestamp >= 0 && DBTimeHelper.initialized ) {
				StaminaManager.Instance.UpdateStamina( respObj.stamina, respObj.staminaTimestamp, source );
			}

			if( respObj.quickLootStamina >= 0 && respObj.quickLootStaminaTimestamp >= 0 && DBTimeHelper.initialized ) {
				QuickLootStaminaManager.Instance.UpdateQuickLootStamina( respObj.quickLootStamina, respObj.quickLootStaminaTimestamp, source );
			}

			if (respObj.unitData != null)
			{
				UnitManager.UnitsAltered(respObj.unitData, source);
			}

			// The event schedule is a server-only table, filled from the reply that carries it.
			if (respObj.schedule != null)
			{
				// This runs before GetEventProgress at the end, which looks up invasion events
				// through GSSchedule, so a reply carrying both fills the schedule first.
				GSStaticData<GSSchedule>.RuntimeFill(respObj.schedule);
			}

			if( respObj.userExpAdded != null && respObj.userExpAdded.Length > 0 ) {
              // Only the first entry of userExpAdded is applied.
              LevelManager.AddExp( respObj.userExpAdded[0] );
            }

            if (respObj.unitExp != null)
            {
             
                // Experience is captured before UnitsExpAdded changes it, because the gain is
                // computed against these earlier values. Unit IDs in unitExp must be distinct, as
                // Dictionary.Add throws on a repeated key.
                Dictionary<int, int> preUnitExp = new Dictionary<int, int>();
                for (int i = 0; i < respObj.unitExp.Length; ++i)
                {
                    if (BlitzHelper.currentUser.units.ContainsKey(respObj.unitExp[i].unitID))
                    {
                        preUnitExp.Add(respObj.unitExp[i].unitID, BlitzHelper.currentUser.units[respObj.unitExp[i].unitID].GetExperience());
                    }
                }

                UnitManager.UnitsExpAdded(respObj.unitExp, source);

                Dictionary<int, int> unitExpGained = new Dictionary<int, int>();
                for (int i = 0; i < respObj.unitExp.Length; ++i)
                {
                    if (BlitzHelper.currentUser.units.ContainsKey(respObj.unitExp[i].unitID))
                    {
                        // The exp in the reply is treated as the new total. For example, a unit at
                        // 120 with exp 150 in the reply records a gain of 30.
                        unitExpGained.Add(respObj.unitExp[i].unitID, respObj.unitExp[i].exp - preUnitExp[respObj.unitExp[i].unitID]);
                    }
                }
                // These battle results are overwritten only when the reply carries unitExp.
                BattleOverData.unitExpGained = unitExpGained;
                BattleOverData.battleID = respObj.battleID;
            }

            if (respObj.dailyHeroPieces != null && BlitzHelper.currentUser != null)
            {
                BlitzHelper.currentUser.dailyHeroPieces = respObj.dailyHeroPieces;
            }

            if (respObj.dailyHeroPiecesNew != null && BlitzHelper.currentUser != null)
            {
                BlitzHelper.currentUser.dailyHeroPiecesNew = respObj.dailyHeroPiecesNew;
            }

            // A timestamp of zero is treated as not sent.
            if (respObj.pvpChestResetTS != 0 && BlitzHelper.currentUser != null)
            {
                BlitzHelper.currentUser.pvpChestResetTS = respObj.pvpChestResetTS;
            }

            if (respObj.progressionEventProgress != null && BlitzHelper.currentUser != null)
            {
                BlitzHelper.currentUser.UpdateProgressionEventProgress(respObj.progressionEventProgress);
            }
            // New progression event data
            if (respObj.allProgressionEventProgress != null && BlitzHelper.currentUser != null)
            {
                // Each entry goes through the same update as the single-event field above.
                foreach (ProgressionEventProgress progress in respObj.allProgressionEventProgress.Values)
                {
                    BlitzHelper.currentUser.UpdateProgressionEventProgress(progress);
                }
            }

            GetUnitKeysAdded(respObj, source);
			GetEventProgress( respObj, source );
		} else if( respObj.loggedOut || respObj.error == "invalid session" ) {
			Debug.LogWarning("user was logged out.");
			LoadingManager.Instance.ShowBigLoad();
			PopupManager.Instance().NewOkayPopup( I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Disconnected, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected, () => {
					StartSceneManager.RestartGame();
			});
		}
		if( processedCallback != null ) {  processedCallback( respObj );  }
	}

	/// <summary>
	/// Both currency fields are applied when present, cur first.
	/// </summary>
	private void GetCurrencyChange( ServerObjects.ServerObj_Response respObj, string source ) {
		if( respObj != null && respObj.cur != null ) {
			CurrencyManager.updateCurrency( respObj.cur, source );
		}
		if( respObj != null && respObj.currency != null ) {
			CurrencyManager.updateCurrency( respObj.currency, source );
		}
	}

	private void GetItemUpdates( ServerObjects.ServerObj_Response respObj, string source ) {
		// Nets additions and removals per item before one UpdateItems call. For example, adding 3
		// of an item and removing 1 passes +2.
		if( respObj.itemsAdded == null && respObj.removedItems == null ) {  return;  }
		Dictionary<int, int> itemChanges = new Dictionary<int, int>();
		if( respObj.itemsAdded != null ) {
			foreach( ServerObjects.itemsAddedObj itemAdded in respObj.itemsAdded ) {
				if (!itemChanges.ContainsKey(itemAdded.itemID)) {
					itemChanges[itemAdded.itemID] = 0;
				}
				itemChanges[itemAdded.itemID] += itemAdded.quantity;
			}
		}
		if( respObj.removedItems != null ) {
			foreach( ServerObjects.itemsRemovedObj itemRemoved in respObj.removedItems ) {
				// Removals of items the user does not hold are skipped; additions are never
				// skipped.
				if( BlitzHelper.currentUser.items.ContainsKey( itemRemoved.itemID ) == false ) {  continue;  }
				if (!itemChanges.ContainsKey(itemRemoved.itemID)) {
					itemChanges[itemRemoved.itemID] = 0;
				}
				itemChanges[itemRemoved.itemID] -= itemRemoved.quantity;
			}
		}
		ItemManager.UpdateItems(itemChanges, source);
	}

	private void GetUnitsAdded( ServerObjects.ServerObj_Response respObj, string source) {
		if( respObj.unitsAdded != null ) {
			List<Character> characters = new List<Character>();
			foreach (var obj in respObj.unitsAdded) {
              GSCharacter gsCharacter = GSCharacter.ByClassID(obj.Value.classID);
				if (gsCharacter != null) {
					// The stored experience is the total that GSLevelExperience gives for the
					// level computed from the reply's exp, not the raw value. Unknown class IDs
					// are skipped.
					var levelLinear = GSLevelExperience.levelFromExperience(gsCharacter.rarity, obj.Value.exp);
					var exp = GSLevelExperience.total(levelLinear, gsCharacter.rarity);
					var character = Character.FromCharacter(GSCharacter.ByClassID(obj.Value.classID), exp, obj.Value.rank, obj.Value.unitID, obj.Value.unitKeys);
					characters.Add(character);
				}
			}
			if (characters.Count > 0) {
				UnitManager.addUnits(characters.ToArray(), source);
			}
		}
	}

	private void GetPvpData( ServerObjects.ServerObj_Response respObj, string source ) {
		// A trophy count of zero skips the update, leaving daily kills unchanged as well.
		if( respObj.numTrophies != 0 ) {  BlitzHelper.currentUser.pvpDailyKills = respObj.pvpDayKills;
                                          BlitzHelper.currentUser.pvpTrophies = respObj.numTrophies;
        }
	}

	private void GetUnitsRemoved( ServerObjects.ServerObj_Response respObj, string source ) {
		if( respObj.unitsRemoved != null ) {
			for( int i = 0; i < respObj.unitsRemoved.Length; ++i ) {
				UnitManager.removeUnit( respObj.unitsRemoved[i], source);
			}
		}
	}

    /// <summary>
    /// Applies additions, removals and upgrades, then unequips before the equip.
    /// </summary>
    private void GetPetsData(ServerObjects.ServerObj_Response respObj, string source)
    {
        if(respObj.petAdded != null && respObj.petAdded.Length > 0)
        {
            PetManager.addPets(respObj.petAdded, source);
        }
        if (respObj.petsRemoved != null)
        {
            for( int i =0; i < respObj.petsRemoved.Length; ++i )
            {
                PetManager.RemovePet(respObj.petsRemoved[i], source);
            }
        }
        if (respObj.petUpgraded != null) {
            PetManager.UpgradePet(respObj.petUpgraded, source);
        }
      
        if (respObj.petsUnequipped != null) {
            foreach (ServerObjects.PetUnequippedObj ret in respObj.petsUnequipped) {
                PetManager.UnequipPet(ret, source);
            }
        }
        if (respObj.petEquipped != null) {
            PetManager.EquipPet(respObj.petEquipped, source);
        }
    }

    private void GetKeysAdded( ServerObjects.ServerObj_Response respObj, string source ) {
		// An empty array is skipped as well as a null one.
		if( respObj.keysAdded != null && respObj.keysAdded.Length > 0 ) {
			KeyManager.addKeys( respObj.keysAdded, source );
        }
	}

	
	private void GetUnitKeysAdded( ServerObjects.ServerObj_Response respObj, string source ) {
		if( respObj.unitKeysAdded != null ) {
			for( int i = 0; i < respObj.unitKeysAdded.Length; ++i ) {
				UnitManager.addUnitKey( respObj.unitKeysAdded[i].unitID, respObj.unitKeysAdded[i].keyID, respObj.unitKeysAdded[i].quantity, source );
			}
		}
	}

	/// <summary>
	/// Challenge and store progress replace the user's records. Invasion progress is applied only
	/// to events already found in the schedule.
	/// </summary>
	private void GetEventProgress( ServerObjects.ServerObj_Response respObj, string source ) {
		ServerObjects.EventProgress eventsProgress = respObj.eventProgress;
		if (eventsProgress != null) {
			if( eventsProgress.challengeEventProgress != null ) {  BlitzHelper.currentUser.UpdateChallengeEventProgress( eventsProgress.challengeEventProgress );  }
			if( eventsProgress.storeEventProgress != null ) {  BlitzHelper.currentUser.UpdateStoreEventProgress( eventsProgress.storeEventProgress );  }
			
		}
		if( respObj.eventProgress != null ) {
			if( respObj.eventProgress.invasionEventProgress != null ) {
				foreach( InvasionEventProgress progress in respObj.eventProgress.invasionEventProgress ) {
					InvasionEvent oldEvent = GSSchedule.GetSchedulableByItem<InvasionEvent>(progress.event_id);
					if (oldEvent != null) {
						oldEvent.SetProgress(progress);
					}
				}
			}
		}
	}

    /// <summary>
    /// Guild fields present in the reply replace the manager's data. The chat stack is rebuilt on
    /// every successful reply, whether or not messages came.
    /// </summary>
    private void InterpretGuildManager( ServerObjects.ServerObj_Response respObj ) {
		if( respObj.msgs != null ) {  GuildManager.Instance.SetChatMessages( respObj.msgs );  }
		if( respObj.guildActivityLog != null ) {  GuildManager.Instance.SetActivityLogs( respObj.guildActivityLog );  }
		if( respObj.joinRequests != null ) {  GuildManager.Instance.SetJoinRequests( respObj.joinRequests );  }
		if( respObj.unopenedChests != null ) {  GuildManager.Instance.SetChests( respObj.unopenedChests );
			// The alert count is the number of unopened chests in the reply.
			AlertManager.Notify( (int)AlertManager.AlertType.GuildChestReady, respObj.unopenedChests.Length, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest );
		}

		GuildManager.Instance.RebuildChatStack();
	}
}
