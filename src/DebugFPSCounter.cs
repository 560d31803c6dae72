using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows frames per second, averaged over half-second windows of real time.
/// </summary>
public class DebugFPSCounter : MonoBehaviour
{
    private const float WINDOW = 0.5f;

    public Text fpsText;
    public float fps;
    private int m_Frames;
    private float m_Elapsed;

    private void Update()
    {
        m_Frames++;
        m_Elapsed += Time.unscaledDeltaTime;
        if (m_Elapsed >= WINDOW)
        {
            fps = m_Frames / m_Elapsed;
            m_Frames = 0;
            m_Elapsed = 0f;
            if (fpsText != null)
            {
                fpsText.text = Mathf.RoundToInt(fps) + " FPS";
            }
        }
    }
}
