using System;
using System.Collections.Generic;
using UnityEngine;

namespace ca.melvario.localnotifications
{
    /// <summary>
    /// Local notifications waiting to be shown, by ID. When the app goes to the background the
    /// prepare callback adds the reminders then due to those queued during play; when it comes
    /// back they are all dropped, since the player is in the game again.
    /// </summary>
    public class NotificationQueue : MonoBehaviour
    {
        public class QueuedNotificationEntry
        {
            public string title;
            public string text;
            public float delay;
            public int badgeCount;
            public DateTime fireTime;
        }

        private readonly Dictionary<string, QueuedNotificationEntry> m_Queue = new Dictionary<string, QueuedNotificationEntry>();
        private Color32 m_Color;
        private bool m_ShowLogs;
        private Action m_Prepare;

        public void Init(Color32 color, bool showLogs, Action prepareNotifications)
        {
            m_Color = color;
            m_ShowLogs = showLogs;
            m_Prepare = prepareNotifications;
        }

        /// <summary>
        /// Replaces any entry with the same ID. A delay of zero or less (no valid time) queues
        /// nothing and drops an earlier entry.
        /// </summary>
        public void QueueNotification(string id, string title, string text, float delay, int badgeCount)
        {
            if (delay <= 0f)
            {
                CancelNotification(id);
                return;
            }
            m_Queue[id] = new QueuedNotificationEntry { title = title, text = text, delay = delay, badgeCount = badgeCount, fireTime = DateTime.Now.AddSeconds(delay) };
            if (m_ShowLogs)
            {
                Debug.Log("NotificationQueue: \"" + id + "\" in " + delay + "s: " + title + " - " + text + " (colour " + m_Color + ")");
            }
        }

        public void CancelNotification(string id)
        {
            m_Queue.Remove(id);
        }

        /// <summary>
        /// A copy, so callers may queue or cancel while going through it.
        /// </summary>
        public Dictionary<string, QueuedNotificationEntry> QueuedNotifications()
        {
            return new Dictionary<string, QueuedNotificationEntry>(m_Queue);
        }

        private void OnApplicationPause(bool paused)
        {
            if (!paused)
            {
                m_Queue.Clear();
            }
            else if (m_Prepare != null)
            {
                m_Prepare();
            }
        }
    }
}
