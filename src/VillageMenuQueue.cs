using System.Collections.Generic;

/// <summary>
/// Menus waiting to be shown in the village: one opens each time no menu is open, lowest priority
/// value first, in the order added among equals.
/// </summary>
public class VillageMenuQueue
{
    public const int LOWEST_PRIORITY = int.MaxValue;

    private class Entry
    {
        public VillageManager.MenuType menuType;
        public System.Action open;
        public int priority;
    }

    private List<Entry> m_Entries = new List<Entry>();
    private GameMenu m_Showing;

    public void Add<T>(VillageManager.MenuType menuType, System.Action<T> setupCall, int priority = 0) where T : GameMenu
    {
        AddFunction(menuType, () => { VillageManager.Instance.OpenMenu<T>(menuType, setupCall); }, priority);
    }

    public void AddFunction(VillageManager.MenuType menuType, System.Action open, int priority = 0)
    {
        int index = m_Entries.FindIndex(e => e.priority > priority);
        Entry entry = new Entry { menuType = menuType, open = open, priority = priority };
        if (index < 0)
            m_Entries.Add(entry);
        else
            m_Entries.Insert(index, entry);
    }

    public void MenuOpened(GameMenu menu)
    {
        m_Showing = menu;
    }

    /// <summary>
    /// Waits while the last opened menu or any other menu is still showing.
    /// </summary>
    public void Update()
    {
        if (m_Entries.Count == 0)
            return;
        if (m_Showing != null && m_Showing.gameObject.activeInHierarchy)
            return;
        if (VillageManager.Instance.IsAnyMenuOpen())
            return;

        Entry next = m_Entries[0];
        m_Entries.RemoveAt(0);
        UnityEngine.Debug.Log("VillageMenuQueue.Update() Opening " + next.menuType.ToString());
        next.open();
    }
}
