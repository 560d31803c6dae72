/*
 * Delivers each analytics event two ways: as a CustomEvent recorded by the AWS Mobile Analytics
 * manager, and as a newline-terminated JSON record queued in a Kinesis Firehose batch request. The
 * pending batch is held in req. add creates it on demand and appends to it, while sendData starts
 * an asynchronous upload and swaps in a fresh request. The process coroutine started in Awake
 * flushes every three seconds, and pausing, quitting or disabling the component flushes too. A
 * client ID kept in PlayerPrefs and a session ID generated once per instance are attached to every
 * event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Amazon;
using Amazon.Runtime;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics;
using Amazon.MobileAnalytics.Model;
using Amazon.KinesisFirehose;
using Amazon.KinesisFirehose.Model;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using System.IO;
using Newtonsoft.Json;
using System.Linq;

public class Analytics_AWS : Singleton<Analytics_AWS>
{
	AmazonKinesisFirehoseClient firehoseClient;
	PutRecordBatchRequest req;


	private MobileAnalyticsManager analyticsManager;

	private string session_start_timestamp = string.Empty;
	string client_id;
	string session_id;

    // Use this for initialization
    void Awake()
    {
        // Attaches the SDK to this GameObject and switches its HTTP layer to UnityWebRequest
        // before any client is created.
        UnityInitializer.AttachToGameObject(this.gameObject);
        AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;

        analyticsManager = MobileAnalyticsManager.
            GetOrCreateInstance("YOUR_MOBILE_ANALYTICS_APP_ID",
                 new Amazon.CognitoIdentity.CognitoAWSCredentials("YOUR_ANALYTICS_IDENTITY_POOL_ID", RegionEndpoint.USEast1),
                RegionEndpoint.USEast1);


        AWSCredentials cred = new Amazon.CognitoIdentity.CognitoAWSCredentials("YOUR_FIREHOSE_IDENTITY_POOL_ID", RegionEndpoint.USEast1);
		firehoseClient = new AmazonKinesisFirehoseClient(cred, RegionEndpoint.USEast1);
        StartCoroutine(process());
    }

    private void AnalyticsManager_MobileAnalyticsErrorEvent(object sender, MobileAnalyticsErrorEventArgs e)
    {
        // Builds one log message from the error details, adding the JSON of each undelivered event
        // on its own line.
        Debug.LogError("Amazon analytics error: " + e.ErrorMessage +
            "\nClass: " + e.ClassName +
            "\nException: " + (e.Exception != null ? e.Exception.ToString() : string.Empty) +
            "\nUndelivered Events: " + (e.UndeliveredEvents != null ? e.UndeliveredEvents.Aggregate(string.Empty, (s, ue) => s + "\n" + ue.MarshallToJson()) : string.Empty));
    }

    void set_client_and_session_id(Dictionary<string, System.Object> data)
	{
		if (session_id == null)
		{
			session_start_timestamp = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
			session_id = System.Guid.NewGuid().ToString();
		}
		if (client_id == null)
		{
			// Reads the stored ID, or generates a GUID if none exists, then saves it, so the same
			// client ID is reused across runs once written.
			client_id = PlayerPrefs.GetString("aws_client_id", System.Guid.NewGuid().ToString());
			PlayerPrefs.SetString("aws_client_id", client_id);
		}
		data["client_id"] = client_id;
		data["session_id"] = session_id;
	}

	

	void sendData()
    {
		if (req == null || req.Records.Count <= 0)
        {
            return;
        }

		req.DeliveryStreamName = "darkmoonfirehose";

		firehoseClient.PutRecordBatchAsync(req, responseObject =>
			{
				// Clears the records of the batch that was sent. Events added meanwhile go to the
				// new request created below, not this one.
				responseObject.Request.Records.Clear();
				if (responseObject.Exception == null)
					Debug.Log("aws success");
				else
					Debug.Log("aws " + responseObject.Exception + "\n");
			});

		req = new PutRecordBatchRequest();
		req.DeliveryStreamName = "darkmoonfirehose";
	}

	IEnumerator process()
	{
		while (true)
		{
			// Loops for as long as the coroutine runs, checking the queue every three seconds;
			// sendData repeats the empty check.
			yield return new WaitForSeconds(3f);
			if (req == null || req.Records.Count <= 0)
			{
				continue;
			}
            sendData();
            
		}
	}

	void add(Dictionary<string, System.Object> data)
	{
		if (req == null)
		{
			req = new PutRecordBatchRequest();
		}

		req.DeliveryStreamName = "darkmoonfirehose";

		MemoryStream stream = new MemoryStream(
		System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data) + "\n"));
		req.Records.Add(new Record { Data = stream });
	}

    public void sendEvent(string eventName, Dictionary<string, System.Object> data, Dictionary<string, System.Object> metrics, Dictionary<string, System.Object> commonData)
    {
		if (data == null)
		{
			Debug.LogError("Analytics_AWS.sendEvent: Data parameter is null.");
			return;
		}

		if (metrics == null)
		{
			Debug.LogError("Analytics_AWS.sendEvent: Metrics parameter is null.");
			return;
		}

		if (commonData == null)
		{
			Debug.LogError("Analytics_AWS.sendEvent: Common data parameter is null.");
			return;
		}

		if (eventName == null)
		{
			Debug.LogError("Analytics_AWS.sendEvent: Event name is null.");
			return;
		}

		if (analyticsManager == null)
		{
			Debug.LogError("Analytics_AWS.sendEvent: Analytics manager is null.");
			return;
		}

        CustomEvent customEvent = new CustomEvent(eventName);
		var newData = new Dictionary<string, System.Object>();

		newData["event_type"] = eventName;
		newData["col1"] = eventName;
		newData["col2"] = "Analytics_AWS_COG11";
		newData["event_timestamp"] = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
		newData["session_start_timestamp"] = session_start_timestamp;
		// Writes client_id and session_id into data itself. This must happen before the data loop
		// below so both are copied into newData.
		set_client_and_session_id(data);

		foreach (string key in commonData.Keys)
		{
			if (commonData[key] == null)
			{
				continue;
			}

			// Common values are stored under their own key and again with an a_ prefix. A later
			// data or metrics entry with the same key overwrites the plain one.
			newData[key] = commonData[key];
			newData["a_" + key] = commonData[key];
			customEvent.AddAttribute(key, commonData[key].ToString());
		}

		foreach (string key in data.Keys)
		{
			if (data[key] == null)
				continue;
			newData[key] = data[key];
			// Values for which IsNumber is true go out as metrics with an m_ prefix, others as
			// attributes with a_. For example, coins = 5 and mode = "pvp" produce coins, m_coins,
			// mode and a_mode.
			if (data[key].IsNumber())
			{
				newData["m_" + key] = data[key];
				customEvent.AddMetric(key, System.Convert.ToDouble(data[key]));
			}
			else
			{
				newData["a_" + key] = data[key];
				customEvent.AddAttribute(key, data[key].ToString());
			}
		}

		foreach (string key in metrics.Keys)
		{
			if (metrics[key] == null)
				continue;
			newData[key] = metrics[key];
			if (metrics[key].IsNumber())
			{
				newData["m_"+key]= metrics[key];
				customEvent.AddMetric(key, System.Convert.ToDouble(metrics[key]));
			}
			else
			{
				newData["a_" + key] = metrics[key];
				customEvent.AddAttribute(key, metrics[key].ToString());
			}
		}

		add(newData);
        analyticsManager.RecordEvent(customEvent);
    }

    public void sendPaymentEvent(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, string eventName, float priceUSD, Dictionary<string, System.Object> data, Dictionary<string, System.Object> commonMetrics, Dictionary<string, System.Object> commonData)
    {
        // Payment-specific arguments are not used; only the event name and the dictionaries are
        // forwarded.
        sendEvent(eventName, data, commonMetrics, commonData);
    }

    void OnApplicationPause(bool pauseStatus)
    {
       
        // Runs for any pauseStatus, so the queue is flushed on both pause and resume.
        sendData();
    }

    void OnApplicationQuit()
    {
        sendData();
        Debug.Log("Application ending after " + Time.time + " seconds");
    }

    void OnDisable()
    {
        sendData();
    }
}
