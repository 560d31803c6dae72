/*
 * Fills a floor tooltip with the localized floor name. For each fixed battle row it shows the
 * enemies that the draft dungeon manager finds for that battle of the floor, one portrait with
 * level per enemy, and then zooms the tooltip in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip of a draft dungeon floor's enemies: one row per battle of the floor, one portrait per
/// enemy.
/// </summary>
public class toolTip_DDFloorEnemies : MonoBehaviour
{
    [SerializeField] Text m_TxtFloor;
    [SerializeField] Transform[] m_BattleRows = new Transform[DraftDungeonManager.MAX_BATTLES_PER_FLOOR];

    public void Initialize(int floorIndex, GSDraftDungeonFloor floor)
    {
        LocUtil.LocalizeAndAssignText(m_TxtFloor, floor.floorName);
        List<List<Character>> enemies = new List<List<Character>>();
        DraftDungeonManager.Instance.FindEnemiesForFloor(floorIndex, enemies);

        for (int b = 0; b < m_BattleRows.Length; b++)
        {
            foreach (Transform child in m_BattleRows[b])
                Destroy(child.gameObject);
            // Rows past the number of battles found stay empty after clearing; battles beyond the
            // row count are not shown.
            if (b >= enemies.Count)
                continue;
            foreach (Character enemy in enemies[b])
                listItem_GenericItem.InstantiateWithSprite(enemy.image, true, false, enemy.level).transform.SetParent(m_BattleRows[b], false);
        }
        ZoopAnimation.StartZoop(gameObject, true);
    }

    public void Close()
    {
        ZoopAnimation.StartZoop(gameObject, false);
    }
}
