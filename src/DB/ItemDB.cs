using System.Collections.Generic;
using UnityEngine;
using System;
using Core;
/// <summary>
/// This is the Item Database
/// 
/// example usage:
///         GSItem g = ItemDB.GetItem(ID);
///         List<GSItemAttributes> l1 = ItemDB.GetItemAttributes(g.ID);
/// </summary>
namespace DB {
    public class ItemDB
    {
        [Serializable]
        public class DailyItemReward
        {
            public int dailyRewardID;
            public int day;
            public int itemID;
            public int isBonus;
        }
        
        private class itemObj{
            public DailyItemReward[] dailyItemRewards;
        }

        private static List<DailyItemReward> s_DailyItemRewards;

        public static void Reset()
        {
            s_DailyItemRewards = null;
        }

        public static void initFromEditor() {
        }

        public static void init() {
            // load the bindata db
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("ItemDB_DailyItemRewards");
            ObjectSerializer<List<DailyItemReward>> objectSerializer = new ObjectSerializer<List<DailyItemReward>>();
            s_DailyItemRewards = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);
        }

        private static void initFromJSON() {
        }

        /// <summary>
        /// check if an item exists
        /// </summary>
        public static bool ItemExists(int id) {
            // ByID logs an error when the ID is missing, so this check still writes to the error
            // log.
            GSItem item = GSItem.ByID(id.ToString());
            return item != null;
        }

        /// <summary >
        /// Gets an item by its ID
        /// </summary >
        public static GSItem GetItem(int id) {
            //first check the item exists
            GSItem item = GSItem.ByID(id.ToString());
            if (item == null) {
                Debug.LogError("couldnt find item with id " + id.ToString());
            }
            return item;
        }

        /// <summary >
        /// Gets the item attributes of an item for an itemID
        /// </summary >
        public static List<GSItemAttributes> GetItemAttributes(int itemID) {
            return GSItemAttributes.ByItemId(itemID);
        }

        /// <summary >
        /// Gets the daily rewards..
        /// </summary >
        public static List<DailyItemReward> GetDailyRewards(int dailyRewardID) {
            if (s_DailyItemRewards == null) {
                init();
            }
            List<DailyItemReward> rewards = new List<DailyItemReward>();
            foreach (var reward in s_DailyItemRewards) {
                if (reward.dailyRewardID == dailyRewardID) {
                    rewards.Add(reward);
                }
            }
            return rewards;
        }
        
        /// <summary>
        /// Converts a list of items into a dictionary that expresses the count of each item.
        /// </summary>
        /// <returns>The comprehensive counts.</returns>
        /// <param name="items">List of items to count.</param>
        public static Dictionary<int, int> ItemCounts( List<GSItem> items ) {
            Dictionary<int, int> itemCounts = new Dictionary<int, int>();
            foreach( GSItem item in items ) {
                // Currency items add their amount from the attributes, other items add one for
                // each occurrence.
                if( !itemCounts.ContainsKey( item.ID ) ) {
                    itemCounts[item.ID] = 0;
                }

                if( (ItemCategory)item.category == ItemCategory.CURRENCY ) {
                    itemCounts[ item.ID ] += CurrencyAmount( item.ID );
                }
                else {
                    itemCounts[ item.ID ]++;
                }
            }

            return itemCounts;
        }

        // -------------------------------------------------------------
        // General Item Stuff
        // -------------------------------------------------------------
        public static int LootTokenAmount(int itemID) {
            GSItem item = GetItem(itemID);
            if (item != null && (ItemCategory)item.category == ItemCategory.LOOT_TOKEN) {
                var attributes = GetItemAttributes(itemID);
                if (attributes.Count > 0)
                    return attributes[0].val1;
            }
            return 0;
        }

