/*
 * Raises start and end events for scheduled items, polling once a second against server time.
 * Start waits for the current user, then finds the group of items with the earliest future start
 * and the group with the earliest future end. When DB time plus one second reaches a group's time,
 * Update raises OnEventsStarted or OnEventsEnded with the whole group and rescans from that time.
 * Until Start finishes, both lists are empty and nothing fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ScheduleManager : MonoBehaviour 
{
	private static ScheduleManager s_Instance;

	/// <summary>
	/// Created lazily on first access and kept across scene loads.
	/// </summary>
	public static ScheduleManager Instance
	{
		get
		{
			if(s_Instance == null)
			{
				GameObject obj = new GameObject("ScheduleManager");
				DontDestroyOnLoad(obj);
				s_Instance = obj.AddComponent<ScheduleManager>();
			}
			return s_Instance;
		}
	}
	
	float						m_Timer;
    List<ISchedulable>          m_NextStartingSchedulables;
    List<ISchedulable>          m_NextEndingSchedulables;

    public event System.Action<ISchedulable[]>  OnEventsStarted;
    public event System.Action<ISchedulable[]>  OnEventsEnded;

    /// <summary>
    /// Unity still builds the component through AddComponent; this constructor only sets up the
    /// timer and lists.
    /// </summary>
    private ScheduleManager()
	{
		m_Timer = 0f;
        m_NextStartingSchedulables = new List<ISchedulable>();
        m_NextEndingSchedulables = new List<ISchedulable>();
    }

    IEnumerator Start()
    {
        // Waits for the current user and an end of frame before the first scan reads server time.
        yield return new WaitUntil(() => BlitzHelper.currentUser != null);
        yield return new WaitForEndOfFrame();


        DateTime currentTime = DBTimeHelper.GetCurrentDBDateTime();
        FindNextStartingSchedulables(currentTime);
        FindNextEndingSchedulables(currentTime);
    }

	void Update()
	{
        m_Timer += Time.unscaledDeltaTime;
        if(m_Timer < 1f)
		{
			return;
		}
		m_Timer = 0f;

        // The one-second lookahead lets an event fire up to a second early instead of as much as a
        // second late. For example, with a start at 12:00:00 and DB time 11:59:59.3, now is
        // 12:00:00.3, so the group fires. The rescan from 12:00:00.3 then skips the items that
        // started at 12:00:00.
        DateTime now = DBTimeHelper.GetCurrentDBDateTime().AddSeconds(1f);
        if (m_NextStartingSchedulables.Count > 0 && now >= m_NextStartingSchedulables[0].schedule.start)
        {
            if(OnEventsStarted != null)
            {
                OnEventsStarted(m_NextStartingSchedulables.ToArray());
            }
            FindNextStartingSchedulables(now);
        }

        if (m_NextEndingSchedulables.Count > 0 && now >= m_NextEndingSchedulables[0].schedule.end)
        {
            if (OnEventsEnded != null)
            {
                OnEventsEnded(m_NextEndingSchedulables.ToArray());
            }
            FindNextEndingSchedulables(now);
        }
    }

    private void FindNextStartingSchedulables(DateTime currentTime)
    {
        m_NextStartingSchedulables.Clear();
        List<ISchedulable> schedulables = GSSchedule.GetSchedulablesForCurrentDate();
        for (int i = 0; i < schedulables.Count; i++)
        {
            // Items that have already started (by the time the last check looked ahead to) are
            // skipped, so an item is announced only once and the next scan moves on to later starts.
            if (schedulables[i].schedule.start <= currentTime)
            {
                continue;
            }

            // Items with the same start join the current group, an earlier start replaces the
            // group, and later starts are ignored.
            if (m_NextStartingSchedulables.Count == 0 || schedulables[i].schedule.start == m_NextStartingSchedulables[0].schedule.start)
            {
                m_NextStartingSchedulables.Add(schedulables[i]);
            }
            else if (schedulables[i].schedule.start < m_NextStartingSchedulables[0].schedule.start)
            {
                m_NextStartingSchedulables.Clear();
                m_NextStartingSchedulables.Add(schedulables[i]);
            }
        }
    }

    private void FindNextEndingSchedulables(DateTime currentTime)
    {
        m_NextEndingSchedulables.Clear();
        List<ISchedulable> schedulables = GSSchedule.GetSchedulablesForCurrentDate();
        for (int i = 0; i < schedulables.Count; i++)
        {
            if (schedulables[i].schedule.end <= currentTime)
            {
                continue;
            }

            if (m_NextEndingSchedulables.Count == 0 || schedulables[i].schedule.end == m_NextEndingSchedulables[0].schedule.end)
            {
                m_NextEndingSchedulables.Add(schedulables[i]);
            }
            else if (schedulables[i].schedule.end < m_NextEndingSchedulables[0].schedule.end)
            {
                m_NextEndingSchedulables.Clear();
                m_NextEndingSchedulables.Add(schedulables[i]);
            }
        }
    }
}
