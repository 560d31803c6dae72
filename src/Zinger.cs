using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// After a delay, flies its object to a target along a sideways arc (the curve shapes the progress),
/// optionally shrinking it, then fires m_OnComplete and may destroy the object.
/// </summary>
public class Zinger : MonoBehaviour
{
    public Transform m_Target;
    public float m_Delay;
    public float m_AnimationDuration = 1f;
    public AnimationCurve m_AnimationCurve;
    /// <summary>
    /// Sideways bulge of the flight, as a fraction of the distance; the sign picks the side.
    /// </summary>
    public float m_AnimationArc;
    public bool m_AnimateScale;
    public float m_EndScale = 1f;
    public bool m_DestroyOnComplete;
    public UnityEvent m_OnComplete = new UnityEvent();

    private float m_Time;
    private bool m_Started;
    private bool m_Done;
    private Vector3 m_StartPosition;
    private Vector3 m_StartScale;

    private void Update()
    {
        if (m_Done || m_Target == null)
        {
            return;
        }
        m_Time += Time.deltaTime;
        if (m_Time < m_Delay)
        {
            return;
        }
        if (!m_Started)
        {
            m_Started = true;
            m_StartPosition = transform.position;
            m_StartScale = transform.localScale;
        }
        float t = m_AnimationDuration > 0f ? Mathf.Clamp01((m_Time - m_Delay) / m_AnimationDuration) : 1f;
        float p = m_AnimationCurve != null && m_AnimationCurve.length > 0 ? m_AnimationCurve.Evaluate(t) : t;
        Vector3 end = m_Target.position;
        Vector3 path = end - m_StartPosition;
        Vector3 side = Vector3.Cross(path, Vector3.forward);
        transform.position = m_StartPosition + path * p + side * (m_AnimationArc * 4f * p * (1f - p));
        if (m_AnimateScale)
        {
            transform.localScale = Vector3.Lerp(m_StartScale, m_StartScale * m_EndScale, t);
        }
        if (t >= 1f)
        {
            m_Done = true;
            m_OnComplete.Invoke();
            if (m_DestroyOnComplete)
            {
                Destroy(gameObject);
            }
        }
    }
}
