/*
 * Keeps one registry from each VillageManager.MenuType to its GameMenu and hands out typed menus
 * through the static GetMenu. Awake records the instance and hides its children. Initialize must
 * run after the event menus bundle is loaded. It first takes child objects whose names match a
 * menu type, then pulls each scheduled event's menus from the bundle, and finally initialises the
 * collected menus. Until Initialize runs the dictionary is null, and GetMenu logs an error.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static readonly string EVENT_MENUS_BUNDLE_NAME = "menu_events";

    public static MenuManager Get()
    {
        return s_Singleton;
    }

    private void Awake()
    {
        // Every child starts inactive, whether or not its name matches a menu type.
        s_Singleton = this;

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void Initialize()
    {
        // Sized for every menu type, but only types with a matching child or a loaded prefab get
        // an entry.
        m_Menus = new Dictionary<VillageManager.MenuType, GameMenu>(VillageManager.ALL_MENU_TYPES.Length);

        for (int i = 0; i < VillageManager.ALL_MENU_TYPES.Length; i++)
        {
            VillageManager.MenuType menuType = VillageManager.ALL_MENU_TYPES[i];
            string strType = menuType.ToString();

            foreach (Transform child in transform)
            {
                // Only the first child whose name equals the enum name counts. A match without a
                // GameMenu is logged and left out.
                if (Core.Str.Equals(child.name, strType))
                {
                    GameMenu menu = child.GetComponent<GameMenu>();
                    if (menu != null)
                    {
                        m_Menus.Add(menuType, menu);
                    }
                    else
                    {
                        Debug.LogError(Core.Str.Build("MenuManager.Awake() No GameMenu on object ", strType));
                    }

                    break;
                }
            }
        }

        Debug.Assert(MenusABM.Get().IsAssetBundleLoaded(EVENT_MENUS_BUNDLE_NAME), Core.Str.Build("MenuManager.Initialize() ", EVENT_MENUS_BUNDLE_NAME, " bundle is not loaded"));

        Core.Str.AddLine("MenuManager.Initialize()");
        // Schedules whose event type has no GSEventBundle entry are skipped. Menu types shared
        // between events load once, because LoadMenu ignores keys already present.
        foreach (GSSchedule schedule in GSStaticData<GSSchedule>.data.Values)
        {
            string eventType = schedule.event_type.ToString();
            if (GSEventBundle.IDExists(eventType) == false)
            {
                Debug.LogWarning(Core.Str.Build("MenuManager.Initialize() No GSEventBundle data for event type ", eventType));
                continue;
            }

            Core.Str.AddLine("MenuManager.Initialize() Loading menus for ", schedule.id);

            VillageManager.MenuType firstMenuType = GSEventBundle.ByID(eventType).menuType;
            LoadMenu(firstMenuType);

            VillageManager.MenuType secondMenuType = GSEventBundle.ByID(eventType).menuType2;
            LoadMenu(secondMenuType);
        }

        Debug.Log(Core.Str.Finish());

        // Menus flagged DestroyOnClose are still prefab components here, so only the rest get
        // Initialize. Every registered menu gets OnEnterVillage.
        foreach (GameMenu menu in m_Menus.Values)
        {
            if (menu.DestroyOnClose() == false)
                menu.Initialize();

            menu.OnEnterVillage();
        }
    }

    private void LoadMenu(VillageManager.MenuType type)
    {
        if (type == VillageManager.MenuType.Menu_None)
            return;

        // Menu_None and already registered types return early, so Dictionary.Add never throws on a
        // duplicate key.
        if (m_Menus.ContainsKey(type))
            return;

        GameObject prefab = MenusABM.Get().LoadAsset<GameObject>(EVENT_MENUS_BUNDLE_NAME, type.ToString());
        if (prefab == null)
        {
            Debug.LogError(Core.Str.Build("MenuManager.Initialize() Failed to load menu ", type.ToString()));
            return;
        }

        GameMenu menu = prefab.GetComponent<GameMenu>();
        if (menu == null)
        {
            Debug.LogError(Core.Str.Build("MenuManager.Initialize() Prefab ", type.ToString(), " does not have a GameMenu component"));
            return;
        }

        // Persistent menus are instantiated under this object, keeping their local layout.
        // DestroyOnClose menus register the prefab's own component instead.
        if (menu.DestroyOnClose() == false)
        {
            menu = Instantiate(prefab).GetComponent<GameMenu>();
            menu.transform.SetParent(transform, false);
        }

        m_Menus.Add(type, menu);
    }

    /// <summary>
    /// Logs and returns null in four cases: no instance, Initialize not yet run, type not
    /// registered, or menu not a T.
    /// </summary>
    public static T GetMenu<T>(VillageManager.MenuType menuType) where T : GameMenu
    {
        if (s_Singleton == null)
        {
            Debug.LogError("MenuManager.GetMenu() Doesn't exist");
            return null;
        }
        if (s_Singleton.m_Menus == null)
        {
            Debug.LogError("MenuManager.GetMenu() Has not been initialized");
            return null;
        }

        GameMenu menu = null;
        if (s_Singleton.m_Menus.TryGetValue(menuType, out menu) == false)
        {
            Debug.LogError(Core.Str.Build("MenuManager.GetMenu() Could not find ", menuType.ToString()));
            return null;
        }

        T specificMenu = menu as T;
        if (specificMenu == null)
        {
            Debug.LogError(Core.Str.Build("MenuManager.GetMenu() Menu ", menuType.ToString(), " is not of type ", typeof(T).ToString()));
            return null;
        }

        return specificMenu;
    }

    private static MenuManager s_Singleton;

    private Dictionary<VillageManager.MenuType, GameMenu> m_Menus;
}
