using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches the endpoints (a GET of Settings.endpointsAddress answering an EndpointsObject in JSON)
/// and hands them to the callback. On failure the callback is not called, so the server address
/// stays empty.
/// </summary>
public class EndpointManager : Singleton<EndpointManager>
{
    public IEnumerator Initialize(Action<string, EndpointsObject> onEndpoints)
    {
        string url = Settings.endpointsAddress;
        if (string.IsNullOrEmpty(url))
        {
            Debug.LogError("EndpointManager: no endpoint lookup address is set.");
            yield break;
        }

        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        if (www.error != null)
        {
            Debug.LogError("EndpointManager: endpoint lookup failed: " + www.error);
            yield break;
        }

        EndpointsObject endpoints = null;
        try
        {
            endpoints = JsonConvert.DeserializeObject<EndpointsObject>(www.downloadHandler.text);
        }
        catch (JsonException e)
        {
            Debug.LogError("EndpointManager: unreadable endpoints: " + e.Message);
        }
        if (endpoints != null)
        {
            onEndpoints(url, endpoints);
        }
    }
}
