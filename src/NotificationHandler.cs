using UnityEngine;

/// <summary>
/// A badge on a list item or button: its objects show while AlertManager holds an alert of its
/// type for its category and associated ID. List items set the ID (and category) when reused.
/// </summary>
public class NotificationHandler : MonoBehaviour
{
    public AlertManager.AlertCategory alertCategory;
    public AlertManager.AlertType alertType = AlertManager.AlertType.New;
    public int associatedID = AlertManager.Alert.DEFAULT_ASSOCIATED_ID;
    public GameObject[] notificationObjects = new GameObject[0];
    private bool m_Hidden;

    public static void SetAssociatedID(GameObject go, int id)
    {
        foreach (NotificationHandler handler in go.GetComponentsInChildren<NotificationHandler>(true))
        {
            handler.associatedID = id;
            handler.m_Hidden = false;
        }
    }

    public static void SetAssociatedID(GameObject go, AlertManager.AlertCategory category, int id)
    {
        SetAssociatedCategory(go, category);
        SetAssociatedID(go, id);
    }

    public static void SetAssociatedCategory(GameObject go, AlertManager.AlertCategory category)
    {
        foreach (NotificationHandler handler in go.GetComponentsInChildren<NotificationHandler>(true))
        {
            handler.alertCategory = category;
        }
    }

    /// <summary>
    /// For items that can't carry alerts (e.g. heroes not owned): badges stay off until an ID is
    /// set again.
    /// </summary>
    public static void HideNotificationObjects(GameObject go)
    {
        foreach (NotificationHandler handler in go.GetComponentsInChildren<NotificationHandler>(true))
        {
            handler.m_Hidden = true;
            handler.Show(false);
        }
    }

    public void ButtonClearNewNotifications()
    {
        AlertManager.Get().ClearNotification(associatedID, AlertManager.AlertType.New, alertCategory);
    }

    private void Update()
    {
        Show(!m_Hidden && AlertManager.Get() != null && AlertManager.Get().HasNotification(associatedID, alertType, alertCategory));
    }

    private void Show(bool show)
    {
        foreach (GameObject go in notificationObjects)
        {
            if (go != null && go.activeSelf != show)
            {
                go.SetActive(show);
            }
        }
    }
}
