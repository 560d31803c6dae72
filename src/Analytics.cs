/*
 * Fans each analytics event out to several provider singletons, passing along two shared
 * dictionaries of common metrics and common attributes that persist between events. Before every
 * send, OnUpdateCommonData is raised so subscribers can refresh those dictionaries through
 * UpdateCommonMetric and UpdateCommonAttribute. Plain events go to Flurry and one further service.
 * Payment events also go to AppsFlyer and Pushwoosh.
 */
using System.Collections.Generic;
using UnityEngine;
using KHD;

/// <summary>
/// Analytics manager.
/// </summary>
public class Analytics : Singleton<Analytics>
{
	/// <summary>
	/// Common data for all analytic events.
	/// </summary>
	public static event AddCommonDataDelegate OnUpdateCommonData;
	public delegate void AddCommonDataDelegate();

    private Dictionary<string, System.Object> commonMetrics = new Dictionary<string, System.Object>();
    private Dictionary<string, System.Object> commonAttributes = new Dictionary<string, System.Object>();

    public void UpdateCommonMetric(string key, System.Object data)
    {
        // Indexer assignment adds a new key or overwrites an existing one.
        commonMetrics[key] = data;
    }

    public void UpdateCommonAttribute(string key, System.Object data)
    {
        commonAttributes[key] = data;
    }

    public void sendEvent(string eventName, Dictionary<string, System.Object> data)
    {
        if (OnUpdateCommonData != null)
        {
            OnUpdateCommonData.Invoke();
        }

        Analytics_Flurry.Instance.sendEvent(eventName, data, commonMetrics, commonAttributes);

        ca.melvario.analytics.Analytics_TALDAVIO.Instance.sendEvent(eventName, data, commonMetrics, commonAttributes);
    }

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, System.Object> data)
    {
        // Writes the payment fields into the caller's dictionary, so data must not be null, and
        // the caller's dictionary changes too.
        data["item_name"] = productName;
        data["item_product_id"] = productId;
        data["quantity"] = quantity;
        data["currency"] = currency;
        string prefString = "AnalyticsPurchaseCountForCurrency" + currency;
        // The count read here covers purchases made before this one, so the first purchase in a
        // currency reports 0 and stores 1.
        int purchaseCount = PlayerPrefs.HasKey(prefString) ? PlayerPrefs.GetInt(prefString) : 0;
        data["purchase_count_for_currency"] = purchaseCount;
        PlayerPrefs.SetInt(prefString, purchaseCount + 1);
        data["price"] = price;
        data["price_usd"] = priceUSD;
        // Raised just before the providers are called, so the common dictionaries they receive are
        // current.
        if (OnUpdateCommonData != null)
        {
            OnUpdateCommonData.Invoke();
        }

        Analytics_Flurry.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);

        ca.melvario.analytics.Analytics_TALDAVIO.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);

        Analytics_AppsFlyer.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);

        Analytics_Pushwoosh.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, eventName, priceUSD, data, commonMetrics, commonAttributes);
    }
}
