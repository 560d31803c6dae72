/// <summary>
/// Row data for a scroll list whose rows are drawn by MapHeroPanel, each row being either a hero or
/// an item. One constructor fills a Character with select, drag and hold callbacks; the other fills
/// item ID, string ID, count and picker, and leaves Character null. IsItem tells the two apart from
/// the unit ID and item ID, and the item-only methods act only when it is true. Other state
/// (selection, side quest, lock, power overrides) is set through setters after construction.
/// SetupType is never set by either constructor, so it starts as Invalid, the enum's zero value.
/// </summary>
public class MapHeroPanelData : ScrollBox2DataSource
{
    /// <summary>
    /// A hero row leaves ItemID at 0, so IsItem is false as long as the character's unitID is not
    /// 0.
    /// </summary>
    public MapHeroPanelData(int index, Character character, System.Action<Character, int> unitSelectedAction, System.Action<Character, int> unitDragAction, System.Action<Character, int> unitHoldAction)
    {
        Index = index;
        Character = character;
        UnitSelectedAction = unitSelectedAction;
        UnitDragAction = unitDragAction;
        UnitHoldAction = unitHoldAction;
    }

    /// <summary>
    /// The item constructor leaves Character null, so GetUnitID returns 0 and IsItem is true;
    /// there is no hold action.
    /// </summary>
    public MapHeroPanelData(int index, int itemID, string itemStringID, int itemCount, subMenu_HeroPicker heroPicker, System.Action<Character, int> unitSelectedAction, System.Action<Character, int> unitDragAction)
    {
        Index = index;
        ItemID = itemID;
        ItemStringID = itemStringID;
        ItemCount = itemCount;
        HeroPicker = heroPicker;
        UnitSelectedAction = unitSelectedAction;
        UnitDragAction = unitDragAction;
    }

    /// <summary>
    /// Names MapHeroPanel as the component type that displays this data.
    /// </summary>
    public System.Type ListItemType()
    {
        return typeof(MapHeroPanel);
    }

    public enum SetupFunction
    {
        Invalid,
        Simple,
        Normal,
        Advanced,
        Item
    }

    public SetupFunction SetupType { get; set; }
    public int Index { get; private set; }
    public Character Character { get; private set; }
    public System.Action<Character, int> UnitSelectedAction { get; private set; }
    public System.Action<Character, int> UnitDragAction { get; private set; }
    public System.Action<Character, int> UnitHoldAction { get; private set; }
    public ServerObjects.UserSideQuest SideQuest { get; private set; }
    public bool Selected { get; set; }
    public bool IsLocked { get; private set; }
    public int ItemID { get; private set; }
    public string ItemStringID { get; private set; }
    public int ItemCount { get; set; }
    public subMenu_HeroPicker HeroPicker { get; private set; }
    public bool OverridePowerLevels { get; private set; }
    public int OverriddenRarity { get; private set; }
    public int OverriddenLevel { get; private set; }
    public bool OverriddenMaxLevel { get; private set; }

    public void SetSideQuest(ServerObjects.UserSideQuest sideQuest)
    {
        SideQuest = sideQuest;
    }

    public void SetSelected(bool state)
    {
        Selected = state;
    }

    public int GetUnitID()
    {
        return Character != null ? Character.unitID : 0;
    }

    public bool IsItem()
    {
        // Example: an item row with ItemID 5 gives true; a hero row with unitID 12 and ItemID 0
        // gives false.
        return GetUnitID() == 0 || ItemID > 0;
    }

    public int GetItemID()
    {
        return ItemID;
    }

    public int GetItemCount()
    {
        return ItemCount;
    }

    /// <summary>
    /// For hero rows this returns early, so IsLocked, which only this method and EnableItem write,
    /// stays false for them.
    /// </summary>
    public void DisableItem()
    {
        if (!IsItem())
        {
            return;
        }
        IsLocked = true;
    }

    public void EnableItem()
    {
        if (!IsItem())
        {
            return;
        }
        IsLocked = false;
    }

    public bool IsValidRandomSelection()
    {
        // Eligible rows are unselected heroes below max level, which can take a die's extra XP; a
        // null Character also passes this check, but IsItem already rejects it.
        return !Selected && !IsItem() && (Character == null || Character.level < Character.maxLevel);
    }

    /// <summary>
    /// Lowers the count by one; nothing here stops it at zero.
    /// </summary>
    public void ConsumeItem()
    {
        ItemCount--;
    }

    /// <summary>
    /// Setting the flag is one-way: nothing in this type clears OverridePowerLevels once it has
    /// been set.
    /// </summary>
    public void SetPowerOverrides(int rarity, int level, bool maxLevel)
    {
        OverridePowerLevels = true;
        OverriddenRarity = rarity;
        OverriddenLevel = level;
        OverriddenMaxLevel = maxLevel;
    }
}
