/*
 * Shows the hero collection grid. Setup builds one data entry per hero: first the user's units,
 * sorted by power; then static characters not yet added whose event state is Owned; then the
 * remaining visible ones, ordered by heroState. The entries go to a ScrollBox2 whose filter
 * matches the static s_SortAffinity, so the chosen affinity carries over between openings until
 * the back-to-village button clears it. Picking an owned hero opens the collection menu for that
 * unit. Picking a locked one opens Menu_HeroInfo with a Character built from the static data.
 */
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;

public class menu_HeroGrid : GameMenu, IGameMenu
{
    public static string GetSortAffinity()
    {
        return s_SortAffinity;
    }

    /// <summary>
    /// Heroes are ordered by rounded power, highest first, then by affinity index ascending, then
    /// by rarity, highest first. For example, powers 1200.4 and 1199.6 both round to 1200, so the
    /// affinity decides.
    /// </summary>
    public static int CompareTo(Character c1, Character c2)
    {
        // sort by battle power descending
        int displayPower1 = Mathf.RoundToInt(c1.displayPower);
        int displayPower2 = Mathf.RoundToInt(c2.displayPower);

        if (displayPower1 != displayPower2)
        {
            return displayPower2.CompareTo(displayPower1);
        }

        // then by weapon type
        int compare1 = GSCharacter.affinities.IndexOf(c1.affinity);
        int compare2 = GSCharacter.affinities.IndexOf(c2.affinity);

        if (compare1 != compare2)
        {
            return compare1.CompareTo(compare2);
        }

        // then by rarity descending
        if (c1.rarity != c2.rarity)
        {
            return c2.rarity.CompareTo(c1.rarity);
        }

        return 0;
    }

    /// <summary>
    /// Static characters are ordered by rarity, highest first, then by affinity index ascending.
    /// </summary>
    public static int CompareTo(GSCharacter x, GSCharacter y)
    {
        // sort by rarity descending
        int rarityCompare = y.rarity.CompareTo(x.rarity);

        if (rarityCompare != 0)
        {
            return rarityCompare;
        }

        // then by weapon type
        int compare1 = GSCharacter.affinities.IndexOf(x.affinity);
        int compare2 = GSCharacter.affinities.IndexOf(y.affinity);

        return compare1.CompareTo(compare2);
    }

    [SerializeField] private ScrollBox2 m_ScrollBox;
    [SerializeField] private Text m_TxtHeroCount;
    [SerializeField] private GameObject m_TutorialGlow;

    /// <summary>
    /// Holds the classIDs already added to the grid. Both static-character iterators skip these
    /// IDs, so a class appears only once.
    /// </summary>
    private HashSet<int> m_InstantiatedClassIDs = new HashSet<int>();
    private bool m_BackToVillage;
    [SerializeField] private SubMenu_NewHeroes m_NewHeroWindow;
    private listItem_Character m_ItemPrefab;
    /// <summary>
    /// The field is static, so the filter is shared by every instance and survives the menu
    /// closing. A null value and an empty string both mean that all heroes are shown.
    /// </summary>
    private static string s_SortAffinity;

    public void ButtonBackToVillage()
    {
        m_BackToVillage = true;
        CloseMenu();
    }

    /// <summary>
    /// m_BackToVillage tells a real back press apart from a close caused by opening another menu.
    /// Only a back press also closes the collection menu and resets the filter.
    /// </summary>
    public override void OnMenuClose()
    {
        if (m_BackToVillage)
        {
            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
            s_SortAffinity = string.Empty;
        }
    }

    public void UnlockedUnitSelected(Character c)
    {
         Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_HERO);
        m_BackToVillage = false;

