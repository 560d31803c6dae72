/*
 * Forwards analytics events to Flurry by merging the event's own data with common attributes and
 * metrics, then cutting the result to eight string-valued parameters before logging. Start opens
 * the Flurry session with the platform keys, enables debug logging and copying to Unity Analytics,
 * and sets the app version.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;
using System;

using Newtonsoft.Json;
using KHD;


/// <summary>
/// Analytics flurry.
/// </summary>
public class Analytics_Flurry : Singleton<Analytics_Flurry>
{
	const string androidKey = "YOUR_FLURRY_ANDROID_KEY";
	const string iosKey = "YOUR_FLURRY_IOS_KEY";

	public void Start()
	{
		FlurryAnalytics.Instance.StartSession(iosKey, androidKey,true);
        FlurryAnalytics.Instance.SetDebugLogEnabled(true);
        FlurryAnalytics.Instance.replicateDataToUnityAnalytics = true;
        FlurryAnalytics.Instance.SetAppVersion(Application.version);
    }

	public void sendEvent(string eventName, Dictionary<string,System.Object> data, Dictionary<string, System.Object> metrics, Dictionary<string, System.Object> attributes)
	{
		// This is the caller's dictionary, not a copy, so the days_since_install entry below is
		// written into it.
		var combinedData = data;

        if (metrics.ContainsKey("days_since_install"))
        {
            combinedData["days_since_install"] = metrics["days_since_install"];
        }

        // Only keys not already present are added, so data wins over attributes and attributes win
        // over metrics. days_since_install is the one metric copied over data first.
        combinedData = combinedData.Concat(attributes.Where(x => !combinedData.ContainsKey(x.Key))).ToDictionary(d => d.Key, d => d.Value);
		combinedData = combinedData.Concat(metrics.Where(x => !combinedData.ContainsKey(x.Key))).ToDictionary(d => d.Key, d => d.Value);

        if (BlitzHelper.currentUser != null)
		{
            FlurryAnalytics.Instance.SetUserId(BlitzHelper.currentUser.ID.ToString());
        }
		// Take(8) keeps the first eight entries in dictionary enumeration order and drops any
		// further parameters.
		sendEvent8Max(eventName, combinedData.Take(8).ToDictionary(x => x.Key, x => x.Value.ToString()));
	}

	void sendEvent8Max(string eventName, Dictionary<string, string> data)
	{
		FlurryAnalytics.Instance.LogEventWithParameters(eventName, data);
		Debug.Log("<color=#800080FF>" + "Sending Flurry Analytics event: " + eventName + "</color>" + '\n' + JsonConvert.SerializeObject(data, Formatting.Indented));
	}

	public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, System.Object> data, Dictionary<string, System.Object> metrics, Dictionary<string, System.Object> commonData)
	{
        // Logs the payment through the Android Flurry plugin, then sends the regular event with
        // the same dictionaries.
        FlurryAnalyticsAndroid.LogPayment(productName, productId, quantity, price, currency, transactionId, null);
        sendEvent(eventName, data, metrics, commonData);
	}
}
