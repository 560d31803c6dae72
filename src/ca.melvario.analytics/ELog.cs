using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ca.melvario.analytics
{
    /// <summary>
    /// Load-time log: named timers measure startup steps (login, village load...). A finished
    /// timer is logged and, when sending is on, posted with the user ID to Settings.elogAddress.
    /// </summary>
    public class ELog : MonoBehaviour
    {
        private static readonly Dictionary<string, float> s_Timers = new Dictionary<string, float>();
        private static bool s_Send;
        private static bool s_LogToConsole;
        private static int s_UserID;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// url is the log address built into the game; it is never contacted: posts go to the
        /// address the settings give.
        /// </summary>
        public static void initAndSetAutoInit(string url, bool send, bool logToConsole)
        {
            s_Send = send;
            s_LogToConsole = logToConsole;
        }

        public static void setUserID(int userID)
        {
            s_UserID = userID;
        }

        public static void startTimer(string name)
        {
            s_Timers[name] = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// A timer that wasn't started is ignored.
        /// </summary>
        public static void endTimer(string name)
        {
            float start;
            if (!s_Timers.TryGetValue(name, out start))
            {
                return;
            }
            s_Timers.Remove(name);
            string seconds = (Time.realtimeSinceStartup - start).ToString("0.000");
            if (s_LogToConsole)
            {
                Debug.Log("ELog: " + name + " took " + seconds + "s");
            }
            if (s_Send && !string.IsNullOrEmpty(Settings.elogAddress))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>
                {
                    { "event", name }, { "seconds", seconds }, { "userID", s_UserID.ToString() }
                };
                Core.TaskManager.Instance.StartCoroutine(Post(fields));
            }
        }

        private static IEnumerator Post(Dictionary<string, string> fields)
        {
            UnityWebRequest www = UnityWebRequest.Post(Settings.elogAddress, fields);
            yield return www.Send();
            if (www.error != null)
            {
                Debug.LogWarning("ELog: post failed: " + www.error);
            }
        }
    }
}
