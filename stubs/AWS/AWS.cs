// Stand-in for the AWS SDK for Unity (Cognito credentials, Kinesis Firehose, Mobile Analytics): keeps what it is sent in memory and sends nothing.
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.Runtime;
using UnityEngine;

namespace Amazon
{
    public class RegionEndpoint
    {
        static readonly Dictionary<string, RegionEndpoint> regions = new Dictionary<string, RegionEndpoint>();
        public static readonly RegionEndpoint USEast1 = GetBySystemName("us-east-1");
        public readonly string SystemName;
        RegionEndpoint(string systemName) { SystemName = systemName; }
        public static RegionEndpoint GetBySystemName(string systemName)
        {
            RegionEndpoint r;
            if (!regions.TryGetValue(systemName, out r)) regions[systemName] = r = new RegionEndpoint(systemName);
            return r;
        }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWWW, UnityWebRequest }
        public static HttpClientOption HttpClient;
    }

    public static class UnityInitializer
    {
        public static GameObject AttachedTo { get; private set; }
        public static void AttachToGameObject(GameObject gameObject) { AttachedTo = gameObject; }
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials { }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public TRequest Request { get; private set; }
        public TResponse Response { get; private set; }
        public Exception Exception { get; private set; }
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception) { Request = request; Response = response; Exception = exception; }
    }
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        public readonly string IdentityPoolId;
        public readonly RegionEndpoint Region;
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { IdentityPoolId = identityPoolId; Region = region; }
    }
}

namespace Amazon.KinesisFirehose.Model
{
    public class Record
    {
        public MemoryStream Data { get; set; }
    }

    public class PutRecordBatchRequest
    {
        public string DeliveryStreamName { get; set; }
        public List<Record> Records { get; set; } = new List<Record>();
    }

    public class PutRecordBatchResponse
    {
        public int FailedPutCount { get; set; }
    }
}

namespace Amazon.KinesisFirehose
{
    using Amazon.KinesisFirehose.Model;

    public class AmazonKinesisFirehoseClient
    {
        // Each record that any client delivered, as (delivery stream, bytes), in order.
        public static readonly List<KeyValuePair<string, byte[]>> Delivered = new List<KeyValuePair<string, byte[]>>();
        /// <summary>
        /// Credentials and region are ignored.
        /// </summary>
        public AmazonKinesisFirehoseClient(AWSCredentials credentials, RegionEndpoint region) { }

        /// <summary>
        /// Unlike the SDK, which posts the batch to Firehose and calls back later, this copies each
        /// record's bytes into Delivered and calls back at once, before returning, with a response
        /// whose FailedPutCount is 0.
        /// </summary>
        public void PutRecordBatchAsync(PutRecordBatchRequest request, AmazonServiceCallback<PutRecordBatchRequest, PutRecordBatchResponse> callback)
        {
            foreach (Record r in request.Records) Delivered.Add(new KeyValuePair<string, byte[]>(request.DeliveryStreamName, r.Data.ToArray()));
            if (callback != null) callback(new AmazonServiceResult<PutRecordBatchRequest, PutRecordBatchResponse>(request, new PutRecordBatchResponse(), null));
        }
    }
}

namespace Amazon.MobileAnalytics.Model
{
    public class Event
    {
        public readonly string EventType;
        public readonly Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public readonly Dictionary<string, double> Metrics = new Dictionary<string, double>();
        public Event(string eventType) { EventType = eventType; }
        public string MarshallToJson() { return Newtonsoft.Json.JsonConvert.SerializeObject(new { eventType = EventType, attributes = Attributes, metrics = Metrics }); }
    }
}

namespace Amazon.MobileAnalytics.MobileAnalyticsManager
{
    using Amazon.MobileAnalytics.Model;

    public class CustomEvent : Event
    {
        public CustomEvent(string eventType) : base(eventType) { }
        public void AddAttribute(string attributeName, string attributeValue) { Attributes[attributeName] = attributeValue; }
        public void AddMetric(string metricName, double metricValue) { Metrics[metricName] = metricValue; }
    }

    public class MobileAnalyticsErrorEventArgs : EventArgs
    {
        public string ClassName { get; private set; }
        public string ErrorMessage { get; private set; }
        public Exception Exception { get; private set; }
        public List<Event> UndeliveredEvents { get; private set; }
        public MobileAnalyticsErrorEventArgs(string className, string errorMessage, Exception exception, List<Event> undeliveredEvents)
        { ClassName = className; ErrorMessage = errorMessage; Exception = exception; UndeliveredEvents = undeliveredEvents; }
    }

    public class MobileAnalyticsManager
    {
        static readonly Dictionary<string, MobileAnalyticsManager> instances = new Dictionary<string, MobileAnalyticsManager>();
        public readonly string AppId;
        public readonly List<Event> Recorded = new List<Event>();
        MobileAnalyticsManager(string appId) { AppId = appId; }

        /// <summary>
        /// Credentials and region are ignored; one manager is kept per appId.
        /// </summary>
        public static MobileAnalyticsManager GetOrCreateInstance(string appId, AWSCredentials credentials, RegionEndpoint regionEndpoint)
        {
            MobileAnalyticsManager m;
            if (!instances.TryGetValue(appId, out m)) instances[appId] = m = new MobileAnalyticsManager(appId);
            return m;
        }

        /// <summary>
        /// Events only collect in Recorded and are never submitted, unlike the SDK's manager.
        /// </summary>
        public void RecordEvent(Event theEvent) { Recorded.Add(theEvent); }
    }
}
