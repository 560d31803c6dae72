/*
 * Builds a board of cards for a tiered gacha event, with one card per unit of each item's
 * quantity. The cards are shuffled with a seed made only from the user ID and the user's
 * completion count for the event. Init creates the cards and fills the header; ReInit reuses or
 * trims them on reset and refreshes bought marks and costs. Bought state is found by matching each
 * card's sibling index against the positions in the user's progress. Because of the fixed seed,
 * the same progress always rebuilds the same layout.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Menu_TieredGacha : GameMenu, IGameMenu
{
    [SerializeField] private SpriteSwapper m_ResourceSprite;
    [SerializeField] private GameObject m_Container;
    [SerializeField] private GameObject m_CardObject;
    [SerializeField] private Text m_ResourceCount;
    [SerializeField] private subMenu_TieredGachaReward m_Rewards;
    [SerializeField] private ScrollRect m_Rect;
    [SerializeField] private GameObject m_TopGradient, m_BottomGradient;
    [SerializeField] private GameObject m_MainObject;
    [SerializeField] private TooltipButton m_TT;
    [SerializeField] private Text m_Title, m_Desc;
    [SerializeField] private TooltipButton m_InfoButton;

    /// <summary>
    /// Item ID of the currency the cards cost, taken from the first gacha item and used when
    /// opening resupply.
    /// </summary>
    int m_ResourceID;
    GSTieredGacha m_Event;
    /// <summary>
    /// Holds the cards in creation order; their on-screen order is their sibling index, not their
    /// list index.
    /// </summary>
    List<listItem_Card> m_Entries = new List<listItem_Card>();
    
    public void Init(string eventID)
    {
        m_Event = GSTieredGacha.ByEventId(eventID);

        List<GSTieredGachaItems> data = GSTieredGachaItems.ByEventId(eventID);
        // With no item data, the header, cards and visibility stay untouched and the menu is not
        // activated.
        if (data == null)
            return;

        m_Title.text = LocUtil.Localize(m_Event.title);
        m_Desc.text = LocUtil.Localize(m_Event.desc);
        m_InfoButton.SetTooltip(m_Event.infoTooltipID);

        for (int i = 0; i < data.Count; i++)
        {
            // An item with quantity 3 yields three cards sharing that item's data.
            for (int j = 0; j < data[i].quantity; j++)
            {
                var card = Instantiate(m_CardObject);
                card.transform.SetParent(m_Container.transform);
                card.transform.localScale = Vector3.one;
                card.transform.localPosition = Vector3.zero;

                listItem_Card listItem = card.GetComponent<listItem_Card>();
                listItem.Init(data[i], this);
                m_Entries.Add(listItem);
            }
        }

        // Zero completions is used when the user has no progress for this event.
        int userCompleted = BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) ? BlitzHelper.currentUser.m_TieredGachaProgress[eventID].num_completed : 0;

        System.Random rand = new System.Random(BlitzHelper.currentUser.ID + userCompleted);

        // Each card in turn moves to a pseudo-random sibling slot. For example, with 10 cards a
        // draw of 23 sends it to index 3. Later moves shift earlier cards, but one seed always
        // gives one final order.
        for(int i = 0; i < m_Entries.Count; i++)
        {
            int num = (rand.Next() % m_Entries.Count);
            m_Entries[i].transform.SetSiblingIndex(num);
        }

        for (int i = 0; i < m_Entries.Count; i++)
        { 
            // A card counts as bought only if progress exists, has a position list, and that list
            // holds the card's current sibling index.
            m_Entries[i].SetBought(BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) && BlitzHelper.currentUser.m_TieredGachaProgress[eventID].positions != null && BlitzHelper.currentUser.m_TieredGachaProgress[eventID].positions.Contains(m_Entries[i].transform.GetSiblingIndex()));
        }

        // The first item supplies the header icon, tooltip, owned count and the cost currency.
        if (data.Count > 0)
        {
            m_ResourceSprite.SetSprite(data[0].GetIcon());
            m_ResourceID = data[0].item_required_id;

            if (m_TT != null)
                data[0].SetTooltip(m_TT);

            m_ResourceCount.text = data[0].GetOwnedAmount().ToString();
        }

        // Scrolling and the bottom fade are enabled only above 14 cards.
        m_Rect.enabled = m_Entries.Count > 14;
        m_TopGradient.SetActive(false);
        m_BottomGradient.SetActive(m_Entries.Count > 14);

        m_Rewards.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public void ReInit(string eventID, bool reset)
    {
        List<GSTieredGachaItems> data = GSTieredGachaItems.ByEventId(eventID);

        // Without reset, card contents and order are kept, and only the count, bought marks and
        // costs update.
        if (reset)
        {
            int cnt = 0;

            for (int i = 0; i < data.Count; i++)
            {
                for (int j = 0; j < data[i].quantity; j++)
                {
                    // Existing cards are reinitialised in order; new ones are created only when
                    // the data needs more than exist.
                    if (cnt >= m_Entries.Count)
                    {
                        var card = Instantiate(m_CardObject);
                        card.transform.SetParent(m_Container.transform);
                        card.transform.localScale = Vector3.one;
                        card.transform.localPosition = Vector3.zero;

                        listItem_Card listItem = card.GetComponent<listItem_Card>();
                        m_Entries.Add(listItem);
                    }

                    m_Entries[cnt].Init(data[i], this);
                    cnt++;
                }
            }

            // Surplus cards are removed from the end backward, so the remaining list indexes stay
            // valid while deleting.
            for (int i = m_Entries.Count - 1; i >= cnt; i--)
            {
                m_Entries[i].transform.SetParent(null);
                Destroy(m_Entries[i].gameObject);
                m_Entries.RemoveAt(i);
            }

            int userCompleted = BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) ? BlitzHelper.currentUser.m_TieredGachaProgress[eventID].num_completed : 0;

            // Uses the same seed formula as Init, so a new completion count gives a fresh but
            // reproducible order.
            System.Random rand = new System.Random(BlitzHelper.currentUser.ID + userCompleted);

            for(int i = 0; i < m_Entries.Count; i++)
            {
                int num = (rand.Next() % m_Entries.Count);
                m_Entries[i].transform.SetSiblingIndex(num);
            }
        }

        m_ResourceCount.text = data[0].GetOwnedAmount().ToString();

        for(int i = 0; i < m_Entries.Count; i++) 
        { 
            m_Entries[i].SetBought(BlitzHelper.currentUser.m_TieredGachaProgress.ContainsKey(eventID) && BlitzHelper.currentUser.m_TieredGachaProgress[eventID].positions != null && BlitzHelper.currentUser.m_TieredGachaProgress[eventID].positions.Contains(m_Entries[i].transform.GetSiblingIndex()));
            m_Entries[i].RefreshCost();
        }
    }

    public void CloseCards()
    {
        for (int i = 0; i < m_Entries.Count; i++)
        {
            m_Entries[i].CloseBuy();
        }
    }

    public void ShowRessuply(int dif, System.Action callback, int currency = 0)
    {
        // Currency 0 opens resupply for the event's own resource. The crowns value opens the
        // out-of-crowns menu, and any other value the out-of-coins menu, each given dif.
        if(currency == 0)
        VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) =>
        {
            menu.Setup(DB.ItemDB.GetItem(m_ResourceID), menu_Shop.StoreCategory.currencies, dif, true, this, true, callback);
        });
        else if (currency == (int)CurrencyManager.CurrencyType.crowns)
            VillageManager.Instance.OpenMenu<menu_OutOfCrowns>(VillageManager.MenuType.Menu_OutOfCrowns, (menu_OutOfCrowns menu) =>
            {
                menu.Setup(dif);
            });
        else
            VillageManager.Instance.OpenMenu<menu_OutOfCoins>(VillageManager.MenuType.Menu_OutOfCoins, (menu_OutOfCoins menu) =>
            {
                menu.Setup(dif);
            });
    }

    public void OpenRewardsMenu()
    {
        m_Rewards.Init(m_Event.event_id);
        m_MainObject.SetActive(false);
    }

    public void Scrolled()
    {
        // ScrollRect's normalized y is 1 at the top and 0 at the bottom. The top fade shows once
        // the board is scrolled below 0.99, and the bottom fade hides within 0.01 of the end.
        m_TopGradient.SetActive(m_Rect.normalizedPosition.y <= .99f);
        m_BottomGradient.SetActive(m_Rect.normalizedPosition.y >= .01f);
    }

    public void Close()
    {
        // While the rewards submenu is open, Close returns to the board instead of closing the
        // menu.
        if (m_Rewards.gameObject.activeSelf)
        {
            m_Rewards.CloseMenu();
            m_MainObject.SetActive(true);
        }
        else
            CloseMenu();
    }

    public override void UpdateAfterRessuply()
    {
        List<GSTieredGachaItems> data = GSTieredGachaItems.ByEventId(m_Event.event_id);
        // Recounts the owned resource before the cards refresh their costs.
        m_ResourceCount.text = data[0].GetOwnedAmount().ToString();

        for (int i = 0; i < m_Entries.Count; i++)
        {
            m_Entries[i].RefreshCost();
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false);
    }
}
