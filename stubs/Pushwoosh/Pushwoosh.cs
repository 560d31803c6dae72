// Stand-in for the Pushwoosh Unity plugin: keeps the notifications it is asked to schedule in memory and sends nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Pushwoosh : MonoBehaviour { }
public class PushNotificationsAndroid : Pushwoosh { }
public class PushNotificationsIOS : Pushwoosh { }

public class PushNotifications : MonoBehaviour
{
    public class Scheduled
    {
        public Enum Type;
        public string Text, Image;
        public int DelaySeconds;
    }

    public readonly List<Scheduled> ScheduledNotifications = new List<Scheduled>();
    public bool Initialized { get; private set; }
    public bool ShowLogs { get; private set; }

    public void Init(bool showLogs) { Initialized = true; ShowLogs = showLogs; }

    public void ScheduleNotification(Enum type, string text, string image, int delaySeconds)
    {
        ScheduledNotifications.Add(new Scheduled { Type = type, Text = text, Image = image, DelaySeconds = delaySeconds });
        if (ShowLogs) Debug.Log("Push notification scheduled in " + delaySeconds + "s: " + text);
    }
}
