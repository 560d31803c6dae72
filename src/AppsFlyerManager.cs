using System.Collections.Generic;
using Newtonsoft.Json;
using ServerObjects;

/// <summary>
/// Holds the install attribution that AppsFlyer reports, and reports early store activity back.
/// </summary>
public class AppsFlyerManager : Singleton<AppsFlyerManager>
{
    public class ConversionData
    {
        public string campaign;
        public string media_source;
    }

    /// <summary>
    /// Null until AppsFlyer reports the install's conversion.
    /// </summary>
    public ConversionData conversionData;

    /// <summary>
    /// AppsFlyer's conversion callback (sent to this object by the SDK).
    /// </summary>
    public void onConversionDataSuccess(string json)
    {
        conversionData = JsonConvert.DeserializeObject<ConversionData>(json);
    }

    /// <summary>
    /// The short offerwall task is winning the battle that the "short offerwall battle" property
    /// names; it is reported to AppsFlyer once on this device.
    /// </summary>
    public static void CheckShortOfferwall(bool playerWin, int battleID)
    {
        const string REPORTED_KEY = "appsFlyerShortOfferwallReported";
        if (!playerWin || BlitzPlayerPrefs.HasKey(REPORTED_KEY) || battleID != GSProperties.ByIdAsInt("short offerwall battle"))
        {
            return;
        }
        BlitzPlayerPrefs.SetInt(REPORTED_KEY, 1);
        AppsFlyer.trackRichEvent("short_offerwall", new Dictionary<string, string> { { "battle_id", battleID.ToString() } });
    }

    /// <summary>
    /// Reports a store purchase made on the given day after install (0 is the install day).
    /// </summary>
    public static void CheckForStoreActivityOnDay(int day, GSStoreItems item, ServerObj_Response resp)
    {
        if (BlitzHelper.currentUser == null || resp == null || !resp.success)
        {
            return;
        }
        long daysSinceInstall = (DBTimeHelper.GetCurrentDBTimestamp() - BlitzHelper.currentUser.creationTimestamp) / 86400;
        if (daysSinceInstall != day)
        {
            return;
        }
        AppsFlyer.trackRichEvent("store_activity_day_" + day, new Dictionary<string, string>
        {
            { "af_content_type", item.name },
            { "af_content_id", item.ID.ToString() }
        });
    }
}
