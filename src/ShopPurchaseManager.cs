/*
 * Drives a store purchase from the shop menu to its result, along two paths. Real-money purchases
 * go through BuyIAP, BuyIAPAndroid or BuyGSIAPDataIOS. Each shows a small loader and hands an
 * IAPPurchaser found in the scene a pair of callbacks built by OnSuccessCallback and
 * OnFailureCallback. Those callbacks hide the loader, show rewards or an error popup, and report
 * true or false to the caller. In-game currency purchases go through BuyItem, which sends a server
 * message and passes the response to ItemBought for analytics, caller callbacks and a currency
 * refresh. The static OnPurchase event fires only after a successful purchase on either path.
 */
using System;
using Core;
using DB;
using ECGIAP;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using ServerObjects;

/// <summary>
/// Shop purchase manager handles things related to going from pressing item in item menu -> end buy process.
/// </summary>
public class ShopPurchaseManager: Singleton<ShopPurchaseManager> {
    /// <summary>
    /// Static, so listeners hear purchases from any caller. It is raised after the caller's own
    /// success callback and never on failure.
    /// </summary>
    public static event Action<GSStoreItems> OnPurchase;

    /// <summary>
    /// Failure reasons arrive as strings, so the cancel reason is turned into its name once and
    /// compared by text in IAPFailure.
    /// </summary>
    private static readonly string USER_CANCELLED_ERROR = PurchaseFailureReason.UserCancelled.ToString();

    public void BuyIAP(GSStoreItems selectedStoreObj, Action<bool> onComplete = null) {
        Debug.Log($"ShopPurchaseManager.BuyIAP: Starting iap of \"{selectedStoreObj.name}\"\n timestamp {Time.realtimeSinceStartup}");
        // Looks up the Android store product for the item's IAPID and always goes through
        // BuyIAPAndroid; BuyGSIAPDataIOS is not reached from here.
        BuyIAPAndroid(StoreDB.GetAndroidIAP(selectedStoreObj.IAPID).productID, selectedStoreObj, onComplete);
    }

    public void BuyGSIAPDataIOS(string productID, GSStoreItems selectedStoreObj, Action<bool> onComplete = null) {
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
        Debug.Log($"ShopPurchaseManager.BuyGSIAPDataIOS: Starting iap of \"{selectedStoreObj.name}\"\n timestamp {Time.realtimeSinceStartup}");

        // FindObjectOfType returns the first active IAPPurchaser in the scene, so one must be
        // loaded before any purchase starts.
        FindObjectOfType<IAPPurchaser>().BuyConsumable(productID, OnSuccessCallback(selectedStoreObj, onComplete), OnFailureCallback(onComplete));
    }

