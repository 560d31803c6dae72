/*
 * Shrinks the target to 90% of its scale over 0.1 seconds on press and tweens it back on release,
 * using unscaled time so it still runs when the time scale is zero. EndBloop, also run on disable,
 * stops the tween and restores the scale saved at press.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Presses shrink the object (m_TransformToBloop, else its own) and releases grow it back. Presses
/// in the first ignoreOnInstantiateTime seconds after it appears are ignored.
/// </summary>
public class UIButtonBloop : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private const float BLOOP_DURATION = 0.1f;
    private const float BLOOP_SCALE = 0.9f;

    public Transform m_TransformToBloop;
    public float ignoreOnInstantiateTime;

    private float m_StartTime;
    private Vector3 m_Scale;
    private bool m_Pressed;
    private Tweener m_Tween;

    public static void StopBlooping(GameObject target)
    {
        UIButtonBloop bloop = target.GetComponent<UIButtonBloop>();
        if (bloop != null)
        {
            bloop.EndBloop();
        }
    }

    private void Awake()
    {
        // Unscaled time, so the ignore window counts real seconds even while the game is paused.
        m_StartTime = Time.unscaledTime;
    }

    private Transform Target { get { return m_TransformToBloop != null ? m_TransformToBloop : transform; } }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The m_Pressed check stops a second press from saving an already shrunk scale as the one
        // to return to.
        if (m_Pressed || Time.unscaledTime - m_StartTime < ignoreOnInstantiateTime)
        {
            return;
        }
        m_Pressed = true;
        m_Scale = Target.localScale;
        Tween(m_Scale * BLOOP_SCALE);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (m_Pressed)
        {
            m_Pressed = false;
            Tween(m_Scale);
        }
    }

    private void Tween(Vector3 scale)
    {
        // The running tween is killed first so two tweens never drive the scale at once.
        if (m_Tween != null)
        {
            m_Tween.Kill();
        }
        m_Tween = Target.DOScale(scale, BLOOP_DURATION).SetUpdate(true);
    }

    private void EndBloop()
    {
        if (m_Tween != null)
        {
            m_Tween.Kill();
            m_Tween = null;
        }
        if (m_Pressed)
        {
            m_Pressed = false;
            Target.localScale = m_Scale;
        }
    }

    /// <summary>
    /// Disabling mid-press snaps the scale back, so the object reappears full size.
    /// </summary>
    private void OnDisable()
    {
        EndBloop();
    }
}