        public static int CurrencyAmount(int itemID) {
            GSItem item = GetItem(itemID);
            if (item != null && (ItemCategory)item.category == ItemCategory.CURRENCY) {
                var attributes = GetItemAttributes(itemID);
                if (attributes.Count > 0)
                    return attributes[0].val2;
            }
            return 0;
        }

        /// <summary>
        /// Gets the name of the sprite image.
        /// </summary>
        /// <returns>The image resource name.</returns>
        /// <param name="itemID">item ID.</param>
        /// <param name="shopVersion">whether this is used in the shop, meaning larger images than downtime</param>
        public static string LoadSpriteImageName( int itemID, bool shopVersion = false ) {
            GSItem item = ItemDB.GetItem(itemID);
            if( item == null ) {
                return null;
            }

            // Every category except BAG and CURRENCY uses the item's own img field.
            string imageName = string.Empty;
            switch( (ItemCategory)item.category ) {
                case ItemCategory.LOOT_TOKEN: imageName = item.img; break;
                case ItemCategory.EXCHANGE_ITEM:
                case ItemCategory.RECIPE_MATERIAL:
                case ItemCategory.EVOLVING_MATERIAL:
                    imageName = item.img;
                    break;
                case ItemCategory.CURRENCY: imageName = CurrencySpritePath( item.ID, shopVersion ); break;
                
                case ItemCategory.CHEST: imageName = item.img; break;
                // Bags always show the energy icon, whatever their img is set to.
                case ItemCategory.BAG: imageName = "Ico_Energy"; break;
                default: imageName = item.img; break;
            }

            return imageName;
        }
       

        /// <summary>
        /// Gets the currency sprite path.
        /// </summary>
        /// <returns>The currency sprite path.</returns>
        /// <param name="itemID">item ID.</param>
        /// <param name="shopVersion">whether this is used in the shop, meaning larger images than downtime</param>
        public static string CurrencySpritePath( int itemID, bool shopVersion = false ) {
            string iconPath = string.Empty;
            List<GSItemAttributes> attributes = GetItemAttributes( itemID );
            if( attributes.Count > 0 ){
                int currencyType = attributes[0].val1;
                switch( currencyType ) {
                    case (int)LocalUser.CurrencyEnum.coins: iconPath = shopVersion ? "UI_Eco_Coin02" : "UI_Eco_Coin"; break;
                    case (int)LocalUser.CurrencyEnum.crowns: iconPath = shopVersion ? "UI_Eco_Crowns02" : "UI_Eco_Crowns"; break;

                    default: Debug.LogError( "[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currencyType ); break;
                }
            }

            // An unknown currency or an item with no attributes returns an empty string.
            return iconPath;
        }

        /// <summary>
        /// Gets the currency sprite path.
        /// </summary>
        /// <returns>The currency sprite path.</returns>
        /// <param name="type">The Currency Type</param>
        /// <param name="shopVersion">whether this is used in the shop, meaning larger images than downtime</param>
        public static string CurrencySpritePath( LocalUser.CurrencyEnum type, bool shopVersion = false ) {
            string iconPath = string.Empty;
            switch( type ) {
                case LocalUser.CurrencyEnum.coins: iconPath = shopVersion ? "UI_Eco_Coin02" : "UI_Eco_Coin"; break;
                case LocalUser.CurrencyEnum.crowns: iconPath = shopVersion ? "UI_Eco_Crowns02" : "UI_Eco_Crowns"; break;
                default: Debug.LogError( "[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + type ); break;
            }
            return iconPath;
        }

        public static int CurrencyType( int itemID, bool shopVersion = false ) {
            List<GSItemAttributes> attributes = GetItemAttributes( itemID );
            if( attributes.Count > 0 ) {
                // val1 is read as the currency type and compared against LocalUser.CurrencyEnum
                // values; -1 means the item has no attributes.
                return attributes[0].val1;
            }
            else {
                Debug.LogError("ItemDB.CurrencyType: No attributes for item with id " + itemID + ".");
                return -1;
            }
        }
    }
}
