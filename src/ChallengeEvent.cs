/*
 * Wraps a static challenge-event definition together with its GSSchedule so it can be handled as a
 * schedulable event. FromStatic copies the definition into this derived type, and the static
 * getters sort all scheduled challenge events by phase and pick the ones to treat as relevant.
 * Per-instance members record when the event was last seen in player prefs, open the challenge
 * menu when its badge is clicked, and check completion against the current user's collected
 * battles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ChallengeEvent : GSChallengeEvent, ISchedulable
{
    /// <summary>
    /// Static list reused by relevantEvents and returned by reference rather than copied.
    /// </summary>
    private static List<ChallengeEvent> _relevantEvents = null; 
    /// <summary>
    /// Phase of the first event last chosen by relevantEvents; left unchanged when the chosen list
    /// is empty.
    /// </summary>
    private static ScheduleState _relevantEventState;
    
    // Converts my static class GSChallengeEvent to a ChallengeEvent (which is a schedulable object)
    public static ChallengeEvent FromStatic(string id, GSSchedule schedule)
    {
        // Looks the definition up by id, then round-trips it through JSON so its serialized fields
        // land in a new ChallengeEvent; the schedule is assigned separately afterwards.
        GSChallengeEvent gsChallenge = GSStaticData<GSChallengeEvent>.ByID(id);
        string json = JsonConvert.SerializeObject(gsChallenge);
        ChallengeEvent challenge = JsonConvert.DeserializeObject<ChallengeEvent>(json);
        challenge.schedule = schedule;
        return challenge;
    }

    #region GETTERS
    public static List<ChallengeEvent> pastEvents		                                { get { return GSSchedule.GetPhaseAll<ChallengeEvent>(ScheduleState.PostPhase); } }
    public static List<ChallengeEvent> currentEvents	                                { get { return GSSchedule.GetPhaseAll<ChallengeEvent>(ScheduleState.MainPhase); } }
    public static List<ChallengeEvent> futureEvents	                                    { get { return GSSchedule.GetPhaseAll<ChallengeEvent>(ScheduleState.PrePhase); } }
    /// <summary>
    /// Any running event wins; otherwise whichever is closer in time, the nearest past end or the
    /// nearest future start, supplies the list.
    /// </summary>
    public static List<ChallengeEvent> relevantEvents
    {
        get
        {
            if (_relevantEvents == null) _relevantEvents = new List<ChallengeEvent>();
            
            _relevantEvents.Clear();

            // if we don't already have a relevant event cached that is in the same state as the requested state
            if (_relevantEvents.Count() == 0 || _relevantEvents.First().schedule.state != _relevantEventState)
            {
                // Each phase is read once here, because every getter call queries GSSchedule
                // again.
                List<ChallengeEvent> past = pastEvents, current = currentEvents, future = futureEvents;
				var currentTime = DBTimeHelper.GetCurrentDBDateTime();
                
                // If we're in a current event, show that event
                if (current != null && current.Count() > 0)
                {
                    // Returns every main-phase event, not just one.
                    _relevantEvents.AddRange(current);
                    return _relevantEvents;
                }
                    
                // otherwise choose whether the past or future is more relevant
                double closestPastEnd = double.MaxValue;
                // Both distances start at double.MaxValue, so an empty side can't beat a non-empty
                // one; if both are empty they tie and the past list, possibly null, is returned.
                double closestFutureStart = double.MaxValue;
            
                if (past != null && past.Count() > 0)
                {
                    foreach (var pastEvent in past)
                    { 
                        // Seconds since each past event ended; the smallest means most recently
                        // finished, e.g. ends 3600 and 90000 seconds ago give 3600.
                        closestPastEnd = Math.Min(closestPastEnd, (currentTime - pastEvent.schedule.end).TotalSeconds); 
                    }
                }
            
                if (future != null && future.Count() > 0)
                { 
                    foreach (var futureEvent in future)
                    { 
                       // Seconds until each future event starts; a past end 3600 s ago against a
                       // start 7200 s away picks the past list, and an exact tie also goes to the
                       // past.
                       closestFutureStart = Math.Min(closestFutureStart, (futureEvent.schedule.start - currentTime).TotalSeconds); 
                    }
                }
            
                // If the past is more recent, use those events
                if (closestPastEnd <= closestFutureStart)
                    _relevantEvents = past;
                // otherwise use the future events
                else if (closestFutureStart < closestPastEnd)
                    _relevantEvents = future;
                    
                // The past or future list may be empty, and in that case no state is recorded.
                if (_relevantEvents != null && _relevantEvents.Count() > 0)
                    _relevantEventState = _relevantEvents.First().schedule.state;
            }

            return _relevantEvents;
        } 
    }
    #endregion

    // *** ISchedulable interface implementation ***
    public GSSchedule schedule { get; set; }
    /// <summary>
    /// Explicit ISchedulable members forward to the same-named members on the base type.
    /// </summary>
    string ISchedulable.Title                                                           { get { return Title; } }
    string ISchedulable.Desc                                                            { get { return Desc; } }
    string ISchedulable.MainBackgroundImage                                             { get { return MainBackgroundImage; } }
    string ISchedulable.ActionButtonImage                                               { get { return ActionButtonImage; } }
    string ISchedulable.InfoTooltipID                                                   { get { return InfoTooltipID; } }
    string ISchedulable.RulesTitleText                                                  { get { return RulesTitleText; } }
    string ISchedulable.RulesTooltipHeaderText                                          { get { return RulesTooltipHeaderText; } }
    string ISchedulable.RulesTooltipInfoText                                            { get { return RulesTooltipInfoText; } }

    public bool SeenToday
    {
        get
        {
            // The key joins a fixed prefix with the event id so each event keeps its own time; it
            // defaults to 0 when never marked, which makes the difference huge and the result
            // false.
            var lastSeenTS = BlitzPlayerPrefs.GetInt(Core.Str.Build("ChallengeEventSeen", this.id), 0);
            // A rolling 24-hour window rather than a calendar day: marked at T, a read at T+86399
            // gives true and at T+86400 gives false.
            return DBTimeHelper.GetCurrentDBTimestamp() - lastSeenTS < 3600 * 24;
        }
    }

    public void MarkSeen()
    {
        // Stores the current DB timestamp, cast to int, under the same per-event key that
        // SeenToday reads.
        BlitzPlayerPrefs.SetInt(Core.Str.Build("ChallengeEventSeen", this.id), (int)DBTimeHelper.GetCurrentDBTimestamp());
    }

    public void BadgeClicked()
    {
        // All three phases open the same event menu set up with this event; any other state does
        // nothing.
        switch (schedule.state)
        {
            case ScheduleState.PrePhase:
                VillageManager.Instance.OpenMenu<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, aMenu => { aMenu.Setup(this); });
                break;
            case ScheduleState.MainPhase:
                VillageManager.Instance.OpenMenu<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, aMenu => { aMenu.Setup(this); });
                break;
            case ScheduleState.PostPhase:
                VillageManager.Instance.OpenMenu<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, aMenu => { aMenu.Setup(this); });
                break;
		}
    }
    
    // This checks to see if the event badge should be active
    public bool BadgeVisible()
    {
        return true;
    }

    // This updates any notifications for this event
    public void UpdateNotifications()
    {
        
    }

    /// <summary>
    /// True only when every battle from GetBattles is collected, not merely completed; an event
    /// with no battles counts as complete, and no current user gives false.
    /// </summary>
    public bool IsComplete()
    {
        if (BlitzHelper.currentUser == null)
        {
            return false;
        }
        
		ChallengeEventProgress eventProg = BlitzHelper.currentUser.GetChallengeEventProgress(this.id);
		List<GSChallengeEventBattle> battles = GetBattles();
		
        for (int i = 0; i < battles.Count; i++)
		{
			if (!eventProg.IsCollected(battles[i].id))
				return false;
		}

		return true;
    }
}
