/*
 * Collects log messages into a shared static list, keeping only the newest MAX_MESSAGES. Each time
 * the screen is enabled, it fills its scroll box from a snapshot of that list. A row shows a
 * message's first line, and the full-message panel shows the whole text with its stack trace.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Developer screen listing the log messages written since it first woke (the latest
/// MAX_MESSAGES); tapping one shows it in full with its stack trace.
/// </summary>
public class menu_DevDebugLogs : MonoBehaviour
{
    const int MAX_MESSAGES = 500;

    public class LogMessage : ScrollBox2DataSource
    {
        public string Message;
        public string StackTrace;
        public LogType LogType;

        public System.Type ListItemType()
        {
            return typeof(LogMessageListItem);
        }
    }

    [SerializeField] ScrollBox2 m_ScrollBox;
    [SerializeField] GameObject m_ListItemPrefab;
    [SerializeField] GameObject m_FullMessagePanel;
    [SerializeField] Text m_FullMessageText;

    static readonly List<LogMessage> s_Messages = new List<LogMessage>();
    static bool s_Listening;

    /// <summary>
    /// The static flag makes the first Awake subscribe only once. Because Record is static,
    /// messages are still collected while the screen is closed.
    /// </summary>
    void Awake()
    {
        if (!s_Listening)
        {
            s_Listening = true;
            Application.logMessageReceived += Record;
        }
    }

    static void Record(string message, string stackTrace, LogType type)
    {
        s_Messages.Add(new LogMessage { Message = message, StackTrace = stackTrace, LogType = type });
        // Drops the oldest message, so message 501 pushes out message 1.
        if (s_Messages.Count > MAX_MESSAGES)
            s_Messages.RemoveAt(0);
    }

    void OnEnable()
    {
        m_FullMessagePanel.SetActive(false);
        m_ScrollBox.Clear();
        // The list is copied so messages logged while the screen is open don't change the list the
        // scroll box holds.
        m_ScrollBox.AddItems(new List<LogMessage>(s_Messages), m_ListItemPrefab);
    }

    /// <summary>The message's first line, as a list row shows it.</summary>
    public static string GetLogMessageText(LogMessage message)
    {
        // A null message gives an empty row. A message of "a\nb" shows as "a".
        string text = message.Message ?? string.Empty;
        int newLine = text.IndexOf('\n');
        return newLine < 0 ? text : text.Substring(0, newLine);
    }

    public void ShowFullMessage(LogMessage message)
    {
        m_FullMessageText.text = message.Message + "\n\n" + message.StackTrace;
        m_FullMessagePanel.SetActive(true);
    }

    public void HideFullMessage()
    {
        m_FullMessagePanel.SetActive(false);
    }
}
