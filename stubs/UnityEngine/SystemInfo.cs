// Stand-in for the Unity engine (SystemInfo, QualitySettings, Caching, Cache): this machine's facts; the cache is a folder under persistentDataPath.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
    }

    public static class QualitySettings
    {
        static int level;
        public static int antiAliasing { get; set; }
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { level = index; }
        /// <summary>
        /// applyExpensiveChanges is ignored here; in Unity it decides whether costly changes such
        /// as anti-aliasing apply at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public struct Cache
    {
        readonly string folder;
        internal Cache(string folder) { this.folder = folder; expirationDelay = 150 * 24 * 3600; }
        public string path { get { return folder; } }
        public bool valid { get { return folder != null; } }
        public int expirationDelay { get; set; }
        public long spaceOccupied
        {
            get
            {
                long n = 0;
                if (Directory.Exists(folder)) foreach (string f in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) n += new FileInfo(f).Length;
                return n;
            }
        }
        public bool ClearCache()
        {
            if (Directory.Exists(folder)) { Directory.Delete(folder, true); Directory.CreateDirectory(folder); }
            return true;
        }
    }

    public static class Caching
    {
        /// <summary>
        /// There is always one cache here, the UnityCache folder; Unity counts the caches that have
        /// been added.
        /// </summary>
        public static int cacheCount { get { return 1; } }
        public static Cache GetCacheAt(int cacheIndex)
        {
            if (cacheIndex != 0) throw new ArgumentOutOfRangeException("cacheIndex");
            string folder = Path.Combine(Application.persistentDataPath, "UnityCache");
            Directory.CreateDirectory(folder);
            return new Cache(folder);
        }
    }
}