    public void BuyIAPAndroid(string productID, GSStoreItems selectedStoreObj, Action<bool> onComplete = null) {
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, 0f);
        Debug.Log($"ShopPurchaseManager.BuyIAPAndroid: Starting iap of \"{selectedStoreObj.name}\"\n timestamp {Time.realtimeSinceStartup}");
        FindObjectOfType<IAPPurchaser>().BuyConsumable(productID, OnSuccessCallback(selectedStoreObj, onComplete), OnFailureCallback(onComplete));
    }

    public void BuyItem(GSStoreItems selectedItem, menu_Shop.StoreCategory currentTab, Action<GSStoreItems, ServerObj_Response> onSuccess, Action<GSStoreItems, ServerObj_Response> onFailed, Action<GSStoreItems, ServerObj_Response> onComplete) {
        // Selected item is a daily event item we should check if it has a daily event.
        if (selectedItem.storeEvent != null && selectedItem.storeEvent.daily == 1) {
            // A missing event item or schedule sends an empty ID instead of throwing; the asserts
            // flag it in development builds.
            var storeItemId = (selectedItem.storeEventItem != null) ? selectedItem.storeEventItem.id : Str.EMPTY;
            Debug.Assert(selectedItem.storeEventItem != null, Str.Build("ShopPurchaseManager.BuyItem() ", selectedItem.name, " has null storeEventItem"));

            var scheduleId = (selectedItem.storeEvent.schedule != null) ? selectedItem.storeEvent.schedule.id : Str.EMPTY;
            Debug.Assert(selectedItem.storeEvent.schedule != null, Str.Build("ShopPurchaseManager.BuyItem() ", selectedItem.name, " has null schedule"));

            ServerManager.Instance.SendMSG_storeClaimDailyStoreItem(storeItemId, scheduleId, (ServerObj_Response resp) => {
                ItemBought(selectedItem, resp, currentTab, onSuccess, onFailed, onComplete);
            });
        } else {
            // Regular items are bought as a one-off craft of the item's crafting ID at the store.
            // Both branches end in ItemBought with the server response.
            ServerManager.Instance.SendMSG_villageCraft(selectedItem.craftingID, "store", unitID: -10, processedCallback: (ServerObj_Response resp) => {
                ItemBought(selectedItem, resp, currentTab, onSuccess, onFailed, onComplete);
            }, qty: 1);
        }
    }

    void ItemBought(GSStoreItems selectedItem, ServerObj_Response resp, menu_Shop.StoreCategory currentTab, Action<GSStoreItems, ServerObj_Response> onSuccess, Action<GSStoreItems, ServerObj_Response> onFailed, Action<GSStoreItems, ServerObj_Response> onComplete) {
        // Only the first currency cost is reported to analytics, labelled Crowns, Coins or Unknown
        // by its type.
        var costs = StoreDB.CalculateCraftCosts(selectedItem.craftingID);
        var currencyType = costs.firstCurrencyCost.type == (int) LocalUser.CurrencyEnum.crowns ? "Crowns" :
                           costs.firstCurrencyCost.type == (int) LocalUser.CurrencyEnum.coins ? "Coins" :
                           "Unknown";
        var storeObjId = "craftingID_" + selectedItem.craftingID.ToString();

        if (resp != null) {
            // Counts what was granted for analytics. Each item adds its quantity and each unit or
            // pet adds one, so items with quantities 3 and 2 plus one unit give 6.
            int unitsAddedCount = 0;
            if(resp.itemsAdded != null) {
                foreach(var i in resp.itemsAdded) {
                    unitsAddedCount += i.quantity;
                }
            }
            if(resp.unitsAdded != null) {
                foreach(var u in resp.unitsAdded) {
                    unitsAddedCount++;
                }
            }
            if(resp.petAdded != null) {
                foreach (var p in resp.petAdded) {
                    unitsAddedCount++;
                }
            }
            // Any non-null added list, a stamina value of zero or more, or positive quick-loot
            // stamina counts as a grant. A success flag with none of these is logged as a failed
            // purchase.
            bool hasAddedItems = resp.itemsAdded != null || resp.unitsAdded != null || resp.curAdded != null || resp.petAdded != null || resp.stamina >= 0 || resp.quickLootStamina > 0;
            if (resp.success && hasAddedItems) {
                Singleton<AnalyticsManager>.Instance.PurchaseMade(selectedItem.name, storeObjId, unitsAddedCount, costs.firstCurrencyCost.amount, currencyType, null, currentTab.ToString());

                if (onSuccess != null)
                    onSuccess(selectedItem, resp);

                if (OnPurchase != null)
                    OnPurchase(selectedItem);
            } else {
                Singleton<AnalyticsManager>.Instance.PurchaseFailed(selectedItem.name, storeObjId, unitsAddedCount, costs.firstCurrencyCost.amount, currencyType, null, currentTab.ToString());
                if (onFailed != null)
                    onFailed(selectedItem, resp);
            }
        } else {
            // With no response, the failure is logged with the item's listed quantity and onFailed
            // is not called. onComplete below still runs, with a null response.
            Singleton<AnalyticsManager>.Instance.PurchaseFailed(selectedItem.name, storeObjId, selectedItem.descQuantity, costs.firstCurrencyCost.amount, currencyType, null, currentTab.ToString());
        }

        if (onComplete != null)
            onComplete(selectedItem, resp);

        // Runs on every outcome so shown balances match the current user after the server's reply.
        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "BuyItem");
    }

    Action<Product, ServerObj_Response> OnSuccessCallback(GSStoreItems selectedStoreObj, Action<bool> onComplete) {
        return (product, resp) => {
            // IAPComplete runs first, so the loader is hidden and the reward screen opened before
            // the caller hears true and before OnPurchase listeners run.
            IAPComplete(product, selectedStoreObj, resp);
            if (onComplete != null)
                onComplete(true);

            if (OnPurchase != null)
                OnPurchase(selectedStoreObj);
        };
    }

    Action<Product, string, string> OnFailureCallback(Action<bool> onComplete) {
        return (product, productID, error) => {
            // Failure hides the loader and reports false to the caller; OnPurchase is not raised.
            IAPFailure(error);

            if (onComplete != null)
                onComplete(false);
        };
    }

    void IAPComplete(Product product, GSStoreItems storeObj, ServerObj_Response resp) {
        Debug.Log($"ShopPurchaseManager.IAPComplete: Finishing iap of \"{storeObj.name}\"\n timestamp {Time.realtimeSinceStartup}");

        Singleton<LoadingManager>.Instance.HideSmallLoad();

        // Either menu lookup may be null; the branches below choose how the reward screen is shown
        // based on which menus exist.
        var storeMenu = VillageManager.Instance.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
        var bundleMenu = VillageManager.Instance.GetMenu<menu_ShopPackPreview>(VillageManager.MenuType.Menu_ShopPackPreview);
        if (bundleMenu == null) {
            Debug.LogError("bundleMenu was null");
        } else {
            Debug.Log("bundleMenu was found!");
        }

        if (bundleMenu != null) {
            // With a bundle preview open, the reward sequence closes it when the sequence ends,
            // and the shop, if present, is rebuilt on its current tab.
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) => {
                menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure, () => {
                    if (bundleMenu != null)
                    {
                        Debug.Log("Closing the Bundle Menu");
                        bundleMenu.CloseMenu();
                    }
                    else
                    {
                        Debug.Log("There was no bundle Menu to close after the reward sequence");
                    }
            });
            });
            // storeMenu may be absent on this path.
            if (storeMenu != null)
                storeMenu.Setup(storeMenu.CurrentMenuState, false, true, LocalUser.UserResoureType.none);
        } else if (storeMenu != null && storeMenu.CurrentMenuState != menu_Shop.StoreCategory.currencies) {
            // Without a bundle preview, the shop is rebuilt only when it is open on a tab other
            // than currencies. On the currencies tab, or with no shop, the last branch just shows
            // the rewards.
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) => {
                menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
            });
            storeMenu.Setup(storeMenu.CurrentMenuState, false, true, LocalUser.UserResoureType.none);
        } else {
            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (menu) => {
                menu.Setup(resp, RewardSequenceScreen.Skintype.Treasure);
            });
        }
    }


    void IAPFailure(string error) {
        Debug.LogWarning($"[STORE MENU FIXES TEST] IAP failure: cancelled {error}\ntimestamp {Time.realtimeSinceStartup}");
        Singleton<LoadingManager>.Instance.HideSmallLoad();

        // A user cancel closes quietly; every other reason, including an empty one, shows a
        // localized purchase-error popup.
        if (error != USER_CANCELLED_ERROR) {
            PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_UI_Options_PurchaseIssue, ScriptLocalization.TXT_UI_Purchase_Error);
        }
    }
}
