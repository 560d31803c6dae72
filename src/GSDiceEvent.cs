/*
 * Dice events whose items are looked up from GSDiceEventItem by the event ID, plus a DiceEvent
 * runtime form that carries a schedule. FromStatic copies the static row through a JSON round trip
 * and attaches the schedule. The items list is marked JsonIgnore and is looked up again from the
 * ID on each read.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class GSDiceEvent : GSEvent<GSDiceEvent>
{
    [JsonIgnore]
    public List<GSDiceEventItem> items
    {
        get { return GSDiceEventItem.ByDiceEventID(id); }
    }
}

public class DiceEvent : GSDiceEvent, ISchedulable
{
    public GSSchedule schedule { get; set; }

    public static DiceEvent FromStatic(string id, GSSchedule schedule)
    {
        GSDiceEvent staticEvent = GSStaticData<GSDiceEvent>.ByID(id);
        var runtime = JsonConvert.SerializeObject(staticEvent);
        var dynamicEvent = JsonConvert.DeserializeObject<DiceEvent>(runtime);
        dynamicEvent.schedule = schedule;
        return dynamicEvent;
    }

    /// <summary>
    /// The DiceEvent that GSSchedule reports in its main phase.
    /// </summary>
    public static DiceEvent currentEvent
    {
        get { return GSSchedule.GetPhase<DiceEvent>(ScheduleState.MainPhase); }
    }

    public void BadgeClicked()
    {
        return;
    }

    public bool BadgeVisible()
    {
        // The badge is reported visible for every dice event.
        return true;
    }

    public void UpdateNotifications()
    {
    }
    public void MarkSeen()
    {
    }

    /// <summary>
    /// These explicit interface members forward to the same-named members of the base event type.
    /// </summary>
    string ISchedulable.Title
    {
        get { return Title; }
    }
    string ISchedulable.Desc
    {
        get { return Desc; }
    }
    string ISchedulable.MainBackgroundImage
    {
        get { return MainBackgroundImage; }
    }
    string ISchedulable.ActionButtonImage
    {
        get { return ActionButtonImage; }
    }
    string ISchedulable.InfoTooltipID
    {
        get { return InfoTooltipID; }
    }
    string ISchedulable.RulesTitleText
    {
        get { return RulesTitleText; }
    }
    string ISchedulable.RulesTooltipHeaderText
    {
        get { return RulesTooltipHeaderText; }
    }
    string ISchedulable.RulesTooltipInfoText
    {
        get { return RulesTooltipInfoText; }
    }
}
