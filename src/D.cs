using UnityEngine;

/// <summary>
/// The on-screen debug log: messages go to the log and, once a debug canvas is set up, onto it.
/// </summary>
public static class D
{
    public static DebugCanvasManager dcm;

    public static void LogToScreen(string message)
    {
        Debug.Log(message);
        if (dcm != null)
        {
            dcm.AddLine(message);
        }
    }
}