        // Once the collection menu has opened, the grid closes itself and hands the unit's unitID
        // to the collection menu.
        VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_HeroCollection, (menu_HeroCollections menu) =>
        {
            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
            menu.Setup(true, c.unitID);
        });
    }

    public void LockedUnitSelected(GSCharacter staticCharacter)
    {
        Character character = Character.FromCharacter(staticCharacter, 0, 0, -1, null);

        VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
        {
            menu.Setup(character, false);
        });
    }

    void Awake()
    {
        if (m_TutorialGlow != null)
        {
            m_TutorialGlow.SetActive(IntroTutorialManager.isTutorial);
        }
    }

    protected override void OnEnable()
    {
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
    }

    public void Setup()
    {
        m_NewHeroWindow.CheckIfMenuShouldOpen();
        UpdateCountText();
        FillHeroBox(s_SortAffinity);
        Singleton<LoadingManager>.Instance.HideSmallLoad();
        DB.StoryDB.DoTutorialStoryIfNotDone("Hero Collection Grid");
    }

    public void SortHeroAffinity(string affinity)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);

        // Choosing the affinity that is already selected only plays the sound and does not filter
        // again.
        if (s_SortAffinity != affinity)
        {
            s_SortAffinity = affinity;
            FilterHeroBox();
        }
    }

    private void UpdateCountText()
    {
        int numberUnlocked = BlitzHelper.currentUser.units.Count;
        // The owned count is the raw unit count, while the total counts only static characters
        // marked visible.
        int numberAvailable = GSStaticData<GSCharacter>.data.Values.Where(character => character.visible).Count();

        m_TxtHeroCount.text = LocUtil.Localize("TXT_SCRIPTS_HeroGrid_NumUnlocked", numberUnlocked, numberAvailable);
    }

    private void FilterHeroBox()
    {
        m_ScrollBox.ApplyFilter(CharacterIsVisible);
    }

    private void FillHeroBox(string affinity)
    {
        s_SortAffinity = affinity;

        List<Character> orderedList = new List<Character>(BlitzHelper.currentUser.units.Values);
        // The list is copied first, so sorting it leaves the user's unit dictionary unchanged.
        orderedList.Sort(CompareTo);

        List<HeroGridData> items = new List<HeroGridData>();
        
        // Add known characters
        foreach (Character character in orderedList)
        {
            HeroGridData item = CreateOwnedCharacter(character);

            if (item != null)
            {
                items.Add(item);
            }
        }

        // Add unknown characters
        List<GSCharacter> unownedCharacters = new List<GSCharacter>(GetUnownedCharacters());
        unownedCharacters.Sort(CompareTo);

        foreach (GSCharacter character in unownedCharacters)
        {
            HeroGridData item = CreateUnownedOrUpcomingCharacter(character);

            if (item != null)
            {
                items.Add(item);
            }
        }

        // Add unknown, upcoming characters
        List<GSCharacter> upcomingCharacters = new List<GSCharacter>(GetUpcomingCharacters().OrderBy(x => (int)x.heroState).ToList());

        foreach (GSCharacter character in upcomingCharacters)
        {
            HeroGridData item = CreateUnownedOrUpcomingCharacter(character);

            if (item != null)
            {
                items.Add(item);
            }
        }

        // The filter is set before the items are added, so the current affinity applies from the
        // start.
        FilterHeroBox();
        m_ScrollBox.AddItems(items, GetItemPrefab().gameObject, false);
    }

    private IEnumerable<GSCharacter> GetUnownedCharacters()
    {
        foreach (GSCharacter character in GSStaticData<GSCharacter>.data.Values)
        {
            if (!character.visible || m_InstantiatedClassIDs.Contains(character.classID) || string.IsNullOrEmpty(character.image))
            {
                continue;
            }

            character.heroState = GSCharacterEvent.CharacterState(character.classID);

            if (character.heroState == HeroState.Owned)
            {
                yield return character;
            }
        }
    }

    private IEnumerable<GSCharacter> GetUpcomingCharacters()
    {
        foreach (GSCharacter character in GSStaticData<GSCharacter>.data.Values)
        {
            if (!character.visible || m_InstantiatedClassIDs.Contains(character.classID) || string.IsNullOrEmpty(character.image))
            {
                continue;
            }

            character.heroState = GSCharacterEvent.CharacterState(character.classID);

            if (character.heroState != HeroState.Owned)
            {
                yield return character;
            }
        }
    }

    private listItem_Character GetItemPrefab()
    {
        if (m_ItemPrefab == null)
        {
            // The prefab is loaded from Resources on first use and then reused.
            m_ItemPrefab = Resources.Load<listItem_Character>(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH);
        }

        return m_ItemPrefab;
    }

    private HeroGridData CreateOwnedCharacter(Character character)
    {
        // During the tutorial only classes in availableClasses are added. A class skipped here is
        // never recorded, so it can still come back later as an unowned or upcoming entry.
        if ((IntroTutorialManager.isTutorial && IntroTutorialManager.availableClasses.Contains(character.classID)) || !IntroTutorialManager.isTutorial)
        {
            m_InstantiatedClassIDs.Add(character.classID);
            return new HeroGridData(character, UnlockedUnitSelected);
        }

        return null;
    }

    private HeroGridData CreateUnownedOrUpcomingCharacter(GSCharacter character)
    {
        m_InstantiatedClassIDs.Add(character.classID);

        return new HeroGridData(character, LockedUnitSelected);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, true, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }

    private bool CharacterIsVisible(ScrollBox2DataSource dataSource)
    {
        // Any entry that is not a HeroGridData is hidden. Otherwise an empty filter shows
        // everything, and a set filter matches either the owned character's affinity or the static
        // character's affinity.
        HeroGridData heroGridItem = dataSource as HeroGridData;

        if (heroGridItem == null)
        {
            return false;
        }

        bool show = string.IsNullOrEmpty(s_SortAffinity)
            || (heroGridItem.Character != null && heroGridItem.Character.affinity == s_SortAffinity)
            || (heroGridItem.StaticCharacter != null && heroGridItem.StaticCharacter.affinity == s_SortAffinity);

        return show;
    }
}
