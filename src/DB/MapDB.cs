/*
 * Holds map definitions keyed by integer ID, loaded from the "MapDB" text asset into a static
 * dictionary. Each lookup calls init when the cache is null, and Reset clears it so the next
 * lookup reloads. A map can be found by ID, which logs an error when it is missing, or by name
 * through a scan that returns null without logging.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;

/// <summary>
/// This is the Map Database
/// 
/// example usage:
///     MapDB.getMap(mapID);
/// </summary>
namespace DB {
    public class MapDB {

        [Serializable]
        public class MapItem {
            public int  ID;
            public string name;
            public string assetName;
            public string weatherSkillID;
            public int weatherDuration;
            public string ruleTooltipID;

            /// <summary>
            /// The parameters put ruleTooltipID before weatherDuration, unlike the field order, so
            /// callers passing arguments by position must follow this signature.
            /// </summary>
            public MapItem(int ID, string name, string assetName, string weatherSkillID, string ruleTooltipID, int weatherDuration) {
                this.ID = ID;
                this.name = name;
                this.assetName = assetName;
                this.weatherSkillID = weatherSkillID;
                this.weatherDuration = weatherDuration;
                this.ruleTooltipID = ruleTooltipID;
            }

            /// <summary>
            /// Defers entirely to GSTooltip.CanTooltipBeShown with this map's ruleTooltipID.
            /// </summary>
            public bool HasRuleToShow() {
                return GSTooltip.CanTooltipBeShown(this.ruleTooltipID);
            }
        }


        private static Dictionary<int, MapItem> s_Items;

        
        public static void Reset()
        {
            s_Items = null;
        }

        public static void initFromEditor() {
        }

        public static void init(){
            // load the bindata db
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("MapDB");
            ObjectSerializer<Dictionary<int, MapItem>> objectSerializer = new ObjectSerializer<Dictionary<int, MapItem>>();
            s_Items = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);
            
        }
        	
        private static void initFromJSON() {
        }
                        		                
		public static MapItem getMap( int ID ) {
            if( s_Items == null )
                init();
             
            if (!s_Items.ContainsKey(ID)) {
                Debug.LogError(Str.Build("MapDB.getMap: No map exists with the id ", ID.ToString(), "."));
                return null;
            }
            else
                return s_Items[ID];
        }

        /// <summary>
        /// Linear scan using exact string equality. If names repeat, the first match in the
        /// dictionary's enumeration order wins, and a miss returns null without logging.
        /// </summary>
        public static MapItem getMap( string name) {
            if( s_Items == null )
                init();
            foreach (var mapItem in s_Items.Values) {
                if (mapItem.name == name) {
                    return mapItem;
                }
            }
            return null;
        }

        public static Dictionary<int, MapItem> getAllMaps()
        {
            if (s_Items == null)
                init();
            // Returns the live cache rather than a copy.
            return s_Items;
        }
    }
}
