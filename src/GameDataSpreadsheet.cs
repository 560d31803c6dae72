using System;
using System.Collections.Generic;
using UnityEngine;
using DB;

#region Common
[Serializable]
public class GoogleSheetsSpreadsheetSet {
    public List<GoogleSheetsSpreadsheetData> sheets;
}

[Serializable]
public class GoogleSheetsSpreadsheetData {
    /// <summary>
    /// Filled from the tab or sheet data when left unset.
    /// </summary>
    public string title;                // Defaults to the id if not set on the sheet itself
    public string spreadsheetId;        // The id got from the URL when you open the spreadsheet in a browser
    public List<string> tabNames;       // Each string is a tab name on the spreadsheet
}
#endregion

#region Updater
public static class GoogleSheets {
    #region Constants
    /// <summary>
    /// The names in this region are preference keys, so renaming them loses values already stored
    /// under the old names.
    /// </summary>
    const string uploadToServerPref = "GoogleSheetsUploadToServer";
    const string serverUploadTargetPref = "GoogleSheetsServerUploadTarget";
    const string clearCacheOnUploadPref = "GoogleSheetsClearCacheOnUpload";

    public const string spreadsheetDataSetPref = "GoogleSheetsSpreadsheetDataSet";
    public const string UPLOAD_TARGET_DEV = "dev";
    public const string UPLOAD_TARGET_STABLE = "stable";
    public const string UPLOAD_TARGET_RC = "rc";
    #endregion

    public static string mainSpreadsheetId = "YOUR_SPREADSHEET_ID";

    /// <summary>
    /// The body is empty, so calling this changes nothing.
    /// </summary>
    public static void UpdateData(Dictionary<string, List<string>> spreadsheetTabs = null) {
    }
}
#endregion
