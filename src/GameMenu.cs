using UnityEngine;

/// <summary>
/// Base of every village menu: VillageManager opens it through OpenMenu and closes it through
/// CloseMenu, which calls OnMenuClose before the menu is hidden or destroyed.
/// </summary>
public class GameMenu : MonoBehaviour
{
    [HideInInspector]
    public VillageManager.MenuType m_MenuType;

    /// <summary>
    /// Called once when the village loads, for menus kept between openings.
    /// </summary>
    public virtual void Initialize()
    {
    }

    /// <summary>
    /// Called on every registered menu each time the village is entered.
    /// </summary>
    public virtual void OnEnterVillage()
    {
    }

    /// <summary>
    /// By default a menu is opened as a copy and destroyed on close; kept menus override this.
    /// </summary>
    public virtual bool DestroyOnClose()
    {
        return true;
    }

    public virtual void OpenMenu()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// A menu opened by VillageManager closes through it; a menu shown on its own (a panel inside
    /// another menu) runs OnMenuClose and hides itself.
    /// </summary>
    public virtual void CloseMenu()
    {
        VillageManager village = VillageManager.Instance;
        if (village != null && village.GetMenu(m_MenuType) == this)
        {
            village.CloseMenu(m_MenuType);
            return;
        }

        OnMenuClose();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Called when the menu closes, before it is hidden or destroyed.
    /// </summary>
    public virtual void OnMenuClose()
    {
    }

    /// <summary>
    /// Called by the resupply menu once the missing resources were bought for this menu.
    /// </summary>
    public virtual void UpdateAfterRessuply()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Update()
    {
    }
}
