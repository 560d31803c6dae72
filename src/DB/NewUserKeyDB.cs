/*
 * Provides the starting key quantities for a new user, read from the "NewUserKeyDB" text asset
 * into a static array on first use. GetDefaultKeys turns that array into a new keyID-to-quantity
 * dictionary on every call, so callers can change the result without touching the cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;

namespace DB {
    public class NewUserKeyDB : MonoBehaviour {
        private static keyImportObj[] s_keyData = null;

        [Serializable]
        private class keyImportObj
        {
            public int keyID;
            public int quantity;
        }

        public static void Reset()
        {
            s_keyData = null; 
        }

        public static void InitFromEditor() {
        }

        public static void Init() {
            // Load the bindata db.
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("NewUserKeyDB");
            ObjectSerializer<keyImportObj[]> objectSerializer = new ObjectSerializer<keyImportObj[]>();
            s_keyData = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);
        }

        private static void InitFromJSON() {
        }

        /// <summary>
        /// Gets the dictionary of keyID to quantity.
        /// </summary>
        public static Dictionary<int, int> GetDefaultKeys() {
            if( s_keyData == null ) {
                Init();
            }
            
            Dictionary<int, int> retVal = new Dictionary<int, int>();

            // If loading left the array null, an empty dictionary is returned and Init is tried
            // again on the next call.
            if(s_keyData != null)
            {
                for (int i = 0; i < s_keyData.Length; i++)
                {
                    // Add throws on a repeated keyID; rows (3, 2) and (5, 1) give {3: 2, 5: 1}.
                    retVal.Add(s_keyData[i].keyID, s_keyData[i].quantity);
                }
            }

            return retVal;
        }         
    }
}
