/*
 * Every frame, all active targets share one scale factor that follows a sine wave, multiplied onto
 * the scales they had when first seen.
 */
using UnityEngine;

/// <summary>
/// Makes each target pulse: its scale swings gently above and below its own scale.
/// </summary>
public class ScaleBounce : MonoBehaviour
{
    public Transform[] m_TargetTransforms = new Transform[0];
    [SerializeField] private float m_Amplitude = 0.05f;
    [SerializeField] private float m_Frequency = 1f;

    private Vector3[] m_Scales;

    private void Update()
    {
        // Base scales are read again only when the target count changes.
        if (m_Scales == null || m_Scales.Length != m_TargetTransforms.Length)
        {
            m_Scales = new Vector3[m_TargetTransforms.Length];
            for (int i = 0; i < m_TargetTransforms.Length; i++)
            {
                m_Scales[i] = m_TargetTransforms[i].localScale;
            }
        }
        // With amplitude 0.05 and frequency 1, the factor swings from 0.95 to 1.05 once per
        // second.
        float factor = 1f + m_Amplitude * (float)System.Math.Sin(Time.time * m_Frequency * 2.0 * System.Math.PI);
        for (int i = 0; i < m_TargetTransforms.Length; i++)
        {
            if (m_TargetTransforms[i].gameObject.activeInHierarchy)
            {
                m_TargetTransforms[i].localScale = m_Scales[i] * factor;
            }
        }
    }
}
