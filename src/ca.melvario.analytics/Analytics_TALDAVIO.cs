/*
 * Turns each event into a queued record holding its name, the app version, a timestamp, the event
 * data, and copies of the metrics and attributes. Every few seconds, Update sends the whole queue
 * as one batch to the Kinesis Firehose stream named in init, using Cognito identity pool
 * credentials. Only one batch is in flight at a time. A sent batch leaves the queue only after the
 * put succeeds, so a failed batch is sent again at the next flush.
 */
using System.Collections.Generic;
using System.IO;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace ca.melvario.analytics
{
    /// <summary>
    /// The studio's event stream: each event becomes a record (name, time, data, common metrics
    /// and attributes) that is queued and put in batches on the Kinesis Firehose stream that init
    /// names, with the Cognito identity pool's credentials. Before init the records stay queued,
    /// the oldest dropped past MAX_QUEUED.
    /// </summary>
    public class Analytics_TALDAVIO : Singleton<Analytics_TALDAVIO>
    {
        /// <summary>
        /// Seconds of real time between batch attempts. The next attempt is timed from the start of
        /// the previous one, not from its end.
        /// </summary>
        private const float FLUSH_INTERVAL = 3f;
        /// <summary>
        /// Cap on queued records. Adding record 1001 drops the oldest, so the count stays at 1000.
        /// </summary>
        private const int MAX_QUEUED = 1000;

        private readonly List<Dictionary<string, object>> m_Records = new List<Dictionary<string, object>>();
        private AmazonKinesisFirehoseClient m_Client;
        private string m_StreamName;
        private string m_AppVersion;
        private float m_NextFlush;
        private bool m_Sending;

        /// <summary>
        /// Nothing is sent until this runs, because Update returns while m_Client is null. Records
        /// queued before then wait with the cap still applied. DontDestroyOnLoad keeps the object,
        /// with its queue and client, alive across scene loads.
        /// </summary>
        public void init(string identityPoolId, string region, string streamName, string appVersion)
        {
            RegionEndpoint endpoint = RegionEndpoint.GetBySystemName(region);
            m_Client = new AmazonKinesisFirehoseClient(new CognitoAWSCredentials(identityPoolId, endpoint), endpoint);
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
            // Works on a copy, so adding the transaction ID and category leaves the caller's
            // dictionary unchanged.
            Dictionary<string, object> payment = new Dictionary<string, object>(data);
            payment["transaction_id"] = transactionId;
            payment["category"] = category;
            Queue(eventName, payment, metrics, attributes);
        }

        private void Queue(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
        {
            // Metrics and attributes are copied here, so later edits by the caller don't change a
            // record that is already queued.
            m_Records.Add(new Dictionary<string, object>
            {
                { "event", eventName },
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
            // m_NextFlush starts at zero, so the first batch goes out as soon as init has run and
            // a record exists.
            if (m_Sending || m_Client == null || m_Records.Count == 0 || Time.realtimeSinceStartup < m_NextFlush)
            {
                return;
            }
            // Set before sending, so a failed put is retried after FLUSH_INTERVAL rather than on
            // the next frame.
            m_NextFlush = Time.realtimeSinceStartup + FLUSH_INTERVAL;
            Send();
        }

        /// <summary>
        /// One JSON line per record; the batch leaves the queue only once the put succeeded.
        /// </summary>
        private void Send()
        {
            // Records queued while the put is in flight come after these count records. The
            // success handler removes only the first count. For example, 5 are sent, 2 arrive
            // meanwhile, and 2 remain.
            int count = m_Records.Count;
            PutRecordBatchRequest request = new PutRecordBatchRequest { DeliveryStreamName = m_StreamName };
            foreach (Dictionary<string, object> record in m_Records)
            {
                // The trailing newline keeps each record's JSON on its own line when the stream
                // joins records together.
                request.Records.Add(new Record { Data = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(record) + "\n")) });
            }
            m_Sending = true;
            m_Client.PutRecordBatchAsync(request, response =>
            {
                m_Sending = false;
                if (response.Exception != null)
                {
                    Debug.LogWarning("Analytics_TALDAVIO: batch of " + count + " not sent: " + response.Exception.Message);
                    return;
                }
                // Min keeps RemoveRange in range if the queue now holds fewer than count records.
                m_Records.RemoveRange(0, Mathf.Min(count, m_Records.Count));
            });
        }
    }
}
