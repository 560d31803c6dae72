/*
 * Shows one progression event with a row per goal and lets the player collect the goals reached.
 * OpenMenu passes the event to Setup through the menu opener. Setup marks the event seen, fills
 * the fixed texts, draws once from the event's current data and then asks the server for fresh
 * progress, drawing again when the reply arrives. Refresh rebuilds every goal row from the
 * template, and each row's button sends a collect request through Collect. That reply shows the
 * rewards, stores the new progress on the user and draws again. m_Event is the shared state:
 * closing the menu sets it to null, so a late reply meant for a closed menu or another event does
 * not redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progression event: the player's and the shared progress toward the goals, one row per goal,
/// and collecting the goals reached.
/// </summary>
public class menu_EventProgression : GameMenu, IGameMenu
{
    [SerializeField] Text m_TxtTitle;
    [SerializeField] Text m_TxtDesc;
    [SerializeField] Text m_TxtTimeLeft;
    [SerializeField] SpriteSwapper m_Background;
    [SerializeField] Text m_TxtPersonalProgress;
    [SerializeField] Image m_PersonalBar;
    [SerializeField] Text m_TxtSharedProgress;
    [SerializeField] Image m_SharedBar;
    [SerializeField] GameObject m_GoalRowTemplate;
    [SerializeField] Transform m_GoalList;

    ProgressionEvent m_Event;
    List<GameObject> m_Rows = new List<GameObject>();

    public static void OpenMenu(ProgressionEvent progressionEvent)
    {
        // Without a village manager nothing opens; the event reaches Setup only through the
        // callback, once the menu exists.
        if (VillageManager.Instance != null)
            VillageManager.Instance.OpenMenu<menu_EventProgression>(VillageManager.MenuType.Menu_EventProgression, menu => menu.Setup(progressionEvent));
    }

    void Setup(ProgressionEvent progressionEvent)
    {
        m_Event = progressionEvent;
        progressionEvent.MarkSeen();
        LocUtil.LocalizeAndAssignText(m_TxtTitle, ((ISchedulable)progressionEvent).Title);
        LocUtil.LocalizeAndAssignText(m_TxtDesc, ((ISchedulable)progressionEvent).Desc);
        m_Background.SetSprite(((ISchedulable)progressionEvent).MainBackgroundImage);
        // Drawing before the request shows the cached progress at once, instead of a blank menu
        // until the server answers.
        Refresh();
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(progressionEvent.id, p =>
        {
            // Compares against the event captured when the request was sent: if the menu was
            // closed (m_Event null) or reopened on another event, the reply is ignored.
            if (m_Event == progressionEvent)
                Refresh();
        });
    }

    void Refresh()
    {
        m_TxtPersonalProgress.text = m_Event.personalProgress + "/" + m_Event.personalMaxProgress;
        // A zero maximum gives an empty bar rather than a division by zero; otherwise 30 of 40
        // gives 0.75, and progress past the maximum is clamped to a full bar.
        m_PersonalBar.fillAmount = m_Event.personalMaxProgress > 0 ? Mathf.Clamp01((float)m_Event.personalProgress / m_Event.personalMaxProgress) : 0;
        m_PersonalBar.color = m_Event.PersonalProgressBarColor;
        m_TxtSharedProgress.text = m_Event.sharedProgress + "/" + m_Event.GetNextSharedGoalRequiredCount();
        m_SharedBar.fillAmount = m_Event.GetFractionalSharedProgress();

        // Rows from the previous draw are destroyed and forgotten, so each Refresh starts from an
        // empty list; the template itself is never in m_Rows.
        foreach (GameObject row in m_Rows)
            Destroy(row);
        m_Rows.Clear();
        m_GoalRowTemplate.SetActive(false);

        List<GSProgressionEventGoal> collectable = m_Event.GetGoalsNeedingCollection();
        ProgressionEventProgress progress = m_Event.GetProgress();
        List<GSProgressionEventGoal> goals = m_Event.GetSortedPersonalGoals();
        // Personal goals come first, then shared goals, each group in the order its getter sorts
        // it.
        goals.AddRange(m_Event.GetSortedSharedGoals());
        foreach (GSProgressionEventGoal goal in goals)
        {
            GameObject row = Instantiate(m_GoalRowTemplate, m_GoalList);
            row.SetActive(true);
            LocUtil.LocalizeAndAssignText(row.GetComponentInChildren<Text>(), goal.rewardDescription);
            row.GetComponentInChildren<SpriteSwapper>().SetSprite(goal.rewardIcon);
            Button button = row.GetComponentInChildren<Button>();
            GSProgressionEventGoal g = goal;
            // Only goals the event reports as needing collection can be pressed; the others show a
            // disabled button.
            button.interactable = collectable.Contains(goal);
            button.onClick.AddListener(() => Collect(g));
            // The button is hidden once the goal is collected; with no progress data nothing
            // counts as collected, so every button stays visible.
            button.gameObject.SetActive(progress == null || !progress.IsGoalCollected(goal.id));
            m_Rows.Add(row);
        }
    }

    protected override void Update()
    {
        if (m_Event != null)
            m_TxtTimeLeft.text = TimeStringConverter.SecToString((int)m_Event.schedule.timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
    }

    void Collect(GSProgressionEventGoal goal)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The event is captured so the reply can tell whether the menu still shows it.
        ProgressionEvent ev = m_Event;
        ServerManager.Instance.SendMSG_eventCollectProgressionReward(ev.id, goal.id, resp =>
        {
            menu_ShowRewards.ShowRewards(resp);
            // The progress in the reply is stored on the user before Refresh, so the redraw reads
            // the updated collection state.
            if (resp != null && resp.progressionEventProgress != null)
                BlitzHelper.currentUser.UpdateProgressionEventProgress(resp.progressionEventProgress);
            if (m_Event == ev)
                Refresh();
        });
    }

    public override void OnMenuClose()
    {
        m_Event = null;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false);
        }
    }
}
