using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar made of segments laid end to end, each as long as its weight. m_FillAmount (0 to 1 of the
/// summed weights) fills the segments in order; FillOverTime runs it from one value to another.
/// </summary>
public class UISegmentedFillBar : MonoBehaviour
{
    [SerializeField] private Image[] m_Segments = new Image[0];
    [SerializeField] private float[] m_Weights = new float[0];
    [SerializeField] private float m_FillDuration = 1f;

    public float m_FillAmount;

    private bool m_Filling;
    private float m_FillFrom;
    private float m_FillTo;
    private float m_FillTime;

    public void SetSegmentFillWeight(int index, float weight)
    {
        if (m_Weights.Length < m_Segments.Length)
        {
            System.Array.Resize(ref m_Weights, m_Segments.Length);
        }
        if (index >= 0 && index < m_Weights.Length)
        {
            m_Weights[index] = weight;
        }
    }

    public float GetSummedFillWeight()
    {
        float sum = 0f;
        foreach (float weight in m_Weights)
        {
            sum += weight;
        }
        return sum;
    }

    /// <summary>
    /// Fills from "from" to "to", both out of total.
    /// </summary>
    public void FillOverTime(int from, int to, int total)
    {
        m_FillFrom = total > 0 ? (float)from / total : 0f;
        m_FillTo = total > 0 ? (float)to / total : 0f;
        m_FillTime = 0f;
        m_FillAmount = m_FillFrom;
        m_Filling = true;
    }

    private void Update()
    {
        if (m_Filling)
        {
            m_FillTime += Time.deltaTime;
            float t = m_FillDuration > 0f ? Mathf.Clamp01(m_FillTime / m_FillDuration) : 1f;
            m_FillAmount = Mathf.Lerp(m_FillFrom, m_FillTo, t);
            m_Filling = t < 1f;
        }
        float filled = Mathf.Clamp01(m_FillAmount) * GetSummedFillWeight();
        float start = 0f;
        for (int i = 0; i < m_Segments.Length; i++)
        {
            float weight = i < m_Weights.Length ? m_Weights[i] : 0f;
            m_Segments[i].fillAmount = weight > 0f ? Mathf.Clamp01((filled - start) / weight) : 0f;
            start += weight;
        }
    }
}
