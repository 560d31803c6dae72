/*
 * Works out which state (pre, main or post) a hero shows from static character event rows keyed by
 * hero class ID, and wraps those rows as scheduled runtime events. CharacterState tries these
 * sources in order: a scheduled CharacterEvent for the row, the phase of the linked parent
 * schedule, whether the hero is in a gacha box sold by current store events, and finally the row's
 * post state. Several static caches are filled on first use and shared across calls: class ID to
 * row, linking ID to schedule, and gacha hero class IDs. HeroStateConverter reads and writes the
 * three state fields as enum names in JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

[System.Serializable]
public class GSCharacterEvent : GSEvent<GSCharacterEvent>
{
    /// <summary>
    /// Parent schedule ID. When it is empty, CharacterState first looks for a scheduled
    /// CharacterEvent made for this row.
    /// </summary>
    [JsonProperty("linkingId")]  private string m_LinkingID = string.Empty;
    [JsonProperty("characterID")]private string m_CharacterID = string.Empty;

    /// <summary>
    /// The three states map to schedule phases: Future and PrePhase use pre, MainPhase uses main,
    /// and PostPhase and Ended use post. The initial values stay when the JSON omits a field.
    /// </summary>
    [JsonProperty("preState"), JsonConverter(typeof(HeroStateConverter))]  public HeroState m_PreState      = HeroState.ComingSoon;
    [JsonProperty("mainState"), JsonConverter(typeof(HeroStateConverter))] public HeroState m_MainState     = HeroState.LimitedTime;
    [JsonProperty("postState"), JsonConverter(typeof(HeroStateConverter))] public HeroState m_PostState     = HeroState.Locked;

    [JsonIgnore]
    public string CharacterID
    {
        get { return m_CharacterID; }
    }

    [JsonIgnore]
    public int ClassID
    {
        get
        {
            // 0 stands in for a character ID that matches no character.
            GSCharacter character = GSCharacter.ByID(m_CharacterID);
            return (character != null) ? character.classID : 0;
        }
    }

    /// <summary>
    /// Maps class ID to event row. It is filled from all rows the first time ByClassId finds it
    /// empty, and filled again on any later call while it is still empty.
    /// </summary>
    private static Dictionary<int, GSCharacterEvent> s_ByClassId = new Dictionary<int, GSCharacterEvent>();
    public static GSCharacterEvent ByClassId(int charactedId)
    {
        // Returns null when static data is not loaded or no row maps to the class ID.
        if (data != null)
        {
            if (s_ByClassId.Count <= 0)
            {
                // Rows whose character is missing are skipped. When two rows share a class ID, the
                // first one enumerated from data keeps the slot.
                foreach (GSCharacterEvent evt in data.Values)
                {
                    GSCharacter character = GSStaticData<GSCharacter>.ByID(evt.m_CharacterID);
                    if (character != null && !s_ByClassId.ContainsKey(character.classID))
                    {
                        s_ByClassId.Add(character.classID, evt);
                    }
                }
            }

            if (s_ByClassId.ContainsKey(charactedId))
            {
                return s_ByClassId[charactedId];
            }
        }

        return null;
    }
    

    /// <summary>
    /// Prefix for the PlayerPrefs key. The status ID is appended, so each ID gets its own flag.
    /// </summary>
    [JsonIgnore] private static string s_StaticID = "GSCharacterStatus_PlayerPrefs_Status_ID_";

    /// <summary>
    /// Maps linking ID to parent schedule once found. A linking ID with no matching schedule is not
    /// stored, so its lookup runs again on every call.
    /// </summary>
    private static Dictionary<string, GSSchedule> s_ParentEvents = new Dictionary<string, GSSchedule>();

    /// <summary>
    /// Class IDs of heroes offered by gacha boxes in the store events that were current when the
    /// list was built. It is built once and reused by every later call.
    /// </summary>
    static private List<int> s_GachaHeros = null;

    /// <summary>
    /// Returns None only when no event row exists for the class ID. Otherwise each step below runs
    /// only while the state is still None, and the row's post state is the last fallback.
    /// </summary>
    static public HeroState CharacterState(int id)
    {
        GSCharacterEvent evt = ByClassId(id);
        HeroState state = HeroState.None;

        if (evt != null )
        {
            // Only rows without a parent link look for their own scheduled instance, and its
            // CurrentState wins when found.
            if ( string.IsNullOrEmpty( evt.m_LinkingID ) )
            {
                CharacterEvent charEvt = GSSchedule.GetSchedulableByItem<CharacterEvent>(evt.id);
                if (charEvt != null)
                {
                    state = charEvt.CurrentState;
                }
            }

            if (state == HeroState.None)
            {
                // This step is also reached for unlinked rows whose own schedule gave no state. In
                // that case the empty linking ID is used as the key.
                if ( !s_ParentEvents.ContainsKey( evt.m_LinkingID ) )
                {
                    var parentEvent = GSSchedule.ByLinkID( evt.m_LinkingID );
                    for (int i = 0; i < parentEvent.Count; i++)
                    {
                        // ByLinkID can return several entries. Only the one whose schedule ID
                        // equals the linking ID is taken.
                        if (Str.Equals(parentEvent[i].schedule.id, evt.m_LinkingID))
                        {
                            s_ParentEvents.Add(evt.m_LinkingID, parentEvent[i].schedule);
                            break;
                        }
                    }
                }

                if (s_ParentEvents.ContainsKey(evt.m_LinkingID))
                {
                    GSSchedule schedule = s_ParentEvents[evt.m_LinkingID];
                    // Schedule states not listed here leave the state at None, so the gacha and
                    // post-state steps still run.
                    switch (schedule.state)
                    {
                        case ScheduleState.Future:
                        case ScheduleState.PrePhase:
                            state = evt.m_PreState;
                            break;

                        case ScheduleState.MainPhase:
                            state = evt.m_MainState;
                            break;

                        case ScheduleState.PostPhase:
                        case ScheduleState.Ended:
                            state = evt.m_PostState;
                            break;
                    }
                }
            }

            if (state == HeroState.None)
            {
                // The gacha hero set is built on first need. Store events, gacha boxes and the
                // item databases must be loaded by the first call.
                if (s_GachaHeros == null)
                {
                    s_GachaHeros = new List<int>();
                    var storeEvents = GSStoreEvent.GetSchedulablesForCurrentDate();
                    var gachaBoxes = new List<GSGachaBox>(storeEvents.Count);
                    for (int i = 0; i < storeEvents.Count; i++)
                    {
                        for (int j = 0; j < storeEvents[i].items.Count; j++)
                        {
                            if (GSGachaBox.IsGachaBox(storeEvents[i].items[j].storeItemID))
                            {
                                // Sloppy way to sort
                                GSGachaBox gachaBox = GSGachaBox.ByStoreItemID(storeEvents[i].items[j].storeItemID);
                                // Inserts each box by ascending tabSortOrder. The loop stops only
                                // at a strictly smaller value, so ties keep arrival order. For
                                // example, boxes arriving with orders 3, 1, 3 end up as 1, 3, 3,
                                // with the two 3s in arrival order.
                                int sort = 0;
                                for (; sort < gachaBoxes.Count; sort++)
                                {
                                    if (gachaBox.tabSortOrder < gachaBoxes[sort].tabSortOrder)
                                    {
                                        break;
                                    }
                                }

                                gachaBoxes.Insert(sort, gachaBox);
                            }
                        }
                    }

                    for (int i = 0; i < gachaBoxes.Count; i++)
                    {
                        List<GSGachaList> gachaListItems = GSGachaList.ByGachaBoxID(gachaBoxes[i].id);
                        for (int j = 0; j < gachaListItems.Count; j++)
                        {
                            var flatPack = DB.CraftingDB.FlattenItemQC(gachaListItems[j].ItemID);
                            GSItem item = DB.ItemDB.GetItem(gachaListItems[j].ItemID);

                            int printSize = 1;
                            // A list entry that flattens to exactly one item is replaced by that
                            // item, so a pack holding a single hero counts as that hero.
                            if (flatPack.Count == 1)
                            {
                                item = flatPack[0].item;
                                printSize = flatPack[0].minQuantity;
                            }

                            // Only hero items are treated as heroes; the first
                            // attribute's val1 is read as the hero class ID.
                            if (item.category == (int)ItemCategory.Hero)
                            {
                                List<GSItemAttributes> attribs = DB.ItemDB.GetItemAttributes(item.ID);
                                GSCharacter character = (attribs.Count != 0) ? GSCharacter.ByClassID(attribs[0].val1): null;
                                // Duplicates are skipped, so each class ID is listed once.
                                if (character != null && !s_GachaHeros.Contains( character.classID ))
                                {
                                    s_GachaHeros.Add(character.classID);
                                }
                            }
                        }
                    }
                }

                // A hero sold in a current gacha box is given its main state.
                if (s_GachaHeros.Contains(evt.ClassID))
                {
                    state = evt.m_MainState;
                }
            }

            if (state == HeroState.None)
            {
                // A row with no scheduled state, no parent phase and no gacha listing shows its
                // post state.
                state = evt.m_PostState;
            }
        }

        return state;
    }

    static public bool HasPlayerSeenThisStatus(string id)
    {
        // Any nonzero stored value counts as seen. A missing key reads as 0.
        int hasSeen = PlayerPrefs.GetInt(s_StaticID + id, 0);
        if (hasSeen != 0) { return true;  }

        return false;
    }

    static public void PlayerHasSeenStatus(string id)
    {
        PlayerPrefs.SetInt(s_StaticID + id, 1);
    }
}

public class CharacterEvent : GSCharacterEvent, ISchedulable
{
    public GSSchedule schedule { get; set; }

    /// <summary>
    /// The CharacterEvent that GSSchedule reports in its main phase.
    /// </summary>
    public static CharacterEvent currentEvent
    {
        get { return GSSchedule.GetPhase<CharacterEvent>(ScheduleState.MainPhase); }
    }

    /// <summary>
    /// Copies the static row into a CharacterEvent through a JSON round trip. Serialized fields,
    /// including the private linking and character IDs, are copied; JsonIgnore members are not. The
    /// schedule must be set before CurrentState is read, because CurrentState reads schedule.state.
    /// A hero alert is raised when the state is New or LimitedTime and the row's status has not
    /// been marked seen.
    /// </summary>
    public static CharacterEvent FromStatic(string id, GSSchedule schedule)
    {
        GSCharacterEvent staticEvent = GSStaticData<GSCharacterEvent>.ByID(id);
        var runtime = JsonConvert.SerializeObject(staticEvent);
        var dynamicEvent = JsonConvert.DeserializeObject<CharacterEvent>(runtime);
        dynamicEvent.schedule = schedule;

        if (dynamicEvent.CurrentState == HeroState.New ||
            dynamicEvent.CurrentState == HeroState.LimitedTime)
        {
            if (!GSCharacterEvent.HasPlayerSeenThisStatus(staticEvent.id))
            {
                AlertManager.Notify(SubMenu_NewHeroes.s_STATICNOTIFICATIONINT, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
            }
        }

        return dynamicEvent;
    }

    public bool SeenToday
    {
        get
        {
            // The stored value is the timestamp written by MarkSeen, or 0 if never marked. 86400
            // is one day when timestamps count seconds. For example, a stored 1000 and a current
            // 87000 differ by 86000, which is under the limit, so the result is true.
            int lastTimetapped = BlitzPlayerPrefs.GetInt("CharacterEventSeen" + id, 0);

            long currentTimestamp = DBTimeHelper.GetCurrentDBTimestamp();
            return ((currentTimestamp - lastTimetapped) < 86400L);
        }
    }

    public void MarkSeen()
    {
        // Stores the current timestamp, cast to int, under a key built from the event ID.
        BlitzPlayerPrefs.SetInt("CharacterEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());
    }

    public void BadgeClicked()
    {
        return;
    }

    public bool BadgeVisible()
    {
        return false;
    }

    public void UpdateNotifications()
    {
    }

    public HeroState CurrentState
    {
        get
        {
            // Locked is the result for schedule states not listed below. The other cases use the
            // same phase mapping as the parent-schedule step in CharacterState.
            HeroState state = HeroState.Locked;
            switch(schedule.state)
            {
                case ScheduleState.Future:
                case ScheduleState.PrePhase:
                    state = m_PreState;
                break;

                case ScheduleState.MainPhase:
                    state = m_MainState;
                break;

                case ScheduleState.PostPhase:
                case ScheduleState.Ended:
                    state = m_PostState;
                break;
            }

            return state;
        }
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

public class HeroStateConverter : JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        return (objectType == typeof(HeroState));
    }

    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        try
        {
            // Enum.Parse accepts a member name or a numeric string. A null token value or an
            // unknown name throws and is handled by the catch.
            return (HeroState)System.Enum.Parse(typeof(HeroState), reader.Value.ToString());
        }
        catch
        {
            Debug.LogWarningFormat("Unable to convert HeroState {0} while deserializing GSCharacterEvent", reader.Value);
        }

        // Invalid is returned for any value that failed to parse.
        return HeroState.Invalid;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        try 
        {
            // A value that is not a HeroState fails the cast and is written as an empty string,
            // which reads back as Invalid.
            HeroState _resoureType = (HeroState)value;
            writer.WriteValue(_resoureType.ToString());
        }
        catch
        {
            writer.WriteValue(string.Empty);
        }
    }
}
