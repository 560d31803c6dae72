// Stand-in for the Flurry Analytics Unity plugin (KHD): keeps the session settings and events it is sent in memory and sends nothing.
using System.Collections.Generic;

namespace KHD
{
    public class FlurryAnalytics
    {
        static FlurryAnalytics instance;
        public static FlurryAnalytics Instance { get { if (instance == null) instance = new FlurryAnalytics(); return instance; } }

        public bool replicateDataToUnityAnalytics;
        public bool SessionStarted { get; private set; }
        public bool DebugLogEnabled { get; private set; }
        public string AppVersion { get; private set; }
        public string UserId { get; private set; }
        public readonly List<KeyValuePair<string, Dictionary<string, string>>> LoggedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

        /// <summary>
        /// Both API keys and sendErrorsToFlurry are ignored and only SessionStarted is set, whereas
        /// the Flurry plugin starts a session with the API key for the running platform.
        /// </summary>
        public void StartSession(string iOSApiKey, string androidApiKey, bool sendErrorsToFlurry) { SessionStarted = true; }
        public void SetDebugLogEnabled(bool enabled) { DebugLogEnabled = enabled; }
        public void SetAppVersion(string appVersion) { AppVersion = appVersion; }
        public void SetUserId(string userId) { UserId = userId; }

        public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters)
        {
            LoggedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(parameters)));
        }
    }

    public static class FlurryAnalyticsAndroid
    {
        public class Payment
        {
            public string ProductName, ProductId, Currency, TransactionId;
            public int Quantity;
            public double Price;
            public Dictionary<string, string> Parameters;
        }

        public static readonly List<Payment> LoggedPayments = new List<Payment>();

        public static void LogPayment(string productName, string productId, int quantity, double price, string currency, string transactionId, Dictionary<string, string> parameters)
        {
            LoggedPayments.Add(new Payment { ProductName = productName, ProductId = productId, Quantity = quantity, Price = price, Currency = currency, TransactionId = transactionId, Parameters = parameters });
        }
    }
}
