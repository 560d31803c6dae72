/*
 * Fetches personal event schedules from the server when the player meets certain in-game
 * conditions. One instance is created at load and kept across scenes. Once the village is ready,
 * it subscribes to battle-over, new-unit and purchase events. When a trigger matches a personal
 * event definition, it requests that event's schedule and merges the returned entries into the
 * GSSchedule static data. Only one request runs at a time, and triggers that arrive during a
 * request are dropped.
 */
using System.Collections;
using ServerObjects;
using UnityEngine;
using WaitUntil = UnityEngine.WaitUntil;

public class PersonalEventManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake, which runs inside the GameObject constructor in Initialize, so it is already
    /// assigned before the GetComponent line.
    /// </summary>
    public static PersonalEventManager Instance { get; private set; }

    bool m_GettingEvents;

    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        // Skips creation if an instance already exists, for example one placed in a scene.
        if(Instance == null)
        {
            GameObject eventManager = new GameObject("PersonalEventManager", typeof(PersonalEventManager));
            DontDestroyOnLoad(eventManager);
            Instance = eventManager.GetComponent<PersonalEventManager>();
        }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        // Unhooks all three handlers so the static events hold no reference to a destroyed
        // component.
        BattleManager.onBattleOver -= OnBattleOver;
        UnitManager.OnNewUnitsAdded -= OnNewUnitsAdded;
        ShopPurchaseManager.OnPurchase -= OnPurchase;
    }

    IEnumerator Start()
    {
        yield return new WaitUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady());
        // Each handler is removed before being added, so it is never subscribed twice.
        BattleManager.onBattleOver -= OnBattleOver;
        BattleManager.onBattleOver += OnBattleOver;
        UnitManager.OnNewUnitsAdded -= OnNewUnitsAdded;
        UnitManager.OnNewUnitsAdded += OnNewUnitsAdded;
        ShopPurchaseManager.OnPurchase -= OnPurchase;
        ShopPurchaseManager.OnPurchase += OnPurchase;
    }

    void OnBattleOver(bool playerWin, System.Collections.Generic.List<BattleCharacter> usedHeroes, System.Collections.Generic.List<BattleCharacter> defeatedEnemies)
    {
        DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByID(BattleInitData.GetBattleID());
        if(battle == null)
        {
            return;
        }
        GSPersonalEvent[] events = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.CompleteBattle);
        for(int i = 0; i < events.Length; i++)
        {
            // Only the first definition whose key matches the battle's win key triggers a fetch.
            if(battle.winKey == events[i].KeyID)
            {
                // The battle trigger waits until the battle UI has its own server response before
                // the schedule request goes out.
                GetPersonalEvents(events[i], () => BattleUIManager.Instance() != null && BattleUIManager.Instance().BattleOverResponseReceived);
                break;
            }
        }
    }

    void OnNewUnitsAdded(Character[] newUnits, string source)
    {
        if(newUnits == null)
        {
            return;
        }
        GSPersonalEvent[] events = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.CollectHero);
        for(int i = 0; i < events.Length; i++)
        {
            for(int j = 0; j < newUnits.Length; j++)
            {
                // The break leaves only the inner loop, so several definitions can match. The
                // m_GettingEvents guard still lets only the first of them start a request.
                if(events[i].ClassID == newUnits[j].classID)
                {
                    GetPersonalEvents(events[i], null);
                    break;
                }
            }
        }
    }

    void OnPurchase(GSStoreItems item)
    {
        if(item == null)
        {
            return;
        }
        GSPersonalEvent[] events = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.PurchasePack);
        for(int i = 0; i < events.Length; i++)
        {
            if(events[i].CraftingID == item.craftingID)
            {
                GetPersonalEvents(events[i], null);
                break;
            }
        }
    }

    void GetPersonalEvents(GSPersonalEvent eventData, System.Func<bool> waitFunction)
    {
        // While a request is pending, new triggers return here without being queued.
        if(m_GettingEvents)
        {
            return;
        }
        m_GettingEvents = true;
        StartCoroutine(GetPersonalEventsCoroutine(eventData, waitFunction));
    }

    IEnumerator GetPersonalEventsCoroutine(GSPersonalEvent eventData, System.Func<bool> waitFunction)
    {
        if(waitFunction != null)
        {
            yield return new WaitUntil(waitFunction);
        }
        ServerManager.Instance.SendMSG_GetPersonalEventSchedule(eventData.id, (ServerObj_Response response) =>
        {
            // Cleared whenever a response arrives, whether or not it succeeded, so the next
            // trigger can fetch again.
            m_GettingEvents = false;
            if(response != null && response.success && response.personalEventSchedule != null)
            {
                foreach(System.Collections.Generic.KeyValuePair<string, GSSchedule> kv in response.personalEventSchedule)
                {
                    // Adds each returned schedule by key, overwriting any entry with the same key.
                    GSStaticData<GSSchedule>.data[kv.Key] = kv.Value;
                }
            }
        });
    }
}
