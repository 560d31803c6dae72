/*
 * Looks up localized strings by text ID and language code. init deserializes the "LocTextDB" asset
 * into s_LocTextData, then flattens its "textValues" rows into a two-level index in s_TextValues.
 * getLocText builds that index on first use and reads only from it. Reset clears both fields, so
 * the next lookup reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace DB {
    public class LocTextDB {
        public static Dictionary<string, List<Dictionary<string,string>>> s_LocTextData = null;
        /// <summary>
        /// Maps each textID to a map from langCode to textString.
        /// </summary>
        private static Dictionary<string, Dictionary<string,string>> s_TextValues;

        public static void Reset()
        {
            s_LocTextData = null;
            s_TextValues = null;
        }

        public static void initFromEditor() {
        }


        public static void init() {
            Dictionary<string, List<Dictionary<string, string>>> s_LocTextData_temp = new Dictionary<string, List<Dictionary<string, string>>>();
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("LocTextDB");
            ObjectSerializer<Dictionary<string, List<Dictionary<string, string>>>> objectSerializer = new ObjectSerializer<Dictionary<string, List<Dictionary<string, string>>>>(); 
            s_LocTextData = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);
            

            s_TextValues = new Dictionary<string, Dictionary<string,string> >();

            // Each row needs "textID", "langCode" and "textString" keys; rows (T1, en, A) and (T1,
            // fr, B) become s_TextValues["T1"] = {en: A, fr: B}.
            foreach( Dictionary<string,string> textValue in  s_LocTextData["textValues"] ) {
                if( !s_TextValues.ContainsKey( textValue["textID"] ) ) {
                    s_TextValues.Add(textValue["textID"] , new Dictionary<string, string>() );
                }
                // Dictionary.Add throws when a textID and langCode pair appears twice, so a
                // duplicate row aborts init.
                s_TextValues[textValue["textID"]].Add( textValue["langCode"], textValue["textString"] );
            }
        }

        private static void initFromJSON() {
        }


        /// <summary >
        /// Gets the localized text for a text ID and language code
        /// </summary >
        public static string getLocText( string textID, string langCode ) {
            if( s_TextValues == null ) {
                init();
            }
           
            // Each failure path logs and returns the same "text error!" string instead of
            // throwing, so callers always get a string back.
            if( s_TextValues == null ) {
                Debug.LogError("localized text not initialized");
                return "text error!";
            }
            
            if( !s_TextValues.ContainsKey( textID ) ) {
                Debug.LogError("could not find localized textID " + textID );
                return "text error!";    
            }
            if( !s_TextValues[textID].ContainsKey( langCode ) ) {
                Debug.LogError("could not find localized language ["+langCode+"] for text ID " + textID );
                return "text error!";    
            }

            return s_TextValues[textID][langCode];
        }
    }
}
