using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The hero collection's experience potion picker: one row per experience item with the count the
/// player holds; using one calls the hero menu back with the item and its experience.
/// </summary>
public class menu_ExpItems : GameMenu
{
    [SerializeField] Transform m_ItemList;

    List<listItem_ExpCrystal> m_Items = new List<listItem_ExpCrystal>();

    public void Setup(Character unit, Action<int, int> usePotion)
    {
        foreach (listItem_ExpCrystal item in m_Items)
            Destroy(item.gameObject);
        m_Items.Clear();

        foreach (GSItem potion in GSItem.ByCategoryId((int)ItemCategory.Experience).OrderBy(i => i.ID))
        {
            int quantity;
            BlitzHelper.currentUser.items.TryGetValue(potion.ID, out quantity);
            listItem_ExpCrystal row = listItem_ExpCrystal.Instantiate(unit.unitID, potion.ID, quantity, usePotion);
            row.transform.SetParent(m_ItemList, false);
            m_Items.Add(row);
        }
    }
}
