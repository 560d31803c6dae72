using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The store: its items (GSStoreItems), their in-app purchase data and what crafting them costs.
/// </summary>
namespace DB {
    public class StoreDB {
        public static void Reset() {
        }

        public static GSStoreItems GetStoreItem(int id) {
            return GSStoreItems.ByID(id.ToString());
        }

        /// <summary>
        /// The store item sold under this in-app product id.
        /// </summary>
        public static GSStoreItems GetStoreItem(string productId) {
            GSIAPDataAndroid droid = GSStaticData<GSIAPDataAndroid>.data.Values.FirstOrDefault(x => x.productID == productId);
            GSIAPDataIOS ios = GSStaticData<GSIAPDataIOS>.data.Values.FirstOrDefault(x => x.productID == productId);
            int iapID = droid != null ? droid.IAPID : ios != null ? ios.IAPID : 0;
            return iapID == 0 ? null : GSStoreItems.ByIAPId(iapID);
        }

        /// <summary>
        /// Like GetStoreItem, without logging a missing id.
        /// </summary>
        public static GSStoreItems GetStoreItemFaster(int id) {
            GSStoreItems item;
            return GSStoreItems.data.TryGetValue(id.ToString(), out item) ? item : null;
        }

        public static List<GSStoreItems> GetStoreItems() {
            return GSStoreItems.data.Values.Where(IsItemVisible).ToList();
        }

        /// <summary>
        /// The visible items of a store tab.
        /// </summary>
        public static List<GSStoreItems> GetStoreItems(int tabID) {
            List<GSStoreItems> items = GSStoreItems.ByTabId(tabID);
            return items == null ? new List<GSStoreItems>() : items.Where(IsItemVisible).ToList();
        }

        /// <summary>
        /// Shown when visible, the player has its required key and not its hiding key.
        /// </summary>
        public static bool IsItemVisible(GSStoreItems item) {
            LocalUser user = BlitzHelper.currentUser;
            if (!item.isVisible) return false;
            if (item.reqKey > 0 && (user == null || !user.HasKey(item.reqKey))) return false;
            return item.hideKey <= 0 || user == null || !user.HasKey(item.hideKey);
        }

        public static void OpenStoreMenu(GSStoreItems item) {
            VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, aMenu => {
                aMenu.Setup((menu_Shop.StoreCategory)item.tabID, false, false, LocalUser.UserResoureType.none);
                aMenu.BuyItem(item);
            });
        }

        public static GSIAPDataAndroid GetAndroidIAP(int IAPID) {
            return GSStaticData<GSIAPDataAndroid>.data.Values.FirstOrDefault(x => x.IAPID == IAPID);
        }

        public static GSIAPDataIOS GetIOSIAP(int IAPID) {
            return GSStaticData<GSIAPDataIOS>.data.Values.FirstOrDefault(x => x.IAPID == IAPID);
        }

        /// <summary>
        /// The US dollar price the product is listed at (for analytics).
        /// </summary>
        public static float getDevReferencePrice(int IAPID) {
            GSIAPDataAndroid droid = GetAndroidIAP(IAPID);
            return droid != null ? droid.priceUSD : 0f;
        }

        public static CraftingDB.CraftCosts CalculateCraftCosts(int craftingID) {
            CraftingDB.CraftCosts costs = new CraftingDB.CraftCosts();
            List<GSCraftingRequirement> reqs = CraftingDB.GetCraftingRequirement(craftingID);
            if (reqs == null) return costs;
            foreach (GSCraftingRequirement req in reqs) {
                CraftingDB.Cost cost = new CraftingDB.Cost { type = req.reqKey, amount = req.reqVal };
                (req.craftingReqType == CraftingDB.REQ_ITEM ? costs.m_ItemCosts : costs.m_CurrencyCosts).Add(cost);
            }
            return costs;
        }

        /// <summary>
        /// Whether the player holds every cost; a short currency opens the out-of-resources menu when asked.
        /// </summary>
        public static bool CanAfford(CraftingDB.CraftCosts costs, bool showOutOfResources = true) {
            LocalUser user = BlitzHelper.currentUser;
            if (costs == null || user == null) return false;
            foreach (CraftingDB.Cost c in costs.m_ItemCosts) {
                if (user.items == null || !user.items.ContainsKey(c.type) || user.items[c.type] < c.amount) return false;
            }
            foreach (CraftingDB.Cost c in costs.m_CurrencyCosts) {
                if (!user.UserHasResources(c.type, c.amount, showOutOfResources)) return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the first currency cost: its currency icon and amount.
        /// </summary>
        public static void DisplayCost(CraftingDB.CraftCosts costs, SpriteSwapper icon, Text text) {
            CraftingDB.Cost cost = costs.firstCurrencyCost;
            if (icon != null && cost.type != 0) icon.SetSprite(ItemDB.CurrencySpritePath((LocalUser.CurrencyEnum)cost.type));
            if (text != null) text.text = cost.amount.ToString();
        }
    }
}
