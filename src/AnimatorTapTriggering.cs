/*
 * Lets a player tap a character to play a random reaction animation. Update tracks a press that
 * stays short in time and small in movement, then raycasts the release point against the child
 * collider. On a hit, TriggerBreak fires one of the listed triggers, but only while the animator
 * is in an idle state. While enabled, it sets IdleBreak's static switch that turns automatic idle
 * breaks off.
 */
using System;
using UnityEngine;


public class AnimatorTapTriggering : MonoBehaviour
{
    #region Functions
    private void TriggerBreak()
    {
        BattleChar component = base.GetComponentInChildren<BattleChar>();
        // Both idle state names are accepted; in any other state the tap is ignored.
        bool idleState = component != null && (component.GetAnimatorCurrentStateHash() == Animator.StringToHash("idle") || component.GetAnimatorCurrentStateHash() == Animator.StringToHash("Idle_Loop"));
        if (component == null || !idleState)
        {
            return;
        }
        float roll = UnityEngine.Random.Range(0f, 1f);
        for (int i = 0; i < AnimatorTapTriggering.TRIGGERS.Length; i++)
        {
            // Each trigger owns an equal slice of the roll: with four triggers the thresholds are
            // 0.25, 0.5, 0.75 and 1, so a roll of 0.6 fires the third.
            float threshold = (float)(i + 1) / (float)AnimatorTapTriggering.TRIGGERS.Length;
            if (roll < threshold)
            {
                if (AnimatorTapTriggering.TRIGGERS[i] == BattleChar.ANIMATOR_TRIGGER_ACTION)
                {
                    // The action trigger is last in the table, so skipping it when there is no
                    // safe action number ends the loop with nothing fired.
                    if (component.safeActionNum < 0)
                    {
                        continue;
                    }
                    component.SetAnimatorActionNum(component.safeActionNum);
                }
                component.SetAnimatorTriggerByHash(AnimatorTapTriggering.TRIGGERS[i]);
                return;
            }
        }
    }

    private void OnEnable()
    {
        if (this.m_Camera == null)
        {
            this.m_Camera = Camera.main;
        }
        IdleBreak.s_IdleBreaksOff = true;
    }

    private void OnDisable()
    {
        IdleBreak.s_IdleBreaksOff = false;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && !Core.UI.InterceptInputBehaviour.IgnoreInput(Input.mousePosition ))
        {
            this.m_InTap = true;
            this.m_TapTimer = 0f;
            this.m_InitialTouchPosition = Input.mousePosition;
        }
        // A release counts as a tap only within 5% of screen width of the press point, for example
        // 54 px on a screen 1080 px wide.
        if (Input.GetMouseButtonUp(0) && this.m_InTap && Vector2.Distance(this.m_InitialTouchPosition, Input.mousePosition) < AnimatorTapTriggering.MAX_TAP_MOVEMENT * (float)Screen.width)
        {
            this.m_InTap = false;
            Collider componentInChildren = base.GetComponentInChildren<Collider>();
            RaycastHit raycastHit;
            if (componentInChildren != null && this.m_Camera != null && componentInChildren.Raycast(this.m_Camera.ScreenPointToRay(Input.mousePosition), out raycastHit, float.PositiveInfinity))
            {
                this.TriggerBreak();
            }
        }
        if (this.m_InTap)
        {
            this.m_TapTimer += Time.deltaTime;
            // The tap expires once it has been held longer than the shared button click limit.
            this.m_InTap = (this.m_TapTimer < Core.UI.ButtonBehaviour.MAX_CLICK_DURATION);
        }
    }
    #endregion

    #region Constants
    private static readonly int[] TRIGGERS = new int[]
    {
        Animator.StringToHash("idleBreak"),
        BattleChar.ANIMATOR_TRIGGER_GETHIT,
        BattleChar.ANIMATOR_TRIGGER_GETBUFF,
        BattleChar.ANIMATOR_TRIGGER_ACTION
    };
    private static readonly float MAX_TAP_MOVEMENT = 0.05f;
    #endregion

    #region Instance variables
    public Camera m_Camera;
    private float m_TapTimer;
    private bool m_InTap;
    private Vector2 m_InitialTouchPosition = Vector2.zero;
    public int m_ClassID = -1;
    #endregion
}
