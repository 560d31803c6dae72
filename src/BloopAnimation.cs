/*
 * Plays a short press-style pulse: the target transform scales toward a factor of its resting
 * scale over 0.1 s of unscaled time, then scales back. Static helpers find the component on a
 * GameObject to start or cancel a pulse. Starting a pulse first stops the UIButtonBloop and
 * ZoopAnimation effects on the same object.
 */
using UnityEngine;


//Simple bloop animation script
[DisallowMultipleComponent]
public class BloopAnimation : MonoBehaviour 
{
    #region Functions
    public static void StopBlooping(GameObject gameObject)
    {
        // A GameObject without this component is ignored.
        BloopAnimation component = gameObject.GetComponent<BloopAnimation>();
        if (component == null)
        {
            return;
        }

        component.EndCurrentBloop();
    }

    public static void StartBloop(GameObject gameObject, float scale)
    {
        BloopAnimation component = gameObject.GetComponent<BloopAnimation>();
        if (component == null)
        {
            return;
        }

        component.BloopEvent(scale);
    }

    public static void StartBloop(GameObject gameObject)
    {
        StartBloop(gameObject, BloopAnimation.BLOOP_SCALE);
    }

    public void BloopEvent(float scale)
    {
        // A pulse that is already scaling in is not restarted.
        if (this.m_BloopIn)
        {
            return;
        }

        if (this.m_TransformToBloop == null)
        {
            this.m_TransformToBloop = this.transform;
        }
        UIButtonBloop.StopBlooping(this.m_TransformToBloop.gameObject);
        ZoopAnimation.StopZooping(this.m_TransformToBloop.gameObject);

        if (this.m_BloopOut)
        {
            this.m_BloopOut = false;
            // Reversing during the return keeps the scale continuous: 0.03 s into the return the
            // timer becomes 0.07, which is the same scale on the way in.
            this.m_Timer = Mathf.Max(0f, BloopAnimation.BLOOP_DURATION - this.m_Timer);
        }
        else
        {
            // The resting scale is captured only when idle, so an interrupted pulse never records
            // a shrunken scale as its rest value.
            this.m_LocalScale = this.m_TransformToBloop.localScale;
            this.m_Timer = 0f;
        }

        this.m_BloopIn = true;
        this.m_BloopScale = scale;
    }

    public void BloopEvent()
    {
        BloopEvent(BloopAnimation.BLOOP_SCALE);
    }

    private void Update()
    {
        if (this.m_BloopIn)
        {
            this.m_Timer += Time.unscaledDeltaTime;
            this.m_TransformToBloop.localScale = Vector3.Lerp(this.m_LocalScale, this.m_LocalScale * this.m_BloopScale, this.m_Timer / BloopAnimation.BLOOP_DURATION);
            // Past the duration the phase flips to returning and the timer resets; Lerp clamps t,
            // so any overshoot stays at the target scale.
            if (this.m_Timer > BloopAnimation.BLOOP_DURATION)
            {
                this.m_BloopIn = false;
                this.m_BloopOut = true;
                this.m_Timer = 0f;
                return;
            }
        }
        else if (this.m_BloopOut)
        {
            this.m_Timer += Time.unscaledDeltaTime;
            this.m_TransformToBloop.localScale = Vector3.Lerp(this.m_LocalScale * this.m_BloopScale, this.m_LocalScale, this.m_Timer / BloopAnimation.BLOOP_DURATION);
            if (this.m_Timer > BloopAnimation.BLOOP_DURATION)
            {
                this.m_BloopOut = false;
                this.m_Timer = 0f;
            }
        }
    }

    private void EndCurrentBloop()
    {
        if (!m_BloopIn && !m_BloopOut)
        {
            return;
        }

        m_BloopIn = false;
        m_BloopOut = false;
        // Cancelling snaps straight back to the captured resting scale.
        m_TransformToBloop.localScale = m_LocalScale;
    }
    #endregion

    #region Instance variables
    public Transform m_TransformToBloop;
    private static readonly float BLOOP_DURATION = 0.1f;
    private static readonly float BLOOP_SCALE = 0.9f;

    private Vector3 m_LocalScale = Vector3.one;
    private bool m_BloopIn;
    private bool m_BloopOut;
    private float m_Timer;
    private float m_BloopScale;
    #endregion
}
