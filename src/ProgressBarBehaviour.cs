using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar whose fill image shows a fraction from 0 to 1.
/// </summary>
public class ProgressBarBehaviour : MonoBehaviour
{
    [SerializeField] private Image m_Fill;

    private float m_FillTarget;

    public float CurrentFillTarget { get { return m_FillTarget; } }

    public void SetCurrentFill(float fill)
    {
        m_FillTarget = Mathf.Clamp01(fill);
        m_Fill.fillAmount = m_FillTarget;
    }
}
