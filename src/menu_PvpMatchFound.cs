/*
 * Runs the PvP step between finding opponents and starting a battle. DisplayMatchFound rebuilds
 * the opponent list with one list item per opponent. ShowHeroSelect hides that list, builds the
 * opponent's team with GetOpponentTeam and opens the hero picker, whose confirm action is
 * StartBattle and whose back action shows the list again. StartBattle runs at most once per
 * instance: it sends the player's selected units as PvP defenders, asks the server to start the
 * match, and launches the battle only when the response carries a PvP ID. Disabling this menu
 * turns the PvP menu back on.
 */
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using Core;
using UnityEngine.UI;

public class menu_PvpMatchFound : GameMenu, IGameMenu
{
    public GameObject selectOpponentParent;
    public GameObject bg;
    public GameObject opponentParentObject;
    public subMenu_HeroPicker heroPicker;
    private bool matchStarted;
    private bool isFaked;
    private menu_Pvp menuPvp;
    private List<Character> enemies;
    private pvpOppData opponent;

    public bool IsMatchStarted()
    {
        return matchStarted;
    }

    public void DisplayMatchFound(pvpOppData[] oppData, menu_Pvp menuPvp, bool isFaked = false)
    {
        this.isFaked = isFaked;
        selectOpponentParent.SetActive(true);
        bg.SetActive(true);
        this.menuPvp = menuPvp;
        // Unity's Destroy takes effect at the end of the frame, so childCount does not shrink
        // during this loop and every old entry is removed.
        for (int i = 0; i < opponentParentObject.transform.childCount; i++)
        {
            Destroy(opponentParentObject.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < oppData.Length; i++)
        {
            // Each list item gets this menu and its position in the opponent array.
            listItem_PvpOpponent pvpListItem = listItem_PvpOpponent.Instantiate(oppData[i], this, i);
            RectTransform rect = pvpListItem.GetComponent<RectTransform>();
            rect.SetParent(opponentParentObject.transform, false);
        }
    }

    void OnDisable()
    {
        base.OnDisable();
        // Turns the PvP menu back on whenever this menu is disabled.
        menuPvp.gameObject.SetActive(true);
    }

    public void ShowHeroSelect(pvpOppData opponent)
    {
        // A null opponent leaves the list showing and the picker closed.
        if (opponent == null)
            return;

        this.opponent = opponent;
        selectOpponentParent.SetActive(false);
        bg.SetActive(false);
        heroPicker.gameObject.SetActive(true);

        // sorting for defender team, as well as limiting heroes to the team size limit
        this.enemies = GetOpponentTeam(opponent);

        // Confirming the picker starts the battle; backing out brings back the opponent list and
        // background.
        heroPicker.SetUpPvp(enemies, () => StartBattle(), () =>
        {
            bg.SetActive(true);
            selectOpponentParent.SetActive(true);
        });
    }

    /// <summary>
    /// Builds the enemy team in two passes, never exceeding subMenu_HeroPicker.MAX_UNITS. First
    /// come listed defenders, in listed order, with their rank, the PvP power multiplier and any
    /// unit keys. Then the remaining units fill the free slots with rank 0 and no multiplier. For
    /// defenders [5, 9], units {5, 7, 9, 12} and a limit of 3, the team is 5, 9, 7. Units whose
    /// class ID has no character definition are skipped in both passes.
    /// </summary>
    public static List<Character> GetOpponentTeam(pvpOppData opponent)
    {
        List<Character> enemies = new List<Character>();

        List<int> addedDefenders = new List<int>();

        if (opponent.pvpDefenders != null && opponent.pvpDefenders.Length > 0)
        {
            foreach (int defender in opponent.pvpDefenders)
            {
                // Listed defender IDs missing from the unit table are ignored.
                if (opponent.units.ContainsKey(defender))
                {
                    pvpUnitObj unit = opponent.units[defender];
                    GSCharacter enemy = GSCharacter.ByClassID(unit.classID);
                    if (enemy == null)
                    {
                        continue;
                    }
                    Character enemyChar = Character.FromCharacter(enemy, unit.exp, unit.rank, unit.unitID, null, -1, BattleInitChar.BossType.NotBoss);
                    enemyChar.multiplier = GSProperties.ByIdAsFloat("pvp opponent power multiplier");
                    if (unit.unitKeys != null)
                    {
                        enemyChar.unitKeys = unit.unitKeys;
                    }
                    enemies.Add(enemyChar);
                    addedDefenders.Add(defender);

                    if (enemies.Count >= subMenu_HeroPicker.MAX_UNITS)
                    {
                        break;
                    }
                }
            }
        }

        // add the rest of the heroes
        foreach (int unitId in opponent.units.Keys)
        {
            if (!addedDefenders.Contains(unitId))
            {
                if (enemies.Count >= subMenu_HeroPicker.MAX_UNITS)
                {
                    break; // maxed out units
                }

                pvpUnitObj unit = opponent.units[unitId];
                GSCharacter enemy = GSCharacter.ByClassID(unit.classID);
                if (enemy == null) { continue; }
                Character enemyChar = Character.FromCharacter(enemy, unit.exp, 0, unit.unitID);
                enemies.Add(enemyChar);
            }
        }

        return enemies;
    }

    public void StartBattle()
    {
        // The flag is never reset here, so a second tap or a second picker callback does nothing.
        if (matchStarted)
            return; // prevents double-battle-start bugs

        matchStarted = true;

        // allow battle and sound to start
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Empty picker slots hold INVALID_ID and are dropped before the defenders are sent.
        List<int> selectedUnits = heroPicker.GetSelectedUnits().Where(x => x != subMenu_HeroPicker.INVALID_ID).ToList();
        if (selectedUnits != null)
        {
            List<int> selectedUnitsDisplayPower = new List<int>(selectedUnits.Count);
            for (int i = 0; i < selectedUnits.Count; i++)
            {
                // Display power is looked up per selected unit in the player's roster and
                // truncated to int, giving a list in the same order as the IDs.
                selectedUnitsDisplayPower.Add((int)BlitzHelper.currentUser.units[selectedUnits[i]].displayPower);
            }
            ServerManager.Instance.SendMSG_pvpSetPVPDefender(selectedUnits, selectedUnitsDisplayPower);
        }

        ServerManager.Instance.SendMSG_pvpStartMatch(opponent.userID, (ServerObj_Response respObj) =>
        {
            // this is not guaranteed to happen because we may be waiting for network
            // responses during a savestateReload, and then the scene could be different
            // when we return.

            if (respObj.pvpID != 0)
            {
                // A confirmed match with no enemies is logged and not started.
                if (enemies == null || enemies.Count <= 0)
                {
                    Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
                    return;
                }
                int[] selected = heroPicker.GetSelectedUnits();
                // The battle team follows the order of the player's unit collection, not the order
                // of the picker slots.
                List<Character> mainMenuOrderBattleTeam = BlitzHelper.currentUser.units.Values.Where(x => selected.Contains(x.unitID)).ToList();
                BattleStart.StartMultBattle(mainMenuOrderBattleTeam, enemies, respObj.stealTokenCounts, respObj.pvpID, opponent, isFaked);
            }
        });
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
