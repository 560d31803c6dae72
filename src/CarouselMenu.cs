/*
 * Lays out a row of UI elements side by side around a fractional position, m_WholeIndex +
 * m_DeltaIndex. The element at that position sits at x = 0, and elements shrink with their
 * distance from it. Each Update reads the mouse in HandleInput: a drag feeds velocity into
 * UpdateIndex, and a release turns the averaged velocity into a target index that is reached by
 * linear coasting. ScrollToIndex starts the same coasting from code, and Lock makes HandleInput
 * drop any drag and ignore input. Update reads m_MenuElements, so Setup must supply a non-empty
 * array before it runs.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CarouselMenu : MonoBehaviour
{
    private RectTransform[] m_MenuElements;
    private UnityAction<int> m_IndexUpdateAction;
    private UnityAction<int> m_ScrollCompleteAction;

    private int m_WholeIndex;
    /// <summary>
    /// Fraction past m_WholeIndex. UpdateIndex carries at most one whole step per frame into
    /// m_WholeIndex, e.g. 2 + 1.2 becomes 3 + 0.2.
    /// </summary>
    private float m_DeltaIndex;

    private float m_CoastingTimer;
    private float m_CoastingDuration;
    private float m_CoastFromIndex;
    private int m_CoastToIndex;    

    private bool m_Locked;
    private bool m_InDrag;
    public bool m_Coasting;

    [Tooltip("% screen width.")]
    public float m_Spacing = 0.25f;
    /// <summary>
    /// Pixels added after the percentage, e.g. screen width 1000 with m_Spacing 0.25 and -15 gives
    /// 235 px, which CalculateSegmentWidth then divides by the canvas scale.
    /// </summary>
    public float m_SpacingAdjustment = -15f;
    public float m_MinScale = 0.9f;
    public float m_MaxScale = 2f;
    public float m_ScaleExponent = 2f;


    public float m_OriginalMinScale { get; private set; }
    public float m_OriginalMaxScale { get; private set; }
    public float m_OriginalSpacing { get; private set; }
    public float m_OriginalSpacingAdjustment { get; private set; }

    private static readonly int AVERAGE_VELOCITY_FRAME_COUNT = 3;
    private static readonly float SCROLLING_SPEED = 5f;
    private static readonly float MAX_SCROLL_DURATION = 1f; //seconds
    private static readonly float MIN_DECELERATION = 15f;
    private static readonly float MIN_NORMALIZED_COASTING_SPEED = 2f; //segment
    private static readonly float MAX_NORMALIZED_COASTING_SPEED = 6f; //segment
    private static readonly float DECELERATION_COEFFICIENT = 4f; // velocity ^2 / 2 = distance
    private static readonly float STICKY_INDEX_DISTANCE = 0.07f; //the distance to snap back to the current index before scrolling (when not moved a large enough distance)
    private static readonly float DRAG_TO_VELOCITY_COEFFICIENT = 0.6f; //drag delta to velocity coefficient

    private Vector3 m_TouchPosition = Vector3.zero;

    private class Velocity
    {
        /// <summary>
        /// Copies are needed because m_Velocity is one shared instance that Clear and UpdateIndex
        /// change in place; storing the reference in the history would alias it.
        /// </summary>
        public Velocity(Velocity original)
        {
            m_Speed = original.m_Speed;
            m_Direction = original.m_Direction;
        }

        /// <summary>
        /// e.g. -30 gives speed 30 and direction -1; a speed at or below EPSILON leaves direction
        /// 0.
        /// </summary>
        public Velocity(float velocity)
        {
            m_Speed = Mathf.Abs(velocity);

            if (m_Speed > Util.EPSILON)
                m_Direction = Mathf.Sign(velocity);
        }

        public void Clear()
        {
            m_Speed = 0;
            m_Direction = 0;
        }

        public float m_Speed;
        public float m_Direction;
    }

    private Velocity m_Velocity = new Velocity(0);
    /// <summary>
    /// Newest first, holding up to three earlier frames; the current frame stays in m_Velocity.
    /// </summary>
    private List<Velocity> m_VelocityHistory = new List<Velocity>(AVERAGE_VELOCITY_FRAME_COUNT);
    private bool m_Stopped = true;

    /// <summary>
    /// Calls Update once so positions and scales are applied right away.
    /// </summary>
    public void Setup(RectTransform[] elements, UnityAction<int> indexUpdateAction = null)
    {
        m_MenuElements = elements;
        m_IndexUpdateAction = indexUpdateAction;
        Update();
    }

    public void ScrollToIndex(int index, bool overrideLock = false, UnityAction<int> completeAction = null)
    {
        if (m_Locked && !overrideLock)
            return;

        // The comparison runs before clamping, so an out-of-range index never matches here and is
        // clamped below. A match calls completeAction at once without coasting.
        if (index == GetCurrentIndex())
        {
            if (completeAction != null)
                completeAction(index);
            return;
        }

        index = Mathf.Clamp(index, 0, m_MenuElements.Length - 1);
        m_ScrollCompleteAction = completeAction;

        m_InDrag = false;
        m_Stopped = false;
        m_Coasting = true;
        m_CoastingTimer = 0;

        // Duration is 2 * distance in segments / SCROLLING_SPEED, capped at one second, and the
        // segment width cancels out. From 2.0 to 4 that is 0.8 s; to 5 it is 1.2 s, capped to 1 s.
        float distance = Mathf.Abs(index - m_WholeIndex - m_DeltaIndex) * CalculateSegmentWidth();
        m_CoastingDuration = Mathf.Min((2 * distance) / (SCROLLING_SPEED * CalculateSegmentWidth()), MAX_SCROLL_DURATION);

        m_CoastFromIndex = Mathf.Clamp(m_WholeIndex + m_DeltaIndex, 0, m_MenuElements.Length - 1);
        m_CoastToIndex = index;
    }

    public void Lock()
    {
        m_Locked = true;
    }

    public void Unlock()
    {
        m_Locked = false;
    }

    public bool IsLocked()
    {
        return m_Locked;
    }

    public bool IsStopped()
    {
        return m_Stopped;
    }

    public int GetCurrentIndex()
    {
        if (m_Coasting)
            return m_CoastToIndex;

        return m_WholeIndex;
    }

    private void Awake()
    {
        m_OriginalMaxScale = m_MaxScale;
        m_OriginalMinScale = m_MinScale;
        m_OriginalSpacing = m_Spacing;
        m_OriginalSpacingAdjustment = m_SpacingAdjustment;
    }
    private bool ValidMousePosition()
    {
        return Util.ScreenRectForRectTransform(GetComponent<RectTransform>(), null).Contains(Input.mousePosition) &&
            !Core.UI.InterceptInputBehaviour.IgnoreInput(Input.mousePosition);
    }

    private float CalculateSegmentWidth()
    {
        return (m_Spacing * Screen.width + m_SpacingAdjustment) / Util.GetCanvasScale(m_MenuElements[m_WholeIndex]);
    }

    private float CalculateOffset(int index)
    {
        return index - (m_WholeIndex + m_DeltaIndex);
    }

    /// <summary>
    /// Cancels coasting so the list follows the pointer, and resets m_TouchPosition so the first
    /// UpdateDrag measures from here.
    /// </summary>
    private void TouchStart()
    {
        if (!ValidMousePosition())
            return;

        m_InDrag = true;
        m_Coasting = false;
        m_TouchPosition = Input.mousePosition; //Reset touch position to avoid system from no detecting 0 touch delta after the scroll.
    }

    /// <summary>
    /// Adds the stopping distance in segments to the position and rounds toward the motion, with
    /// STICKY_INDEX_DISTANCE as a margin. e.g. at 2.3 moving up 0.5 segments: ceil(2.73) = 3; at
    /// 2.0 moving 0.05 segments: ceil(1.98) = 2, so it stays. With no direction, a fraction beyond
    /// ±0.07 snaps to the neighbouring index on that side, otherwise the whole index is kept. Every
    /// result is clamped to the array.
    /// </summary>
    private int CalculateFinalIndex(float distance, float direction)
    {
        float currentIndex = m_WholeIndex + m_DeltaIndex;

        if (direction > Util.SUPER_LOW_PRECISION_EPSILON)
        {
            int index = Mathf.CeilToInt(currentIndex + distance / CalculateSegmentWidth() - STICKY_INDEX_DISTANCE);
            return Mathf.Clamp(index, 0, m_MenuElements.Length - 1);
        }
        else if (direction < -Util.SUPER_LOW_PRECISION_EPSILON)
        {
            int index = Mathf.FloorToInt(currentIndex - distance / CalculateSegmentWidth() + STICKY_INDEX_DISTANCE);
            return Mathf.Clamp(index, 0, m_MenuElements.Length - 1);
        }
        else //Small drag, stick back or step to the next index 
        {
            if (m_DeltaIndex > STICKY_INDEX_DISTANCE)
            {
                int index = Mathf.CeilToInt(currentIndex);
                return Mathf.Clamp(index, 0, m_MenuElements.Length - 1);
            }
            else if (m_DeltaIndex < -STICKY_INDEX_DISTANCE)
            {
                int index = Mathf.FloorToInt(currentIndex);
                return Mathf.Clamp(index, 0, m_MenuElements.Length - 1);
            }

            //The drag is too small to have any effect, just return the current index
            return m_WholeIndex;
        }
    }

    private void TouchRelease()
    {
        if (!m_InDrag)
            return;

        m_InDrag = false;

        //Coasting
        m_Coasting = true;
        m_CoastingTimer = 0;

        //Calculate averaged velocity
        Velocity averagedVelocity = new Velocity(m_Velocity);

        // Only frames whose direction equals the current frame's add their speed, but the divisor
        // is always four. e.g. current 100 with history 80 and 60 (same way) and 40 (opposite)
        // averages 240 / 4 = 60.
        foreach (Velocity velocity in m_VelocityHistory)
        {
            if (Util.Approximately(averagedVelocity.m_Direction, velocity.m_Direction))
            {
                if (Util.Approximately(averagedVelocity.m_Direction, 0))
                    averagedVelocity.m_Direction = velocity.m_Direction;

                averagedVelocity.m_Speed += velocity.m_Speed;
            }
        }

        averagedVelocity.m_Speed /= (AVERAGE_VELOCITY_FRAME_COUNT + 1);
        m_VelocityHistory.Clear();
        m_Velocity.Clear();

        // e.g. segment width 100 and speed 1000: deceleration is max(4000, 1500) = 4000 and
        // distance 1000² / 8000 = 125, i.e. 1.25 segments. At speed 200 the floor of 1500 applies,
        // giving 13.3, about 0.13 segments.
        float deceleration = Mathf.Max(averagedVelocity.m_Speed * DECELERATION_COEFFICIENT, MIN_DECELERATION * CalculateSegmentWidth());
        float distance = (averagedVelocity.m_Speed * averagedVelocity.m_Speed) / (2.0f * deceleration);
        int finalIndex = CalculateFinalIndex(distance, averagedVelocity.m_Direction);

        //Adjust coasting duration to a constant speed according to the distance
        float coastingSpeed = Mathf.Clamp(averagedVelocity.m_Speed / CalculateSegmentWidth(), MIN_NORMALIZED_COASTING_SPEED, MAX_NORMALIZED_COASTING_SPEED);
        // The coasting speed is in segments per second, clamped to 2..6, so speed 1000 at width
        // 100 coasts at 6. A zero distance gives zero duration, and coasting then ends on the next
        // Update.
        m_CoastingDuration = Mathf.Abs(finalIndex - m_WholeIndex - m_DeltaIndex) / coastingSpeed;
        m_CoastFromIndex = m_WholeIndex + m_DeltaIndex;
        m_CoastToIndex = finalIndex;
    }

    private void UpdateDrag()
    {
        // The previous frame's velocity is pushed before the new one is computed; entries beyond
        // three are dropped from the old end.
        m_VelocityHistory.Insert(0, new Velocity(m_Velocity));
        if (m_VelocityHistory.Count > AVERAGE_VELOCITY_FRAME_COUNT)
            m_VelocityHistory.RemoveAt(m_VelocityHistory.Count - 1);

        if (ValidMousePosition())
        {
            // Leftward pointer motion gives a positive delta, which raises the index. e.g. 10 px
            // at canvas scale 1 over 0.016 s gives 10 * 0.6 / 0.016 = 375 units per second.
            float delta = (m_TouchPosition.x - Input.mousePosition.x) / Util.GetCanvasScale(m_MenuElements[m_WholeIndex]);
            m_Velocity = new Velocity(delta * DRAG_TO_VELOCITY_COEFFICIENT / Time.deltaTime);

            if (!Util.Approximately(delta, 0))
            {
                m_Stopped = false;
                m_Coasting = false;
            }
        }
        else
        {
            // Outside the rect the velocity drops to zero, yet m_TouchPosition still tracks the
            // pointer, so re-entering doesn't cause a jump.
            m_Velocity = new Velocity(0);
        }

        m_TouchPosition = Input.mousePosition;
    }

    private void HandleInput()
    {
        // A locked menu abandons an active drag and marks itself stopped, which halts motion in
        // Update.
        if (m_Locked)
        {
            if (m_InDrag)
            {
                m_Velocity.Clear();
                m_VelocityHistory.Clear();
                m_Stopped = true;
            }
            m_InDrag = false;
            return;
        }

        // Only one branch runs per frame. A release comes first, then a press, which records the
        // start point. Next, a held button that has moved starts the drag, and only on later
        // frames does UpdateDrag run.
        if (Input.GetMouseButtonUp(0))
        {
            TouchRelease();
        }
        else if (Input.GetMouseButtonDown(0))
        {
            m_TouchPosition = Input.mousePosition;
        }
        else if (!m_InDrag && Input.GetMouseButton(0) && Vector3.Distance(Input.mousePosition, m_TouchPosition) > Util.LOW_PRECISION_EPSILON)
        {
            TouchStart();
        }
        else if (m_InDrag)
        {
            UpdateDrag();
        }
    }

    private void UpdateIndex()
    {
        float deltaMovement = m_Velocity.m_Speed * Time.deltaTime;
        // e.g. speed 375, direction +1, 0.016 s and width 100 add 0.06.
        m_DeltaIndex += deltaMovement * (m_Velocity.m_Direction) / CalculateSegmentWidth();

        //Do not allow dragging past the beginning or end
        if (m_WholeIndex == 0 && m_DeltaIndex < 0)
        {
            m_DeltaIndex = 0;
            m_Velocity.m_Speed = 0; //abort coasting if already at the end
        }
        else if (m_WholeIndex == m_MenuElements.Length - 1 && m_DeltaIndex > 0)
        {
            m_DeltaIndex = 0;
            m_Velocity.m_Speed = 0; //abort couasting if already at the end
        }

        // The EPSILON margin lets a value such as 0.99999 count as a full step.
        if (Mathf.Abs(m_DeltaIndex) > 1 - Util.EPSILON)
        {
            int delta = (int)Mathf.Sign(m_DeltaIndex);
            m_DeltaIndex -= delta;
            m_WholeIndex += delta;

            // Fires once per whole step taken here; the jump to the target when coasting ends
            // doesn't call it.
            if (m_IndexUpdateAction != null)
                m_IndexUpdateAction(m_WholeIndex);
        }
    }


    private void UpdatePositions()
    {
        for (int i = 0; i < m_MenuElements.Length; i++)
        {
            float offset = CalculateOffset(i);
            Vector3 position = m_MenuElements[i].anchoredPosition;
            position.x = offset * CalculateSegmentWidth();

            m_MenuElements[i].anchoredPosition = (Vector2)position;

            float halfListSize = m_MenuElements.Length / 2.0f;
            // Scale falls from m_MaxScale at the centre to m_MinScale at half the list length
            // away. e.g. with 6 elements and offset 1.5: (1 - 1.5/3)² = 0.25 and lerp(0.9, 2,
            // 0.25) = 1.175; offsets of 3 or more get 0.9.
            float scaleValue = Mathf.Pow(1 - Mathf.Clamp01(Mathf.Abs(offset) / halfListSize), m_ScaleExponent);
            m_MenuElements[i].localScale = Vector3.one * Mathf.Lerp(m_MinScale, m_MaxScale, scaleValue);
        }
    }

    void Update()
    {
        // Input runs first so this frame's drag velocity is applied before the index and positions
        // update.
        HandleInput();

        //Update the index
        if (!IsStopped())
        {
            if (m_Coasting)
            {
                m_CoastingTimer += Time.deltaTime;
                // The position is lerped from start to target over m_CoastingDuration. Subtracting
                // m_WholeIndex keeps the result relative to the whole index, and UpdateIndex below
                // carries the whole steps.
                m_DeltaIndex = Mathf.Lerp(m_CoastFromIndex, m_CoastToIndex, Mathf.Clamp01(m_CoastingTimer / m_CoastingDuration)) - m_WholeIndex;

                if (m_CoastingTimer > m_CoastingDuration)
                {
                    m_Stopped = true;
                    m_Coasting = false;
                    m_WholeIndex = m_CoastToIndex;
                    m_DeltaIndex = 0;
                    if (m_ScrollCompleteAction != null)
                    {
                        // The field is cleared before the call, so a callback that starts
                        // ScrollToIndex with a new completeAction doesn't have it wiped.
                        UnityAction<int> iterationAction = m_ScrollCompleteAction;
                        m_ScrollCompleteAction = null;
                        iterationAction(m_CoastToIndex);
                    }
                }
            }

            UpdateIndex();
        }

        //Update menu elements position & scale
        UpdatePositions();
    }
}
