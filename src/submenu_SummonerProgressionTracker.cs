using System.Collections;
using System.Collections.Generic;
using Core;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel that animates the player's personal progress from the previously recorded value to the
/// current one, one reward tier at a time.
/// </summary>
public class submenu_SummonerProgressionTracker : SubMenu
{
    [SerializeField] private GameObject m_MainWindow;

    [SerializeField] private Text m_EventTitleText;
    [SerializeField] private Text m_RewardTierText;
    [SerializeField] private SpriteSwapper m_ResourceImage;
    [SerializeField] private TooltipButton m_ResourceTooltip;

    [SerializeField] private Slider m_Slider;
    [SerializeField] private Image m_ProgressBarImage;
    [SerializeField] private Text m_ProgressText;

    [SerializeField] private float m_MidSequenceDelay;
    [SerializeField] private float m_ProgressDuration = 1f;
    /// <summary>
    /// Indexed by (int)DelayDuration, so it needs one entry per enum value; a shorter array makes
    /// ProgressCoroutine throw for the missing delay types.
    /// </summary>
    [SerializeField] [EnumList(typeof(DelayDuration))] private float[] m_OpeningDelays = new float[0];
    [SerializeField] private float m_PreSequenceDelay = 0.25f;
    [SerializeField] private float m_PostSequenceDelay = 1f;

    private ProgressionEvent m_EventData;
    private Coroutine m_ProgressCoroutine;

    public enum DelayDuration
    {
        Immediate = 0,
        NewHero = 1,
        HeroTokens = 2,
    }

