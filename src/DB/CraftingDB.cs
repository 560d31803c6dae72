using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Reads what crafting gives and costs from the GSCrafting* tables. A pack, item collection or
/// crafting item gives the contents of the crafting whose id is its first attribute's val1; a
/// multipurpose item gives one entry per attribute (val1 the item id, val2 the quantity).
/// </summary>
namespace DB {
    public class CraftingDB {
        public const int REQ_ITEM = 1;
        public const int REQ_CURRENCY = 2;

        /// <summary>
        /// An item that a crafting may give: the chance of it, and how many.
        /// </summary>
        [Serializable]
        public class QuantityChanceItem {
            public GSItem item;
            public float chance;
            public int minQuantity;
            public int maxQuantity;
            public LocalUser.CurrencyEnum currencyType;

            public QuantityChanceItem(GSItem item, float chance, int minQuantity, int maxQuantity, LocalUser.CurrencyEnum currencyType) {
                this.item = item;
                this.chance = chance;
                this.minQuantity = minQuantity;
                this.maxQuantity = maxQuantity;
                this.currencyType = currencyType;
            }
        }

        public class Cost {
            public int type;
            public int amount;
        }

        /// <summary>
        /// What a crafting costs: currencies (type is a LocalUser.UserResoureType) and items (type is the item id).
        /// </summary>
        public class CraftCosts {
            public List<Cost> m_CurrencyCosts = new List<Cost>();
            public List<Cost> m_ItemCosts = new List<Cost>();

            public Cost firstCurrencyCost { get { return m_CurrencyCosts.Count > 0 ? m_CurrencyCosts[0] : new Cost(); } }
        }

        public static void init() {
            GSStaticData<GSCrafting>.EnsureLoadedFromBinary();
            GSStaticData<GSCraftingItem>.EnsureLoadedFromBinary();
            GSStaticData<GSCraftingRequirement>.EnsureLoadedFromBinary();
        }

        public static void Reset() {
        }

        public static List<GSCraftingItem> GetCraftingItems(int craftingID) {
            return GSCraftingItem.ByCraftingId(craftingID);
        }

        public static List<GSCraftingRequirement> GetCraftingRequirement(int craftingID) {
            return GSCraftingRequirement.ByCraftingID(craftingID);
        }

        /// <summary>
        /// The crafting's items, each with its share of the total weight as its chance.
        /// </summary>
        public static List<QuantityChanceItem> FlattenCraftQC(int craftingID) {
            List<QuantityChanceItem> result = new List<QuantityChanceItem>();
            if (!GSStaticData<GSCraftingItem>.data.Values.Any(x => x.craftingID == craftingID)) {
                return result;
            }
            List<GSCraftingItem> items = GSCraftingItem.ByCraftingId(craftingID);
            float total = items.Sum(x => x.weight);
            foreach (GSCraftingItem ci in items) {
                GSItem item = GSItem.ByID(ci.itemID.ToString());
                if (item != null) {
                    result.Add(new QuantityChanceItem(item, total > 0 ? ci.weight / total : 1f, ci.min, ci.max, CurrencyOf(item)));
                }
            }
            return result;
        }

        /// <summary>
        /// A pack's contents; empty for an item that is not a pack.
        /// </summary>
        public static List<QuantityChanceItem> FlattenPackQC(int itemID) {
            GSItem item = GSStaticData<GSItem>.IDExists(itemID.ToString()) ? GSItem.ByID(itemID.ToString()) : null;
            if (item == null || item.category != (int)ItemCategory.Pack) {
                return new List<QuantityChanceItem>();
            }
            return FlattenCraftQC(ContentsID(item));
        }

        /// <summary>
        /// What an item gives: the contents of a pack, collection or crafting item, else the item itself once.
        /// </summary>
        public static List<QuantityChanceItem> FlattenItemQC(int itemID) {
            GSItem item = GSItem.ByID(itemID.ToString());
            if (item == null) {
                return new List<QuantityChanceItem>();
            }
            switch ((ItemCategory)item.category) {
                case ItemCategory.Pack:
                case ItemCategory.ItemCollection:
                case ItemCategory.CraftingItem:
                    return FlattenCraftQC(ContentsID(item));
                default:
                    return new List<QuantityChanceItem> { new QuantityChanceItem(item, 1f, 1, 1, CurrencyOf(item)) };
            }
        }

        public static List<QuantityChanceItem> FlattenMultipurposeQC(string nameId) {
            List<QuantityChanceItem> result = new List<QuantityChanceItem>();
            GSItem mp = GSItem.ByNameId(nameId);
            if (mp == null) {
                return result;
            }
            foreach (GSItemAttributes a in GSItemAttributes.ByItemId(mp.ID)) {
                GSItem item = GSItem.ByID(a.val1.ToString());
                if (item != null) {
                    result.Add(new QuantityChanceItem(item, 1f, a.val2, a.val2, CurrencyOf(item)));
                }
            }
            return result;
        }

        /// <summary>
        /// The items an item gives, each passed through perItem (which may add to it) when given.
        /// </summary>
        public static List<GSItem> FlattenItem(int itemID, Func<GSItem, List<GSItem>> perItem = null) {
            return Expand(FlattenItemQC(itemID).Select(x => x.item), perItem);
        }

        public static List<GSItem> FlattenPack(int itemID, Func<GSItem, List<GSItem>> perItem = null) {
            return Expand(FlattenPackQC(itemID).Select(x => x.item), perItem);
        }

        /// <summary>
        /// One entry per item id: the lowest minimum, the highest maximum, the chances summed or the highest kept.
        /// </summary>
        public static Dictionary<string, QuantityChanceItem> GroupLikeItems(List<QuantityChanceItem> items, bool sumChances) {
            Dictionary<string, QuantityChanceItem> result = new Dictionary<string, QuantityChanceItem>();
            foreach (QuantityChanceItem qc in items) {
                QuantityChanceItem had;
                if (!result.TryGetValue(qc.item.id, out had)) {
                    result[qc.item.id] = new QuantityChanceItem(qc.item, qc.chance, qc.minQuantity, qc.maxQuantity, qc.currencyType);
                    continue;
                }
                had.minQuantity = Math.Min(had.minQuantity, qc.minQuantity);
                had.maxQuantity = Math.Max(had.maxQuantity, qc.maxQuantity);
                had.chance = sumChances ? had.chance + qc.chance : Math.Max(had.chance, qc.chance);
            }
            return result;
        }

        public static List<QuantityChanceItem> SortItemsByCategory(List<QuantityChanceItem> items) {
            return items.OrderBy(x => x.item.category).ThenBy(x => x.item.ID).ToList();
        }

        private static int ContentsID(GSItem item) {
            List<GSItemAttributes> attrs = GSItemAttributes.ByItemId(item.ID);
            return attrs.Count > 0 ? attrs[0].val1 : 0;
        }

        private static LocalUser.CurrencyEnum CurrencyOf(GSItem item) {
            return item.category == (int)ItemCategory.GiveCurrency ? (LocalUser.CurrencyEnum)ItemDB.CurrencyType(item.ID) : LocalUser.CurrencyEnum.none;
        }

        private static List<GSItem> Expand(IEnumerable<GSItem> items, Func<GSItem, List<GSItem>> perItem) {
            List<GSItem> result = new List<GSItem>();
            foreach (GSItem item in items) {
                result.AddRange(perItem != null ? perItem(item) : new List<GSItem> { item });
            }
            return result;
        }
    }
}
