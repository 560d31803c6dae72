using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Pops an object in (shown, scaled up from zero) or out (scaled down to zero, then hidden), and
/// calls the given action when the zoop ends.
/// </summary>
public class ZoopAnimation : MonoBehaviour
{
    [SerializeField] private float m_Duration = 0.2f;

    private Tweener m_Tween;
    private Action m_OnComplete;
    private bool m_ZoopingIn;
    private Vector3 m_Scale;
    private bool m_HasScale;

    /// <summary>
    /// An object without a ZoopAnimation is shown or hidden at once and the action runs at once.
    /// </summary>
    public static void StartZoop(GameObject target, bool zoopIn = true, Action onComplete = null)
    {
        ZoopAnimation zoop = target.GetComponent<ZoopAnimation>();
        if (zoop != null)
        {
            zoop.ZoopEvent(zoopIn, onComplete);
            return;
        }
        target.SetActive(zoopIn);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Zoops the object in again even if it is already shown.
    /// </summary>
    public static void ForceZoop(GameObject target)
    {
        ZoopAnimation zoop = target.GetComponent<ZoopAnimation>();
        if (zoop == null)
        {
            target.SetActive(true);
            return;
        }
        zoop.Stop(false);
        zoop.Play(true, null);
    }

    /// <summary>
    /// Ends a running zoop at its end state; its action still runs.
    /// </summary>
    public static void StopZooping(GameObject target)
    {
        ZoopAnimation zoop = target.GetComponent<ZoopAnimation>();
        if (zoop != null)
        {
            zoop.Stop(true);
        }
    }

    public static bool CheckForZoop(GameObject target)
    {
        ZoopAnimation zoop = target.GetComponent<ZoopAnimation>();
        return zoop != null && zoop.IsZooping();
    }

    public bool IsZooping()
    {
        return m_Tween != null && m_Tween.IsActive();
    }

    /// <summary>
    /// Zooping in an object already shown and not zooping out only runs the action; zooping out a
    /// hidden object only runs the action.
    /// </summary>
    public void ZoopEvent(bool zoopIn, Action onComplete = null)
    {
        if (IsZooping() && m_ZoopingIn == zoopIn)
        {
            m_OnComplete += onComplete;
            return;
        }
        Stop(false);
        if (zoopIn ? (gameObject.activeSelf && m_HasScale && transform.localScale == m_Scale) : !gameObject.activeSelf)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }
        Play(zoopIn, onComplete);
    }

    private void Play(bool zoopIn, Action onComplete)
    {
        if (!m_HasScale)
        {
            m_Scale = transform.localScale == Vector3.zero ? Vector3.one : transform.localScale;
            m_HasScale = true;
        }
        m_ZoopingIn = zoopIn;
        m_OnComplete = onComplete;
        if (zoopIn)
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
        }
        m_Tween = transform.DOScale(zoopIn ? m_Scale : Vector3.zero, m_Duration).SetEase(zoopIn ? Ease.OutBack : Ease.InBack).SetUpdate(true).OnComplete(Finish);
    }

    private void Finish()
    {
        m_Tween = null;
        if (!m_ZoopingIn)
        {
            gameObject.SetActive(false);
            transform.localScale = m_Scale;
        }
        Action onComplete = m_OnComplete;
        m_OnComplete = null;
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// With complete, the zoop jumps to its end and finishes; otherwise it is dropped, its action
    /// not run.
    /// </summary>
    private void Stop(bool complete)
    {
        if (m_Tween == null)
        {
            return;
        }
        Tweener tween = m_Tween;
        m_Tween = null;
        tween.Kill();
        if (complete)
        {
            transform.localScale = m_ZoopingIn ? m_Scale : Vector3.zero;
            Finish();
        }
        else
        {
            m_OnComplete = null;
        }
    }
}
