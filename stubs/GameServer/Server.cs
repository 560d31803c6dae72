// Stand-in for the game's server: an HTTP listener on 127.0.0.1 that answers the client's commands from one player's record.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Reads each POST to the base URL: its "json" form field (decrypted with the game's own
	/// ServerManager.BouncyCastleDecrypt when an ivBase64 header comes with it), runs its cmd against the record
	/// and answers plain JSON. A GET, or the path "endpoints", gets the endpoint lookup; a POST to any other path
	/// (LogUrl for the game's load-time log) is taken and answered {}. No game rules: commands only
	/// read and write the record.
	/// </summary>
	public static class Server
	{
		static HttpListener s_Listener;
		static readonly object s_Lock = new object();

		public static string BaseUrl { get; private set; }
		public static string EndpointsUrl { get { return BaseUrl + "endpoints"; } }
		public static string LogUrl { get { return BaseUrl + "elog"; } }
		public static string AssetBundleLocation = "";
		public static string JsonLocation = "";
		public static string Environment = "dev";
		/// <summary>Server time in Unix seconds; a host or test may fix it so runs repeat.</summary>
		public static Func<long> Now = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		/// <summary>The one player; null until user.create.</summary>
		public static PlayerRecord Record;

		/// <summary>Starts listening on 127.0.0.1 (port 0 takes a free one) with no account; returns the base URL.</summary>
		public static string Start(int port)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Record = null;
			BaseUrl = "http://127.0.0.1:" + port + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			s_Listener = listener;
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { return; }
					// Stop may close the listener while an answer is being written: that answer is dropped.
					try { Serve(context); }
					catch (Exception) { }
				}
			}) { IsBackground = true }.Start();
			return BaseUrl;
		}

		public static void Stop()
		{
			if (s_Listener != null)
				s_Listener.Close();
			s_Listener = null;
		}

		static void Serve(HttpListenerContext context)
		{
			string text;
			try
			{
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					body = reader.ReadToEnd();
				string path = context.Request.Url.AbsolutePath.Trim('/');
				JObject answer;
				if (path == "endpoints" || context.Request.HttpMethod == "GET")
					answer = Endpoints();
				else if (path.Length > 0)
					answer = new JObject();
				else
				{
					string field = FormField(body, "json");
					string iv = context.Request.Headers["ivBase64"];
					JObject request = JObject.Parse(iv != null ? ServerManager.BouncyCastleDecrypt(field, iv) : field);
					lock (s_Lock)
						answer = Commands.Answer((string)request["cmd"], request);
				}
				text = answer.ToString(Formatting.None);
			}
			catch (Exception e)
			{
				context.Response.StatusCode = 500;
				text = e.Message;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		static string FormField(string body, string name)
		{
			foreach (string pair in body.Split('&'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == name)
					return WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
			return body;
		}

		static JObject Endpoints()
		{
			return new JObject
			{
				{ "gameServer", BaseUrl },
				{ "assetBundleLocation", AssetBundleLocation },
				{ "jsonLocation", JsonLocation },
				{ "enviroment", Environment },
				{ "analyticsServer", BaseUrl }
			};
		}
	}
}
