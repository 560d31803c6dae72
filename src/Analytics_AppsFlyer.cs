/*
 * Reports a purchase to AppsFlyer as an af_purchase rich event, first setting the customer user ID
 * when a user is signed in.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics_AppsFlyer : Singleton<Analytics_AppsFlyer> {

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, System.Object> data, Dictionary<string, System.Object> commonMetrics, Dictionary<string, System.Object> commonData)
    {
        if (BlitzHelper.currentUser != null)
        {
            AppsFlyer.setCustomerUserID(BlitzHelper.currentUser.ID.ToString());
        }
        var eventValues = new Dictionary<string, string>();
        // Revenue is the local price as text, paired with the local currency code below.
        eventValues.Add("af_revenue", price.ToString());
        eventValues.Add("af_content_type", productName);
        eventValues.Add("af_content_id", productId);
        eventValues.Add("af_currency", currency);

        // Only purchases with a positive USD price are sent, although the event values are built
        // either way.
        if (priceUSD > 0)
        {
            AppsFlyer.trackRichEvent("af_purchase", eventValues);
        }        
    }    
}
