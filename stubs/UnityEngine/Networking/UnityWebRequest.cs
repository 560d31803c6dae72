// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest over real HTTP; the send is an AsyncOperation the frame loop polls.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders;
        HttpContent content;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; downloadHandler = new DownloadHandlerBuffer(); }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            UnityWebRequest r = new UnityWebRequest(uri, "POST");
            r.content = new FormUrlEncodedContent(formFields);
            return r;
        }

        public void SetRequestHeader(string name, string value) { requestHeaders[name] = value; }
        public string GetResponseHeader(string name)
        {
            if (responseHeaders == null) return null;
            foreach (KeyValuePair<string, string> p in responseHeaders) if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)) return p.Value;
            return null;
        }
        public Dictionary<string, string> GetResponseHeaders() { return responseHeaders; }

        public AsyncOperation Send()
        {
            Task<HttpResponseMessage> task = Start();
            return new AsyncOperation(op =>
            {
                try
                {
                    // The poll waits for the whole response and body and then reports done. The
                    // frame that polls it stalls until the response arrives, whereas Unity's
                    // request runs without blocking any frame.
                    HttpResponseMessage resp = task.GetAwaiter().GetResult();
                    responseCode = (long)resp.StatusCode;
                    responseHeaders = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                    downloadHandler.data = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
                catch (Exception e) { error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host"; }
                return true;
            });
        }

        Task<HttpResponseMessage> Start()
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
            foreach (KeyValuePair<string, string> h in requestHeaders)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && content != null) content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            if (timeout <= 0) return client.SendAsync(msg);
            System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout));
            return client.SendAsync(msg, cts.Token);
        }

        /// <summary>
        /// Dispose does nothing here, while Unity's Dispose frees the request's native resources
        /// and its download handler.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] data;
        public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
    }
}
