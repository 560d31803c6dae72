/*
 * Represents one selectable server in a list. Instantiate clones the prefab from Resources and
 * stores the server's name, address, asset and JSON locations, and analytics address on the new
 * item.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class listItem_ServerChoice : MonoBehaviour
{
    public Text m_TxtServerName;
    string m_ServerName;
    string m_ServerAddress;

    // Asset / Json locations
    string m_AssetLoc;
    string m_JsonLoc;
    string m_AnalyticsAddress;

    public static listItem_ServerChoice Instantiate(string serverName, string serverAddress, string assetLoc, string jsonLoc, string analyticsServer)
    {
        listItem_ServerChoice item = Instantiate<listItem_ServerChoice>(Resources.Load<listItem_ServerChoice>("UI/Listitems/listItem_ServerChoice"));
        item.m_ServerName = serverName;
        item.m_ServerAddress = serverAddress;
        // Only the server name is shown on screen; the other values are just kept on the item.
        item.m_TxtServerName.text = serverName;
        item.m_AssetLoc = assetLoc;
        item.m_JsonLoc = jsonLoc;
        item.m_AnalyticsAddress = analyticsServer;

        return item;
    }

    public void ButtonSelected()
    {

    }
}
