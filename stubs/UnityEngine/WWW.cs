// Stand-in for the Unity engine (WWW): a file:// URL reads the local file, other URLs go over real HTTP; done at the next frame.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        byte[] data;
        readonly AsyncOperation op;

        public string url { get; private set; }
        public string error { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file://"))
            {
                string path = LocalPath;
                if (File.Exists(path)) data = File.ReadAllBytes(path); else if (!Directory.Exists(path)) error = "Couldn't open file " + path;
                op = new AsyncOperation(null);
                return;
            }
            System.Threading.Tasks.Task<byte[]> task = client.GetByteArrayAsync(url);
            op = new AsyncOperation(o =>
            {
                try { data = task.GetAwaiter().GetResult(); }
                catch (Exception e) { error = e.Message; }
                return true;
            });
        }

        string LocalPath { get { return url.Substring("file://".Length); } }
        public bool isDone { get { return op.isDone; } }
        public float progress { get { return op.isDone ? 1f : 0f; } }
        public override bool keepWaiting { get { return !op.isDone; } }
        public byte[] bytes { get { return data ?? new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Gives a new 2×2 texture named after the URL's file, whatever the bytes hold; Unity's WWW
        /// decodes the downloaded image.
        /// </summary>
        public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.name = Path.GetFileName(url); return t; } }
        public AssetBundle assetBundle { get { return url.StartsWith("file://") ? AssetBundle.LoadFromFile(LocalPath) : null; } }
        public void Dispose() { }
    }
}
