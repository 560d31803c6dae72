using UnityEngine;
using System.Collections;

/// <summary>
/// The menu that should fly in before the other menus after a purchase is made.
/// It gathers and disperses the proper amount of particles at the purchased item for the 
/// correct resource.
/// </summary>
public class Menu_CurrencyFlyer : GameMenu, IGameMenu
{
    private ServerObjects.ServerObj_Response servResponse; //the resource array that contains all the new resources gained from the purchase
    private menu_Shop shopParent; //parent menu of this one, needed to calculate certain offset positions for some resources.
    private Transform parent; //something for some of the sprites to spawn under and be a child of. To make things easier when whenever time to destroy those sprites.
    
    /// <summary>
    /// Setup the menu_ShopCurrencyFlyer
    /// </summary>
    /// <param name="servResponse">The serv response.</param>
    /// <param name="parent">Where generated sprites are parented.</param>
    public void Setup(ServerObjects.ServerObj_Response servResponse, Transform parent = null)
    {
        // A null parent falls back to this menu's own transform, so spawned sprites go away with
        // it.
        if(parent == null)
            this.parent = this.transform;
        else
            this.parent = parent;
        //cache the shop parent menu_Shop, if not null(primarily for development purposes)
        shopParent = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
        // Without the shop menu there are no anchor points to fly to, so the menu closes at once.
        if (shopParent == null) //should never be null during actual play, since this is spawned in the village and under shop menu
        {
            Debug.LogError("Shop Parent is missing!");
            CloseMenu();
            return;
        }
        this.servResponse = servResponse;
        //Spawn the correct sprite effects based on the servRsponse array.
        CreateFlyingSprites();
    }

    /// <summary>
    /// Creates the list of flying sprites based on the servResponse array
    /// </summary>
    private void CreateFlyingSprites()
    {
        if (servResponse.curAdded != null)
        {
            for (int iAdded = 0; iAdded < servResponse.curAdded.Length; iAdded++)
            {
                // Sprite count is a thirtieth of the amount, held to 5..20, so 60 gives 5 (2
                // clamped up) and 450 gives 15.
                float amount = Mathf.Clamp((float) servResponse.curAdded[iAdded].amount / 30f, 5f,20f);               
                // Only coins and crowns get sprites, each flying to its own shop anchor; any
                // other type is skipped.
                if (servResponse.curAdded[iAdded].currencyType == (int)CurrencyManager.CurrencyType.coins)
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.flySpriteAnchorCoin, Mathf.RoundToInt(amount), servResponse.curAdded[iAdded].currencyType);
                if (servResponse.curAdded[iAdded].currencyType == (int)CurrencyManager.CurrencyType.crowns)
                    SpriteFlyer.CreateFlyingCurrencySprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.flySpriteAnchorCrown, Mathf.RoundToInt(amount), servResponse.curAdded[iAdded].currencyType);
             }
        }
        else if (servResponse.stamina > 0)
        {
            SpriteFlyer.CreateStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, shopParent.flySpriteAnchorStamina, 5);
        }
        else if (servResponse.quickLootStamina > 0)
        {
            SpriteFlyer.CreateQuickLootStaminaFlyingSprite(SpriteFlyer.FlyerAnimType.BurstAndFlyToPoint, parent, VillageManager.Instance.m_TargetQuickLoot.GetComponent<RectTransform>(), 5);
        }

        // The close timer starts on every path, even when no sprite was made.
        StartCoroutine(closeThis());
    }

    /// <summary>
    /// Coroutine that closes this menu after a fixed time.
    /// </summary>
    /// <returns>The wait for animation.</returns>
    private IEnumerator closeThis()
    {
        yield return new WaitForSeconds(1.0f);
        CloseMenu();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
