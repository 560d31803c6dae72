/*
 * Builds the current user's guild gift list from a pool of list items, and keeps the gift alert in
 * step with what is left. Init clears the alert and fills rows, reusing earlier rows before it
 * instantiates new ones. Gifts whose definition hides the giver are folded into one row per gift
 * id, with a counter. Each row reports back through GiftRedeemed, which hides the row and removes
 * the gift from the user. CloseMenu raises the alert again with the remaining count.
 */
using System.Collections.Generic;
using UnityEngine;

public class menu_GuildGifts : GameMenu, IGameMenu
{
    [SerializeField]
    private GameObject m_GiftPrefab;
    [SerializeField]
    private GameObject m_Container;
    [SerializeField]
    private GameObject m_NoGifts;

    /// <summary>
    /// Rows survive between openings; Init fills them from index 0 and hides the rest.
    /// </summary>
    private List<listItem_GuildGifts> m_Entrys = new List<listItem_GuildGifts>();

    /// <summary>
    /// Count of visible rows, decremented on each redemption and used to toggle the empty-state
    /// object.
    /// </summary>
    private int activeObjects;

    /// <summary>
    /// Maps a stacked gift id to the index of its row in m_Entrys; rebuilt on every Init.
    /// </summary>
    private Dictionary<string, int> stackedEntries = new Dictionary<string, int>();

    public void Init()
    {
        AlertManager.Unnotify(
            (int)AlertManager.AvailableActions.RedeemGuildGifts, 
            AlertManager.AlertType.ActionAvailable, 
            AlertManager.AlertCategory.GuildGifts);

        // A value of -1 marks an empty pool, so every gift instantiates a row; 0 starts reuse at
        // the first pooled row. For example, with 3 pooled rows and 1 gift, row 0 is reused and
        // rows 1 and 2 are hidden below.
        int startCount = -1;
        
        stackedEntries.Clear();
        activeObjects = 0;

        if (m_Entrys.Count > 0)
            startCount = 0;

        foreach (ServerObjects.GuildGift gift in BlitzHelper.currentUser.GuildGifts)
        {
            GSGuildGifts giftInfo = GSGuildGifts.ByNameId(gift.giftId);
            // Gifts with no known definition get no row and are not counted.
            if (giftInfo == null)
                continue;

            // Non Bulk items need specific handling
            if (giftInfo.show_giver == false)
            {
                if (stackedEntries.ContainsKey(gift.giftId))
                {
                    m_Entrys[stackedEntries[gift.giftId]].IncrementCounter();
                    continue;
                }
                // The index recorded is the slot this gift is about to fill, pooled or new.
                stackedEntries.Add(gift.giftId, (m_Entrys.Count > startCount && startCount >= 0) ? startCount : m_Entrys.Count);
            }

            if (m_Entrys.Count > startCount && startCount >= 0)
            {
                m_Entrys[startCount].Init(gift, this, giftInfo);
                m_Entrys[startCount].gameObject.SetActive(true);
                startCount++;
                activeObjects++;
            }
            else
            {
                GameObject newObject = Instantiate(m_GiftPrefab);
                newObject.transform.SetParent(m_Container.transform);
                newObject.transform.localPosition = Vector3.zero;
                newObject.transform.localScale = Vector3.one;

                listItem_GuildGifts newEntry = newObject.GetComponent<listItem_GuildGifts>();
                newEntry.Init(gift, this, giftInfo);

                m_Entrys.Add(newEntry);
                // Pointing startCount at the end keeps later gifts on the instantiate path and
                // leaves nothing for the hide loop.
                startCount = m_Entrys.Count;
                activeObjects++;
            }
        }
        // Pooled entries left over from an earlier opening are hidden.
        for (int i = Mathf.Max(startCount, 0); i < m_Entrys.Count; i++)
            m_Entrys[i].gameObject.SetActive(false);
        m_NoGifts.SetActive(activeObjects <= 0);
    }

    public override void CloseMenu()
    {
        // Counted after any redemptions made while the menu was open, so the alert shows what
        // remains.
        int gifts = BlitzHelper.currentUser.GuildGiftsCount();

        if (gifts > 0)
        {
            AlertManager.Notify(
                (int)AlertManager.AvailableActions.RedeemGuildGifts,
                gifts,
                AlertManager.AlertType.ActionAvailable,
                AlertManager.AlertCategory.GuildGifts);
        }
        base.CloseMenu();
    }

    public void GiftRedeemed(listItem_GuildGifts redeemer, bool all)
    {
        redeemer.gameObject.SetActive(false);

        // A stacked row counts as one visible row even when it stands for several gifts.
        activeObjects--;

        m_NoGifts.SetActive(activeObjects <= 0);

        // Removes only this row's gift; with all set, every gift sharing its id is removed too.
        BlitzHelper.currentUser.RemoveGift(redeemer.Gift);

        if (all)
        {
            BlitzHelper.currentUser.RemoveGifts(redeemer.GiftID);
        }
    }
    


    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
    
}
