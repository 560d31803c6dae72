/*
 * Keeps, for the current user, every summon-category item that has a summon key, grouped by
 * localized display name. Each group maps item ID to the count the user owns. Init builds the
 * groups from the item table and then copies counts from the user's inventory. UpdateItems and the
 * GroupedSummonItems getter rebuild only if the dictionary is still null, and otherwise just
 * recopy counts.
 */
using ServerObjects;

using System.Collections.Generic;
using UnityEngine;

public class SummonItemsCache{
   
    /// <summary>
    /// Stays null while the user's items are null, since Init then only logs an error.
    /// </summary>
    Dictionary<string, GroupedSummonItem> m_GroupedSummonItems;

    public SummonItemsCache()
    {
        Init();
    }

    public Dictionary<string, GroupedSummonItem> GroupedSummonItems
    {
        get
        {
            // Retries the build on each read while the dictionary is null, so this can still
            // return null if the user's items have not loaded.
            if(m_GroupedSummonItems == null)
            {
                Init();
            }
         
            return m_GroupedSummonItems;
        }
    }

    void Init()
    {
        if (BlitzHelper.currentUser.items != null)
        {
            SortAndGroupItemsNew();
        }
        else
        {
            Debug.LogError("[SUMMON ITEM CACHE] trying to init when user items are null!");
        }
        
    }

    //takes all of the summon type items, sorts them and stores them in the dictionary
    void SortAndGroupItemsNew()
    {
        m_GroupedSummonItems = new Dictionary<string, GroupedSummonItem>();

        // Groups are built from the whole summon item table, not just owned items, so items the
        // user lacks start with a count of zero.
        List<GSItem> allSummonItems = GSItem.ByCategoryId((int)ItemCategory.Summon);
        foreach(var s in allSummonItems)
        {
            GSSummonKey summonKey = GSSummonKey.ByItemID(s.ID);
            
            if (summonKey != null)
            {
                if (m_GroupedSummonItems.ContainsKey(s.localizedDisplayName))
                {
                    if (!m_GroupedSummonItems[s.localizedDisplayName].items.ContainsKey(s.ID))
                    {
                        m_GroupedSummonItems[s.localizedDisplayName].items.Add(s.ID, 0);
                    }

                }
                else
                {
                    // The first item seen under a display name sets the group's hidden flag and
                    // sort order. Later items with the same name join its dictionary but leave
                    // those values unchanged.
                    m_GroupedSummonItems.Add(s.localizedDisplayName, new GroupedSummonItem(new Dictionary<int, int>() { { s.ID, 0 } }, summonKey.hidden, summonKey.sortOrder));
                }
            }
            else
            {
                Debug.LogWarning("[DATA WARNING!] Trying to add item: " + s.ID + "[" + s.name + "] to summoning list, but it has no entry in GSSummonKey");
            }
        }

        SyncListWithPlayerInventory();
    }

    //go through the users item list, if they have the item, then set it in the list
    void SyncListWithPlayerInventory()
    {
        if (BlitzHelper.currentUser.items != null)
        {
        
            // Only inventory items that are in the summon category, have a summon key and match an
            // existing group are written. The owned count replaces the stored value rather than
            // adding to it.
            foreach (int k in BlitzHelper.currentUser.items.Keys)
            {
                GSItem i = DB.ItemDB.GetItem(k);
                if (i.category == (int)ItemCategory.Summon)
                {
                    if(GSSummonKey.ByItemID(k) != null)
                    {
                        if (m_GroupedSummonItems.ContainsKey(i.localizedDisplayName))
                        {
                            m_GroupedSummonItems[i.localizedDisplayName].items[k] = BlitzHelper.currentUser.items[k];
                        }
                        else
                        {
                            Debug.LogError("[SUMMON CACHE] Trying to add item: " + k + " to summon cache from user inventory. Key doesn't exist in the groupedList");
                        }
                    }
                    else
                    {
                        Debug.LogError("[SUMMON CACHE] Trying to add item: " + k + " to summon cache from user inventory, but it has no entry in GSSummonKey");
                    }
                }
            }
        }
    }

    public void UpdateItems(Dictionary<int,int> newItems)
    {
        if (m_GroupedSummonItems == null)
        {
            Init();
        }

        // Runs even right after a rebuild, so counts always reflect the current user's inventory
        // when this returns.
        SyncListWithPlayerInventory();

    }

    public class GroupedSummonItem
    {
        public Dictionary<int, int> items;
        public int hidden;
        public int sortOrder;

        public GroupedSummonItem(Dictionary<int, int> items, int hidden, int sortOrder)
        {
            this.items = items;
            this.hidden = hidden;
            this.sortOrder = sortOrder;
        }

        /// <summary>
        /// True when any item in the group has a count above zero; an empty group returns false.
        /// </summary>
        public bool userHasAnItem()
        {
            foreach( int i in items.Values)
            {
                if(i > 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

}
