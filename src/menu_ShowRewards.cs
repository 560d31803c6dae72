using System;
using ServerObjects;
using UnityEngine;

/// <summary>
/// Popup listing what a server reply gave (currencies, items, heroes, pets); closing it tells the
/// caller.
/// </summary>
public class menu_ShowRewards : GameMenu, IGameMenu
{
    [SerializeField] Transform m_RewardContainer;

    Action<bool> m_OnClosed;

    /// <summary>
    /// A reply with nothing to show answers false at once; otherwise true once the popup closes.
    /// Rewards shown while the popup is open are added to it.
    /// </summary>
    public static void ShowRewards(ServerObj_Response response, Action<bool> onClosed = null)
    {
        if (!HasRewards(response) || VillageManager.Instance == null)
        {
            if (onClosed != null)
                onClosed(false);
            return;
        }
        VillageManager.Instance.OpenMenu<menu_ShowRewards>(VillageManager.MenuType.Menu_ShowRewards, menu => menu.Setup(response, onClosed));
    }

    public static bool HasRewards(ServerObj_Response r)
    {
        return r != null && ((r.curAdded != null && r.curAdded.Length > 0) || (r.itemsAdded != null && r.itemsAdded.Length > 0)
            || (r.unitsAdded != null && r.unitsAdded.Count > 0) || (r.petAdded != null && r.petAdded.Length > 0));
    }

    /// <summary>
    /// One list item per currency, item, hero and pet in the reply, under parent.
    /// </summary>
    public static void AddRewardItems(ServerObj_Response r, Transform parent)
    {
        if (r.curAdded != null)
            foreach (currAddedObj c in r.curAdded)
                Place(listItem_GenericItem.InstantiateAsCurrency(c.currencyType, c.amount), parent);
        if (r.itemsAdded != null)
            foreach (itemsAddedObj i in r.itemsAdded)
                Place(listItem_GenericItem.InstantiateAsItem(i.itemID, i.quantity), parent);
        if (r.unitsAdded != null)
            foreach (Unit u in r.unitsAdded.Values)
                Place(listItem_GenericItem.InstantiateWithSprite(GSCharacter.ByClassID(u.classID).image, true, false, 1), parent);
        if (r.petAdded != null)
            foreach (Pet p in r.petAdded)
                Place(listItem_GenericItem.InstantiateAsPet(p), parent);
    }

    static void Place(listItem_GenericItem item, Transform parent)
    {
        if (item != null)
            item.transform.SetParent(parent, false);
    }

    public void Setup(ServerObj_Response response, Action<bool> onClosed)
    {
        m_OnClosed += onClosed;
        AddRewardItems(response, m_RewardContainer);
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_rewards_scoop");
    }

    public override void OnMenuClose()
    {
        foreach (Transform child in m_RewardContainer)
            Destroy(child.gameObject);
        Action<bool> onClosed = m_OnClosed;
        m_OnClosed = null;
        if (onClosed != null)
            onClosed(true);
    }

    public void ChangeTopConfig()
    {
    }
}
