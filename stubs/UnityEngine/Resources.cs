// Stand-in for the Unity engine (Resources, TextAsset, AssetBundle): blank placeholders, except a bundle's TextAsset is a file of its folder,
// and Resources serves bindata/* text from the data folder that holds the bundles.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset) && path.StartsWith("bindata/"))
                return AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "Data", "bindata")).LoadAsset(path.Substring("bindata/".Length), typeof(TextAsset));
            return Engine.Asset(path, systemTypeInstance, null);
        }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(() => Load(path, type)); }
        /// <summary>
        /// Unloads nothing, unlike Unity, which frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(null); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; private set; }
        internal ResourceRequest(Func<Object> load) : base(null) { poll = op => { asset = load(); return true; }; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class AssetBundle : Object
    {
        readonly string folder;
        AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder); }

        /// <summary>
        /// Reads no bundle file and treats the path as a folder. It gives a bundle even when the
        /// path is missing, where Unity returns null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) { return new AssetBundle(path); }

        public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
        public Object LoadAsset(string assetName) { return LoadAsset(assetName, typeof(GameObject)); }
        public Object LoadAsset(string assetName, Type type)
        {
            if (type != typeof(TextAsset)) return Engine.Asset(folder + "/" + assetName, type, null);
            string file = FindFile(assetName);
            if (file == null) return null;
            return Engine.Asset(folder + "/" + assetName, type, () => new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) });
        }

        string FindFile(string assetName)
        {
            string direct = Path.Combine(folder, assetName);
            if (File.Exists(direct)) return direct;
            if (!Directory.Exists(folder)) return null;
            string want = Path.GetFileName(assetName);
            foreach (string f in Directory.GetFiles(folder))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), want, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(f), want, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        public bool Contains(string assetName) { return FindFile(assetName) != null; }
        public string[] GetAllAssetNames()
        {
            return Directory.Exists(folder) ? Array.ConvertAll(Directory.GetFiles(folder), f => Path.GetFileName(f).ToLowerInvariant()) : new string[0];
        }
        /// <summary>
        /// Only marks the bundle destroyed and ignores unloadAllLoadedObjects, while Unity also
        /// frees the assets already loaded from it when that flag is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}
