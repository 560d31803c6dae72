// Stand-in for the Unity engine (Application, RuntimePlatform, SystemLanguage): the Android player; the host sets the paths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage { English = 10 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string text, string stackTrace, LogType type) { if (logMessageReceived != null) logMessageReceived(text, stackTrace, type); }
        /// <summary>
        /// This is fixed at a local network connection, where Unity reports the device's current
        /// reachability.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static void Quit() { Engine.Quit(); }
        public static string persistentDataPath { get; set; } = AppContext.BaseDirectory;
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        /// <summary>
        /// This is settable here, where in Unity version and identifier are read-only and come from
        /// the player settings.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.example.game";
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static readonly List<string> openedURLs = new List<string>();

        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("Application.OpenURL (not opened): " + url);
        }
    }
}
