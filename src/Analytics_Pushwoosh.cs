/*
 * Accepts the same payment arguments as the other providers that Analytics calls, but its body
 * does nothing with them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics_Pushwoosh : Singleton<Analytics_Pushwoosh> {

	public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, System.Object> data, Dictionary<string, System.Object> metrics, Dictionary<string, System.Object> commonData)
    {       
    }
}
