using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Core;
using I2.Loc;

#region Type declarations
/// <summary>
/// Used to track all data single cell data structures
/// </summary>
[Serializable]
public class GSLevelExperience : GSStaticData<GSLevelExperience> {
    public int   level;
    public int   commonTotal;
    public int   commonToNext;
    public int   rareTotal;
    public int   rareToNext;
    public int   veryRareTotal;
    public int   veryRareToNext;
    public int   epicTotal;
    public int   epicToNext;
    public int   legendaryTotal;
    public int   legendaryToNext;

    /// <summary>
    /// Exp needed from this level to the next for the given rarity; an unknown rarity logs an error
    /// and gives 0.
    /// </summary>
    public int toNext(int rarity) {
        switch (rarity) {
            case ItemRarity.COMMON:
                return commonToNext;

            case ItemRarity.RARE:
                return rareToNext;

            case ItemRarity.VERY_RARE:
                return veryRareToNext;

            case ItemRarity.EPIC:
                return epicToNext;

            case ItemRarity.LEGENDARY:
                return legendaryToNext;

            default:
                Debug.LogError("Unsupported rarity: " + rarity);
                return 0;
        }
    }

    public int total(int rarity) {
        switch (rarity) {
            case ItemRarity.COMMON:
                return commonTotal;

            case ItemRarity.RARE:
                return rareTotal;

            case ItemRarity.VERY_RARE:
                return veryRareTotal;

            case ItemRarity.EPIC:
                return epicTotal;

            case ItemRarity.LEGENDARY:
                return legendaryTotal;

            default:
                Debug.LogError("Unsupported rarity: " + rarity);
                return 0;
        }
    }

    public static int toNext(int level, int rarity) {
        // Rows are keyed as "level N". Unlike total, this has no null check, so a missing level
        // throws instead of returning 0.
        return ByID("level " + level).toNext(rarity);
    }

    public static int total(int level, int rarity) {
        GSLevelExperience le = ByID("level " + level);
        if (le == null) { return 0; }
        return le.total(rarity);
    }

    /// <summary>
    /// Picks the highest level whose total exp is at or below the given exp, so rows may come in
    /// any order. For example, totals of 0, 100 and 250 with 180 exp give the level of the 100 row.
    /// </summary>
    public static int levelFromExperience(int rarity, int experience) {
        int level = 0;
        foreach(var le in data.Values) {
            if(experience >= le.total(rarity) && le.level > level) {
                level = le.level;
            }
        }

        // Only reached when no row matches, since valid levels are assumed to be at least 1.
        if(level == 0) {
            Debug.LogError("Could not find the level from experience for rarity " + rarity + " and experience " + experience);
        }

        return level;
    }
}
#endregion

#region Static data base classes
[Serializable]
public abstract class GSStaticData {
    public abstract void PostEditorFill();
    public abstract void PostRuntimeFill();
    public abstract void PostEditorFillComplete();
    public abstract void ClearStaticCache();
}

/// <summary>
/// Keep track of all the static data sources
/// </summary>
public class GSStaticDataManager {
    private static List<GSStaticData> s_AllData = new List<GSStaticData>();

    /// <summary>
    /// Register a new static data source
    /// </summary>
    /// <param name="static data">static data.</param>
    public static void Register(GSStaticData gsData) {
        // Holds one sample instance per table, so Reset can reach each table's static cache.
        s_AllData.Add(gsData);
    }

    /// <summary>
    /// Clears all static data caches
    /// Useful for reseting before tests
    /// </summary>
    public static void Reset() {
        for (int i = 0; i < s_AllData.Count; ++i) {
            s_AllData[i].ClearStaticCache();
        }
        // Each table registers again on its next RuntimeFill.
        s_AllData.Clear();
    }
}

/// <summary>
/// Base class for all static data sources
/// </summary>
[Serializable]
public class GSStaticData<T> : GSStaticData where T : GSStaticData {
    // Every piece of static data must have an ID that can be uniquely identified within that source
    public string id;       

    // Local variables needed for runtime functionality
    protected static string   _tableName = null;        // Used to cache the table name when first accessed
    /// <summary>
    /// Compared on every data access, so a change of language forces the table to reload.
    /// </summary>
    private  static string   _dataLanguageCode = null;  // used to check if the in memory data is in the same language as the rest of the game.
    private  static Dictionary<string, T> s_Data = null;       // Local cache of the static data source

    // Tables that don't need to be loaded to clients
    static readonly HashSet<string> serverOnly = new HashSet<string> {{ "Schedule" }};

    #region Generic implmentation of static data source
    protected static string tableName {
        get {
            if(_tableName == null) {
                string name = typeof(T).Name;
                // The "GS" prefix is stripped, so GSLevelExperience reads from the
                // "LevelExperience" asset.
                if(name.StartsWith("GS")) {
                    name = name.Substring(2);
                }

                _tableName = name;
            }

            return _tableName;
        }
    }

    /// <summary>
    /// The collection of all pieces of static data
    /// </summary>
    public static Dictionary<string, T> data {
        get {
            // Load if it hasn't been yet or if the language has changed.
            if (s_Data == null || !Str.Equals(_dataLanguageCode, LocalizationManager.CurrentLanguageCode)) {

                // A server-only table is never loaded here, and data stays null until it is filled
                // some other way.
                if(!serverOnly.Contains(tableName)) {
                    LoadFromBinary();
                } else {
                    Debug.LogError("Trying to retrieve data from server-only " + tableName + " before it's been filled");
                }
            }
            
            return s_Data;
        }
    }