    /// <summary>
    /// Stops any running animation and hides the window at once, so a disabled menu never resumes a
    /// half-played sequence.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        HideImmediate();
    }

    public void Initialize(ProgressionEvent eventData)
    {
        if (eventData == null)
            return;

        m_EventData = eventData;                                // Store the event so we don't recalculate progress.
        m_EventTitleText.text = LocUtil.Localize(m_EventData.title);

        // Set up resource tooltip icon.
        m_ResourceTooltip.SetTooltip(m_EventData.resourceTooltipID);

        // Set up progress bar color. May be unchanged if m_ProgressBarImage is null or base color was used.
        if (m_ProgressBarImage != null)
            m_ProgressBarImage.color = m_EventData.PersonalProgressBarColor;

        // Set up resource icon from the item database.
        GSItem item = ItemDB.GetItem(m_EventData.progressionId);
        if (item != null)
            m_ResourceImage.SetSprite(item.img, false);
    }

    /// <summary>
    /// Does nothing unless Initialize has set an event in its main phase, a previous progress
    /// exists, the old value has not passed the final goal, and progress actually changed.
    /// </summary>
    public void Show(bool hideWhenComplete = false, DelayDuration delayType = DelayDuration.Immediate)
    {
        if (m_EventData == null || m_EventData.schedule.state != ScheduleState.MainPhase)
            return;                                             // Sanity checks.

        ProgressionEventProgress previousProgress = m_EventData.GetPreviousProgress();
        if (previousProgress == null)
        {
            return;
        }

        int oldProgress = previousProgress.PersonalProgress;
        int newProgress = m_EventData.personalProgress;

        GSProgressionEventGoal finalGoal = m_EventData.GetFinalPersonalGoal();
        if (finalGoal == null || oldProgress > finalGoal.requiredCount)
            return;

        if (oldProgress == newProgress)
        {
            return;                                             // No need to show anything.
        }

        // Without this the slider would show stale values while the window zooms open, before the
        // coroutine starts moving it.
        SetupFromProgress(oldProgress);                         // Make sure slider and text are displaying the correct amounts before daisy-chaining tweens with the animation.

        // Only one animation may run; a second Show restarts from the old value instead of racing
        // the first.
        StopProgressCoroutine();
        m_ProgressCoroutine = StartCoroutine(ProgressCoroutine(oldProgress, newProgress, hideWhenComplete, delayType));
    }

    public void Hide()
    {
        // The coroutine is stopped only once the closing zoop finishes, so it can keep updating
        // during the close.
        ZoopAnimation.StartZoop(m_MainWindow, false, StopProgressCoroutine);
    }

    public void HideImmediate()
    {
        StopProgressCoroutine();
        if (m_MainWindow != null)
            m_MainWindow.SetActive(false);
    }

    /// <summary>
    /// Animates one tier per pass of the outer loop until the end value is reached or no further
    /// goal exists, then optionally closes.
    /// </summary>
    private IEnumerator ProgressCoroutine(int start, int end, bool hideWhenComplete, DelayDuration delayType)
    {
        // Wait for the specified amount of time before opening the window.
        float delay = m_OpeningDelays[(int)delayType];
        if (delay > 0f)
            yield return new WaitForSeconds(delay);

        // Open the window and wait for it to finish.
        bool zooped = false;
        ZoopAnimation.StartZoop(m_MainWindow, true, () => zooped = true);
        yield return new WaitUntil(() => zooped);

        if (m_PreSequenceDelay > 0f)
            yield return new WaitForSeconds(m_PreSequenceDelay);

        // Start the progress bar at the original value.
        var currentProgress = start;

        do  // Allow for successive level-ups in case they have fast resources.
        {
            var targetGoal = m_EventData.GetNextPersonalGoalByProgress(currentProgress);
            if (targetGoal == null)
                break;

            var previousGoal = m_EventData.GetPersonalGoalByIndex(targetGoal.goalIndex - 1);
            var sliderStartValue = previousGoal != null ? previousGoal.requiredCount : 0;
            // The text starts at the real old value on the first tier but at the tier floor on
            // later ones; e.g. goals 100 and 250 with start 130 give 130 then 100.
            var textStartValue = Mathf.Max(sliderStartValue, start);

            // Caps each pass at the tier's goal, so a jump from 130 to 400 fills tier 100..250
            // fully before the next tier.
            var endValue = Mathf.Min(targetGoal.requiredCount, end);

            m_RewardTierText.text = LocUtil.Localize("TXT_UI_ProgressionEvent_RewardTier", targetGoal.goalIndex);

            var timer = 0f;
            // A zero or negative duration uses a rate of 1000 per second, so the pass finishes in
            // roughly one frame instead of dividing by zero.
            var delta = m_ProgressDuration > 0f ? 1f / m_ProgressDuration : 1000f;
            while (timer < 1f)
            {
                // Update timer so we reach exactly 1 after the progress duration has elapsed.
                timer = Mathf.Clamp01(timer + delta * Time.deltaTime);

                // Interpolate between the numeric value range of the current goal.
                float value = ConvertValue(timer, 0, 1, textStartValue, endValue);

                // Interpolate between 0 and 1 so this slider is kind of normalized.
                m_Slider.value = ConvertValue(value, sliderStartValue, targetGoal.requiredCount, 0, 1);
                // The displayed number is truncated, so it only reads the goal value once the
                // timer reaches exactly 1.
                m_ProgressText.text = $"{(int)value}/{targetGoal.requiredCount}";

                if (timer >= 1f)
                {
                    // Moving to the tier's goal value makes the next GetNextPersonalGoalByProgress
                    // call return the following tier.
                    currentProgress = targetGoal.requiredCount;
                    if (m_MidSequenceDelay > 0f)
                        yield return new WaitForSeconds(m_MidSequenceDelay);
                }


                yield return null; // Wait for next frame or exit loop if we have reached the desired end value.
            }
        } while (currentProgress < end);

        if (m_PostSequenceDelay > 0f)
            yield return new WaitForSeconds(m_PostSequenceDelay);

        if (hideWhenComplete)
            ZoopAnimation.StartZoop(m_MainWindow, false);
    }

    /// <summary>
    /// Puts the tier label, slider and text into the state for the given value with no animation;
    /// leaves them unchanged when no next goal exists.
    /// </summary>
    private void SetupFromProgress(int progress)
    {
        var currentGoal = m_EventData.GetNextPersonalGoalByProgress(progress);

        if (currentGoal != null)
        {
            var previousGoal = m_EventData.GetPersonalGoalByIndex(currentGoal.goalIndex - 1);
            var sliderStartValue = previousGoal != null ? previousGoal.requiredCount : 0;

            m_RewardTierText.text = LocUtil.Localize("TXT_UI_ProgressionEvent_RewardTier", currentGoal.goalIndex);
            m_Slider.value = ConvertValue(progress, sliderStartValue, currentGoal.requiredCount, 0, 1);
            m_ProgressText.text = $"{progress}/{currentGoal.requiredCount}";
        }
    }

    /// <summary>
    /// Linear remap of value from one range to another; e.g. 175 in 100..250 to 0..1 gives 0.5.
    /// Divides by zero when oldMax equals oldMin.
    /// </summary>
    private float ConvertValue(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        return (value - oldMin) / (oldMax - oldMin) * (newMax - newMin) + newMin;
    }
    
    private void StopProgressCoroutine()
    {
        if (m_ProgressCoroutine != null)
            StopCoroutine(m_ProgressCoroutine);
    }
}
