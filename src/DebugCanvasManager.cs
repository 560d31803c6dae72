using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug overlay that D.LogToScreen writes to; it keeps the latest lines in its text.
/// </summary>
public class DebugCanvasManager : MonoBehaviour
{
    private const int MAX_LINES = 20;

    public Text logText;
    private readonly Queue<string> m_Lines = new Queue<string>();

    /// <summary>
    /// Becomes the session's one debug canvas and survives scene loads.
    /// </summary>
    public void init()
    {
        D.dcm = this;
        DontDestroyOnLoad(gameObject);
    }

    public void AddLine(string line)
    {
        m_Lines.Enqueue(line);
        if (m_Lines.Count > MAX_LINES)
        {
            m_Lines.Dequeue();
        }
        if (logText != null)
        {
            logText.text = string.Join("\n", m_Lines.ToArray());
        }
    }
}