    /// <summary>
    /// Gets the singular piece of data with the given ID
    /// </summary>
    /// <returns>The matching piece of data</returns>
    /// <param name="id">ID to search for</param>
    public static T ByID(string id) {
        if(string.IsNullOrEmpty(id)) {
            Debug.Log("Id is null / empty");
            return null;
        }
        
        // Reading data can trigger a load, and it stays null when loading fails.
        if(data == null) {
            Debug.Log("Data is null");
            return null;
        }

        if (!IDExists(id)) {
            Debug.LogError(tableName + ": could not find id \"" + id + "\"");
            return null;
        }

        return data[id];
    }

    public static bool IDExists(string id) {
        return id != null && data != null && data.ContainsKey(id);
    }

    /// <summary>
    /// Fill in the static data from runtime preordained values
    /// Usually saved binary data
    /// </summary>
    /// <param name="data">data we're providing.</param>
    ///
    public static void RuntimeFill(Dictionary<string, T> data) {
        s_Data = data;

        // Post process
        foreach (T member in s_Data.Values) {
            member.PostRuntimeFill();
        }

        // Have the static data manager keep track of this data instance in case it needs to reset the static caching.
        using (Dictionary<string, T>.ValueCollection.Enumerator enumerator = s_Data.Values.GetEnumerator()) {
            if (enumerator.MoveNext()) {
                GSStaticDataManager.Register(enumerator.Current);
            }
        }
        
        // This data has now been made for the current language
        _dataLanguageCode = LocalizationManager.CurrentLanguageCode;
    }

    /// <summary>
    /// Fill in the static data from the JSON returned from the
    /// Google Sheets API
    /// </summary>
    /// <param name="data">JSON from Google Sheet API.</param>

    public static string EditorFill(Dictionary<string, Dictionary<string, object>> data) {
        // Goes through JSON text so that Json.NET maps the sheet cells onto the fields of T.
        string rawData = JsonConvert.SerializeObject(data, Formatting.Indented);
        Debug.Log(tableName + ":\n" + rawData);

        JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
        serializerSettings.Converters.Add(new StringEnumConverter { CamelCaseText = true });
        serializerSettings.Converters.Add(new ServerManager.BoolConverter());

        s_Data = JsonConvert.DeserializeObject<Dictionary<string, T>>(rawData, serializerSettings);
        foreach (T member in s_Data.Values) {
            member.PostEditorFill();
        }

        // A second pass, so the complete hooks can rely on every member having run PostEditorFill.
        foreach (T member in s_Data.Values) {
            member.PostEditorFillComplete();
        }

        return rawData;
    }

    /// <summary>
    /// Fills in the data from Google Sheets, and if the data isn't for just server use, saves it to storage
    /// </summary>
    /// <returns>Raw JSON data downloaded from Google</returns>
    /// <param name="data">JSON data downloaded from Google</param>
    public static string FillAndSave(Dictionary<string, Dictionary<string, object>> data) {
        string rawData = EditorFill(data);
        if (!serverOnly.Contains(tableName)) {
            SaveToBinary();
        }
        return rawData;
    }


    /// <summary>
    /// The editor path for the binary file.
    /// </summary>
    public static string editorPath {
        get {
            return "Assets/ExternalData/bindata/Google Sheets/" + tableName + ".bytes";
        }
    }

    // Stubbed to allow the dedicated server to link
    public static void SaveToBinary() {
        Debug.LogError("Can't save binary data outside Unity");
    }

    #region Runtime utilities
    /// <summary>
    /// Loads the from binary if it hasn't been loaded yet.
    /// </summary>
    public static void EnsureLoadedFromBinary() {
        // Unlike data, this never checks the language, so stale language data stays in place.
        if (s_Data == null) {
            LoadFromBinary();
        }
    }

    /// <summary>
    /// Loads from binary.
    /// Ads it to the list of loaded.
    /// </summary>
    public static void LoadFromBinary() {
        TextAsset ta = null;
        if(!MenusABM.Exists()) {
            Debug.LogError("ABM does not exist yet");
            s_Data = null;
            return;
        }

        ta = MenusABM.Get().LoadAsset<TextAsset>("bindata", tableName);
        if (ta == null) {
            Debug.LogError("Trying to access " + tableName + " before its assetbundle is loaded.");
            s_Data = null;
            return;
        }

        Dictionary<string, T> readInData = Core.AssetBundleUtil.Deserialize<Dictionary<string, T>>(ta);

        if (readInData == null) {
            Debug.LogError("Unable to deserialize binary " + tableName);
            // s_Data is left as it was, so an earlier load survives a failed read.
            return;
        }

        RuntimeFill(readInData);
    }

    public override void ClearStaticCache() {
        s_Data = null;
        OnClearStaticCache();
    }

    /// <summary>
    /// Any extra static data that needs to be cached should have it's
    /// contents deleted here.
    /// </summary>
    protected virtual void OnClearStaticCache() {

    }
    #endregion

    #region Inheritance point overrides
    public override void PostRuntimeFill() { }
    public override void PostEditorFill() { }
    public override void PostEditorFillComplete() { }
    
    #endregion

    #region Default object overrides
    public override string ToString() {
        return "{" + base.ToString() + "} " + id;
    }
    #endregion
    #endregion
}
#endregion
