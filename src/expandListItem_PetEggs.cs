/*
 * Builds the list row that sums up pet eggs: it shows how many PetEgg-category items the user
 * holds inside a colored tag, reports its index on toggle, and opens the pet collection.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class expandListItem_PetEggs : ExpandableListItem
{
    public Text m_TxtEggCount;

    public int m_Index;
    private Action<int> m_Resp;

    public static expandListItem_PetEggs Instantiate(Action<int> resp, int index)
    {
        expandListItem_PetEggs prefab = Resources.Load<expandListItem_PetEggs>(ResourcePaths.LISTITEM_PETEGGS_RESOURCES_PATH);
        expandListItem_PetEggs item = Instantiate<expandListItem_PetEggs>(prefab);
        item.m_Index = index;
        item.m_Resp = resp;
        // The count is read only once, here, so the text does not follow later changes in egg
        // count.
        item.m_TxtEggCount.text = "<color=#55FFEBFF>" + BlitzHelper.currentUser.GetItemCategoryCount((int)ItemCategory.PetEgg) +" </color> eggs waiting";
        return item;
    }

    public void ToggleState()
    {
        base.ToggleState();
        m_Resp(m_Index);
    }

    public void ButtonCollection()
    {
        VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection).OpenPetCollection();
    }
}
