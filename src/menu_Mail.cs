/*
 * A two-tab menu that holds the news feed and the player's mail. Setup opens the News tab, lists
 * unread mail, which switches to the Mail tab when there is any, builds the news sidebar from the
 * item template and hides the more-info panel. SetState swaps panels, title and tab parents, and
 * SwapTabs tints the tabs. The filter button cycles through NewsFilterType, and FilterNews shows
 * the matching sidebar items. The selected sidebar item, listItem_NewsItem.s_SelectedItem, decides
 * which news page or more-info view is filled. OnMenuClose restores the village top bar that Setup
 * changed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class menu_Mail : GameMenu,IGameMenu
{
    [SerializeField] private ScrollBox m_MailScrollbox;
    [SerializeField] private Text m_TxtMailCount;
    [SerializeField] GameObject m_MainMenuObject;
    /// <summary>
    /// In ShowMail, newMail lists unread mail (readTS ≤ 0) and oldMail lists read mail (readTS &gt;
    /// 0).
    /// </summary>
    private enum MailCategory{oldMail, newMail};
    [SerializeField] private Text m_MenuTitle;
    [SerializeField] private RectTransform m_ActiveTabParent;
    [SerializeField] private RectTransform m_InactiveTabParent;
    [SerializeField] private GameObject m_NewsTab;
    [SerializeField] private Text m_NewsTabText;
    [SerializeField] private GameObject m_MailTab;
    [SerializeField] private Text m_MailTabText;
    private enum TabState { News, Mail }
    [SerializeField] private RectTransform m_MainPanelRect;
    [SerializeField] private GameObject m_NewsPanel;
    [SerializeField] private GameObject m_MailPanel;
    [SerializeField] private Text m_NoMailText;
    /// <summary>
    /// Template that AddNewsItem clones once for each news entry. Setup deactivates it so the
    /// template itself is not shown.
    /// </summary>
    [SerializeField] private listItem_NewsItem m_NewsItemPrefab;
    [SerializeField] private UnityEngine.UI.ScrollRect m_SidebarScrollRect;
    [SerializeField] private Transform m_SidebarTransform;
    private TabState m_State;
    [SerializeField] private NewsMenuEvent m_EventPage;
    [SerializeField] private NewsMenuHero m_HeroPage;
    [SerializeField] private NewsMenuFeature m_FeaturePage;
    [SerializeField] private NewsMenuShop m_ShopPage;
    [SerializeField] private NewsMoreInfo m_MoreInfo;

    public enum NewsFilterType { All, News, Events, Heroes, Shop }

    private NewsFilterType m_FilterType;
    [SerializeField] private Text m_FilterButtonText;

    /// <summary>
    /// The sidebar clones in creation order. FilterNews uses this order to choose the first visible
    /// item as a fallback.
    /// </summary>
    private List<listItem_NewsItem> m_NewsItems = new List<listItem_NewsItem>();
    private static Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

    public void Setup()
    {
        // Called before ShowMail so that ShowMail's switch to the Mail tab, when there is unread
        // mail, takes effect.
        SetState(TabState.News);

        if (m_NewsItemPrefab != null)
            m_NewsItemPrefab.gameObject.SetActive(false);

        if (MailManager.GetMail() != null)
            ShowMail(MailCategory.newMail);

        if (NewsManager.GetNews() != null)
            ShowNewsItems();

        if(m_MoreInfo != null)
        m_MoreInfo.gameObject.SetActive(false);

        VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);

        Debug.Log("is there new mail? " + MailManager.IsNewMailFound());

        LoadingManager.Instance.HideSmallLoad();

        DB.StoryDB.DoTutorialStoryIfNotDone("Mail", null);
    }

    /// <summary>
    /// Marks the first mail with this ID as read at the current DB timestamp, then rebuilds the
    /// unread list so that entry drops out. The list is rebuilt even when no ID matches.
    /// </summary>
    public void MarkMailRead(int userMailID)
    {
        if (MailManager.GetMail() == null)
            return;
        List<Mail> mail = MailManager.GetMail();
        for (int i = 0; i < mail.Count; i++)
        {
            if (mail[i].userMailID == userMailID)
            {
                MailManager.MarkMailRead(mail[i].userMailID, DBTimeHelper.GetCurrentDBTimestamp());
                break;
            }
        }
        ShowMail(MailCategory.newMail);
    }


    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    /// <summary>
    /// All four pages are hidden first, and then only the page whose newsType string matches is
    /// initialized. An unknown type, or no selection, leaves all of them hidden.
    /// </summary>
    public void ShowNewsPage()
    {
        m_EventPage.gameObject.SetActive(false);
        m_FeaturePage.gameObject.SetActive(false);
        m_HeroPage.gameObject.SetActive(false);
        m_ShopPage.gameObject.SetActive(false);

        if (listItem_NewsItem.s_SelectedItem != null)
        {
            ServerObjects.News n = NewsManager.GetNewsByID(listItem_NewsItem.s_SelectedItem.GetID());
            if (n != null)
            {
                if (string.Equals(n.newsType, "event"))
                {
                    m_EventPage.Initialize(n);
                }
                else if (string.Equals(n.newsType, "hero"))
                {
                    m_HeroPage.Initialize(n);
                }
                else if (string.Equals(n.newsType, "news"))
                {
                    m_FeaturePage.Initialize(n);
                }
                else if (string.Equals(n.newsType, "shop"))
                {
                    m_ShopPage.Initialize(n);
                }
            }
        }
    }

    /// <summary>
    /// The main menu is hidden only when the selected news is found. OnExitClicked brings it back.
    /// </summary>
    public void ShowMoreInfo()
    {
        if (m_MoreInfo != null)
        {
            ServerObjects.News n = NewsManager.GetNewsByID(listItem_NewsItem.s_SelectedItem.GetID());
            if (n != null)
            {
                m_MoreInfo.Initialize(n);
                m_MainMenuObject.SetActive(false);
            }
        }
    }

    public void RevealMainMenu()
    {
        m_MainMenuObject.SetActive(true);
    }

    public override void OnMenuClose()
    {
        VillageManager.Instance.SetTopVisible(true);
    }

    public void Button_News()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SetState(TabState.News);
    }

    public void Button_Mail()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        SetState(TabState.Mail);
    }
    public void ButtonShowNewMail()
    {
        ShowMail(MailCategory.newMail);
    }
    public void ButtonShowOldMail()
    {
        ShowMail(MailCategory.oldMail);
    }
    /// <summary>
    /// Steps through the enum order All, News, Events, Heroes, Shop. For example, Heroes (3) + 1
    /// gives Shop (4), and Shop wraps back to All.
    /// </summary>
    public void ButtonFilter()
    {
        if (m_FilterType == NewsFilterType.Shop)
            m_FilterType = NewsFilterType.All;
        else
            m_FilterType += 1;

        switch (m_FilterType)
        {
            case NewsFilterType.All:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_All");
                break;

            case NewsFilterType.Events:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Events_Event_Title_Caps");
                break;

            case NewsFilterType.Heroes:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_Heroes_Caps");
                break;

            case NewsFilterType.News:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Generic_Features_Caps");
                break;

            case NewsFilterType.Shop:
                m_FilterButtonText.text = LocUtil.Localize("TXT_UI_Shop_Title_Caps");
                break;
        }

        FilterNews();
    }

    /// <summary>
    /// A hidden main menu means more info is open, so exit goes back to the main view instead of
    /// closing the menu.
    /// </summary>
    public void OnExitClicked()
    {
        if (m_MainMenuObject.activeSelf)
            CloseMenu();
        else
        {
            m_MoreInfo.gameObject.SetActive(false);
            RevealMainMenu();
        }
    }

    /// <summary>
    /// The counter names are swapped relative to what they count. oldMail counts the unread items
    /// listed under newMail, and newMail counts the read ones. The no-mail text looks at both
    /// counters, while the switch to the Mail tab looks only at oldMail.
    /// </summary>
    private void ShowMail(MailCategory mCat)
    {
        // Cleared first so each call replaces the list. The early return leaves it empty.
        m_MailScrollbox.Clear();

        if (MailManager.GetMail() == null)
            return;
        int oldMail = 0;
        int newMail = 0;
        List<Mail> mail = MailManager.GetMail();
        for (int i = 0; i < mail.Count; i++) {
			// A positive readTS marks the mail as read.
			if (mCat == MailCategory.oldMail && mail[i].readTS > 0) {
                ++newMail;
                RectTransform rectTrans = listItem_Mail.Instantiate(mail [i]).gameObject.GetComponent<RectTransform>();
                m_MailScrollbox.AddItem(rectTrans);
				} else if (mCat == MailCategory.newMail && mail [i].readTS <= 0) {
				++oldMail;
				RectTransform rectTrans = listItem_Mail.Instantiate (mail [i]).gameObject.GetComponent<RectTransform> ();
				m_MailScrollbox.AddItem (rectTrans);
			}
		}
		if (oldMail > 0 || newMail > 0)
		{
			m_NoMailText.gameObject.SetActive(false);
		}
		else
		{
			m_NoMailText.gameObject.SetActive(true);
		}
		// The count label shows how many entries the chosen category listed.
		if (mCat == MailCategory.newMail)
            m_TxtMailCount.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Mail_NewMail + " " + oldMail;
        else if (mCat == MailCategory.oldMail)
            m_TxtMailCount.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Mail_OldMail + " " + newMail;

        // Only the unread listing raises oldMail, so viewing read mail never changes the tab.
        if (oldMail > 0)
            SetState(TabState.Mail);
    }

    private void ShowNewsItems()
    {
        List<ServerObjects.News> news = NewsManager.GetNews();

        if (news != null)
        {
            foreach (ServerObjects.News n in news)
                AddNewsItem(n);
        }
    }

    private void AddNewsItem(ServerObjects.News newsItem)
    {
        listItem_NewsItem newItem = Instantiate<listItem_NewsItem>(m_NewsItemPrefab);
        if (newItem != null)
        {
            newItem.Initialize(newsItem);
            newItem.gameObject.transform.SetParent(m_SidebarTransform, false);
            m_NewsItems.Add(newItem);
        }
    }

    /// <summary>
    /// Besides swapping panel, title and tab parents, every state change also closes the more-info
    /// panel.
    /// </summary>
    private void SetState(TabState state)
    {
        m_State = state;
        SwapTabs();

        if (m_State == TabState.Mail)
        {
            m_MailPanel.SetActive(true);
            m_NewsPanel.SetActive(false);

            m_MenuTitle.text = LocUtil.Localize("TXT_UI_Village_Mail");
            m_MailTab.transform.SetParent(m_ActiveTabParent);
            m_NewsTab.transform.SetParent(m_InactiveTabParent);
        }
        else if (m_State == TabState.News)
        {
            m_MailPanel.SetActive(false);
            m_NewsPanel.SetActive(true);
            m_MenuTitle.text = LocUtil.Localize("TXT_UI_Village_News");
            m_NewsTab.transform.SetParent(m_ActiveTabParent);
            m_MailTab.transform.SetParent(m_InactiveTabParent);
        }
        if(m_MoreInfo != null)
        m_MoreInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// The active tab goes last among its siblings and is tinted white. The other tab goes first
    /// and is tinted grey. SetState calls this before it reparents the tabs.
    /// </summary>
    private void SwapTabs()
    {
        Dictionary<TabState, GameObject> tabs = new Dictionary<TabState, GameObject>()
        {
            {TabState.News, m_NewsTab},
            {TabState.Mail, m_MailTab}
        };
        foreach (KeyValuePair<TabState, GameObject> tab in tabs)
        {
            if (m_State == tab.Key)
            {
                tab.Value.transform.SetAsLastSibling();
                Image image = tab.Value.GetComponentInChildren<Image>();
                if (image != null)
                    image.color = Color.white;
            }
            else
            {
                tab.Value.transform.SetAsFirstSibling();
                Image image = tab.Value.GetComponentInChildren<Image>();
                if (image != null)
                    image.color = Color.grey;
            }
        }
    }

    private void FilterNews()
    {

        foreach (listItem_NewsItem newsItem in m_NewsItems)
        {
            // Matches the filter value against the item's own news type. All shows every item.
            if (m_FilterType == NewsFilterType.All || m_FilterType == newsItem.GetNewsType())
                newsItem.gameObject.SetActive(true);
            else
                newsItem.gameObject.SetActive(false);
        }

        // When the filter hides the selected item, the first visible item in creation order
        // becomes selected. If none is visible, the selection is left as it was.
        if (!listItem_NewsItem.s_SelectedItem.gameObject.activeSelf)
        {
            foreach (listItem_NewsItem newsItem in m_NewsItems)
            {
                if (newsItem.gameObject.activeSelf)
                {
                    newsItem.OnSelected();
                    break;
                }
            }
        }
    }
}
