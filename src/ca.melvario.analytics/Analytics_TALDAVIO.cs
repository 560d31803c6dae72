using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ca.melvario.analytics
{
    /// <summary>
    /// The studio's event stream: each event becomes a record (name, time, data, common metrics
    /// and attributes) that is queued and posted in batches to Settings.analyticsAddress. With no
    /// address the records stay queued, the oldest dropped past MAX_QUEUED.
    /// </summary>
    public class Analytics_TALDAVIO : Singleton<Analytics_TALDAVIO>
    {
        private const float FLUSH_INTERVAL = 30f;
        private const int MAX_QUEUED = 1000;

        private readonly List<Dictionary<string, object>> m_Records = new List<Dictionary<string, object>>();
        private string m_StreamName;
        private string m_AppVersion;
        private float m_NextFlush;
        private bool m_Sending;

        /// <summary>
        /// The identity pool and region name the cloud account the stream was built for; records
        /// go to the settings' address instead.
        /// </summary>
        public void init(string identityPoolId, string region, string streamName, string appVersion)
        {
            m_StreamName = streamName;
            m_AppVersion = appVersion;
            DontDestroyOnLoad(gameObject);
        }

        public void sendEvent(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
        {
            Queue(eventName, new Dictionary<string, object>(data), metrics, attributes);
        }

        /// <summary>
        /// data already holds the product, quantity, currency and prices.
        /// </summary>
        public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
        {
            Dictionary<string, object> payment = new Dictionary<string, object>(data);
            payment["transaction_id"] = transactionId;
            payment["category"] = category;
            Queue(eventName, payment, metrics, attributes);
        }

        private void Queue(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
        {
            m_Records.Add(new Dictionary<string, object>
            {
                { "event", eventName },
                { "stream", m_StreamName },
                { "app_version", m_AppVersion },
                { "timestamp", DBTimeHelper.GetCurrentDBTimestamp() },
                { "data", data },
                { "metrics", new Dictionary<string, object>(metrics) },
                { "attributes", new Dictionary<string, object>(attributes) }
            });
            if (m_Records.Count > MAX_QUEUED)
            {
                m_Records.RemoveAt(0);
            }
        }

        private void Update()
        {
            if (m_Sending || m_Records.Count == 0 || Time.realtimeSinceStartup < m_NextFlush || string.IsNullOrEmpty(Settings.analyticsAddress))
            {
                return;
            }
            m_NextFlush = Time.realtimeSinceStartup + FLUSH_INTERVAL;
            StartCoroutine(Send(new List<Dictionary<string, object>>(m_Records)));
        }

        /// <summary>
        /// The batch leaves the queue only once the post succeeded.
        /// </summary>
        private IEnumerator Send(List<Dictionary<string, object>> batch)
        {
            m_Sending = true;
            UnityWebRequest www = UnityWebRequest.Post(Settings.analyticsAddress, new Dictionary<string, string> { { "records", JsonConvert.SerializeObject(batch) } });
            yield return www.Send();
            m_Sending = false;
            if (www.error != null)
            {
                Debug.LogWarning("Analytics_TALDAVIO: batch of " + batch.Count + " not sent: " + www.error);
                yield break;
            }
            m_Records.RemoveRange(0, Mathf.Min(batch.Count, m_Records.Count));
        }
    }
}
