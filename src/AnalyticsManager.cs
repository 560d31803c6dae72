/*
 * Collects gameplay, economy, purchase and performance events as tracking events. Each event is
 * forwarded at once to the Analytics singleton and also kept in a bounded queue, which is saved as
 * JSON under the persistent data path. Awake restores the queue, drop counter and offline minutes
 * from disk, subscribes handlers to the other managers' static events and starts the SendBatch
 * coroutine; OnDestroy removes the same handlers. Every handler and public Do method builds a
 * TrackingEvent and passes it to AddEvent. SendBatch wakes every ten real seconds: while logged in
 * it prepares and clears the queue, otherwise it accumulates offline time. Update separately
 * samples frame times and emits a performance report once per 600-second window.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Purchasing;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
    /// <summary>
    /// Shape of tracking_queue.dat: the pending queue together with the drop counter and
    /// accumulated offline minutes, so a restart restores both the events and the figures
    /// PrepareWithSession reports for discarded data.
    /// </summary>
    [Serializable]
    private class QueueWrapper
    {
        public double offlineMinutes;
        public int dropCounter;
        public Queue<TrackingEventData> Queue;
    }
	/// <summary>
	/// Gates Log output only; events are queued and forwarded whether or not it is set.
	/// </summary>
	public static bool loggingEnabled = false;

	/// <summary>
	/// Not assigned in this class; Update copies whatever it holds into the FPS extreme areas, so
	/// it should name the current screen while frames there are sampled.
	/// </summary>
	public string area;

    //	Maximum number of elements for the queue.
    private int TRACKING_QUEUE_SIZE = 1000;

    //	How often the application tries to flush the queue
    private float TRACKING_QUEUE_FLUSH_INTERVAL = 10;

    /// <summary>
    /// Minimum seconds between ordinary saves in CheckAndSave; a forced save ignores it.
    /// </summary>
    private float TRACKING_QUEUE_SAVE_INTERVAL = 5;
	/// <summary>
	/// Wall-clock time of the last write of tracking_queue.dat, compared against the save interval.
	/// </summary>
	private DateTime m_lastSaved;
    /// <summary>
    /// Null while no flush has been skipped since the last drain; otherwise the time of the most
    /// recent skipped flush, from which live offline minutes are measured.
    /// </summary>
    private DateTime? m_lastFail;

	/// <summary>
	/// Dirty flag set by AddEvent and SendBatch and cleared by Save; CheckAndSave writes nothing
	/// while it is false.
	/// </summary>
	private bool m_queueChanged;

    //	This object stores the batch of tracking events to be sent
    private Queue<TrackingEventData> m_batch =
        new Queue<TrackingEventData>();
    /// <summary>
    /// Counts events pushed out of the front of the queue by the size limit; reported as
    /// events_dropped and reset to zero when the queue is drained.
    /// </summary>
    private int m_dropCounter;
    /// <summary>
    /// Offline minutes summed over earlier skipped flushes; the span since m_lastFail is added on
    /// top when the discard summary is built.
    /// </summary>
    private double m_offlineMinutes;

    /// <summary>
    /// Read only by the batch log line in SendBatch; while it is null that log is skipped.
    /// </summary>
    private string m_url;

    /// <summary>
    /// Real seconds between saves of the frame-time samples and the performance countdown.
    /// </summary>
    private float performanceTimeSaveInterval = 10f;
    /// <summary>
    /// Length of one performance window in unscaled seconds; the countdown restarts from this value
    /// after each report.
    /// </summary>
    private float performanceEventInterval = 600f;
    /// <summary>
    /// Frame-time extremes of the current window start at the opposite float limits, so the first
    /// sampled frame sets both.
    /// </summary>
    private float lowestDelta = float.MaxValue;
    private float highestDelta = float.MinValue;
    /// <summary>
    /// realtimeSinceStartup value at which the next periodic save is due.
    /// </summary>
    private float nextPerformanceTimeSave;
    /// <summary>
    /// Seconds left in the current performance window; restored from PlayerPrefs, so one window can
    /// span several runs of the app.
    /// </summary>
    private float performanceEventTimeLeft;
    /// <summary>
    /// Value of area when the shortest frame of the window, and so the highest FPS, was seen.
    /// </summary>
    private string highestFPSArea;
    /// <summary>
    /// Value of area when the longest frame of the window, and so the lowest FPS, was seen.
    /// </summary>
    private string lowestFPSArea;
    /// <summary>
    /// Every unscaled frame time of the current window; saved to deltaTimes.dat so Min, Max and
    /// Average also cover frames from before a restart.
    /// </summary>
    private List<float> deltaTimes;

	/// <summary>
	/// Builds the path from the persistent data path and the file name, then deserializes the
	/// file's JSON. A missing file or any read or parse exception yields default(T), which is null
	/// for the reference types loaded here, so callers fall back to fresh state.
	/// </summary>
	public T LoadPersistent<T>(string filename)
	{
		string path = Application.persistentDataPath + Path.DirectorySeparatorChar + filename;
		FileInfo fileInfo = new FileInfo(path);
		if (fileInfo == null || !fileInfo.Exists)
			return default(T);
		try
		{
			return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
		}
		catch (Exception)
		{
			return default(T);
		}
	}

	/// <summary>
	/// Writes data as JSON to the same path LoadPersistent reads, replacing the file. Null data
	/// writes nothing and leaves the previous file in place; exceptions from the write are not
	/// caught here.
	/// </summary>
	public void SavePersistent<T>(string filename, T data)
	{
		if (data == null)
			return;
		File.WriteAllText(Application.persistentDataPath + Path.DirectorySeparatorChar + filename, JsonConvert.SerializeObject(data));
	}

	/// <summary>
	/// The stored URL is read only by the log line in SendBatch.
	/// </summary>
	public void SetUrl(string url)
	{
		m_url = url;
	}

	/// <summary>
	/// Order matters: the saved queue and counters are restored before SendBatch starts at the end,
	/// because StartCoroutine runs the coroutine's first pass immediately and that pass reads the
	/// queue.
	/// </summary>
	public void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		// When the file is absent or unreadable the field initializers stay: an empty queue and
		// zero counters.
		QueueWrapper loadedQueue = LoadPersistent<QueueWrapper>("tracking_queue.dat");
		if (loadedQueue != null)
		{
			m_offlineMinutes = loadedQueue.offlineMinutes;
			m_dropCounter = loadedQueue.dropCounter;
			m_batch = loadedQueue.Queue;
		}
		// The save interval is counted from startup, and the dirty flag starts clear because the
		// loaded queue already matches the file.
		m_lastSaved = DateTime.Now;
		m_queueChanged = false;

		// The countdown resumes from the value the last run saved, or a full 600-second window on
		// first run.
		performanceEventTimeLeft = PlayerPrefs.GetFloat("AnalyticsPerformanceEventTimeLeft", performanceEventInterval);
		nextPerformanceTimeSave = Time.realtimeSinceStartup + performanceTimeSaveInterval;

		// deltaTimes must exist before the first Update, which adds to it every frame.
		List<float> loadedDeltas = LoadPersistent<List<float>>("deltaTimes.dat");
		if (loadedDeltas != null)
			deltaTimes = loadedDeltas;
		else
			deltaTimes = new List<float>();

		// Each subscription here has a matching removal in OnDestroy, so a handler added to this
		// list must be added to that one as well.
		Analytics.OnUpdateCommonData += AddCommonData;
		CurrencyManager.OnCurrencyUpdate += CurrencyChanged;
		StaminaManager.OnStaminaUpdate += StaminaChanged;
		QuickLootStaminaManager.OnQuickLootStaminaUpdate += QuickLootStaminaChanged;
		ItemManager.OnItemsUpdate += ItemsUpdated;
		UnitManager.OnUnitsUpdate += UnitsUpdated;
		UnitManager.OnNewUnitsAdded += NewUnitsAdded;
		UnitManager.OnUnitLevelUp += UnitLevelUp;
		UnitManager.OnUnitRankUp += UnitRankUp;
		UnitManager.OnUnitAwakenUp += UnitAwakenUp;
		PetManager.OnAnyUpdate += PetsUpdated;
		PetManager.OnNewPetAdded += PetAdded;
		PetManager.OnPetEquipped += PetEquipped;
		PetManager.OnPetUpgraded += PetUpgraded;
		PetManager.OnPetSold += PetSold;
		MailManager.onMailUpdated += MailUpdated;
		QuestManager.onQuestsUpdated += GoalsUpdated;
		StartCoroutine(SendBatch());
	}

	/// <summary>
	/// Runs when Analytics raises OnUpdateCommonData and refreshes the common metrics and
	/// attributes held by that singleton. User-dependent values are set only while a current user
	/// exists; quality, device, platform, client version and GPU values are set on every call.
	/// </summary>
	public void AddCommonData()
	{
		if (BlitzHelper.currentUser != null)
		{
			var beginning = DBTimeHelper.GetCurrentDBDateTime();
			// creationTimestamp is treated as Unix seconds from the epoch. The gap to server time
			// is floored to whole days, so an account created 36 hours ago reports 1.
			var creationTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
			Singleton<Analytics>.Instance.UpdateCommonMetric("days_since_install", Mathf.FloorToInt((float) (beginning - creationTime).TotalDays));
			Singleton<Analytics>.Instance.UpdateCommonAttribute("user_id", BlitzHelper.currentUser.ID);
			// Guild IDs of zero or below are reported as "-1", so a user without a guild is
			// distinct from any real guild ID.
			Singleton<Analytics>.Instance.UpdateCommonAttribute("guild_id", (BlitzHelper.currentUser.guildId <= 0 ? -1 : BlitzHelper.currentUser.guildId).ToString());
			Singleton<Analytics>.Instance.UpdateCommonMetric("pvp_trophy_balance", BlitzHelper.currentUser.pvpTrophies);
			var brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
			if (brawl != null)
			{
				Singleton<Analytics>.Instance.UpdateCommonMetric("pvp_league", brawl.tier);
				// League rank is reported only when the current user appears among the brawl's
				// users; the tier alone is sent otherwise.
				var brawlUser = brawl.users.FirstOrDefault((x) => x.userID == BlitzHelper.currentUser.ID);
				if (brawlUser != null)
					Singleton<Analytics>.Instance.UpdateCommonMetric("pvp_league_rank", brawlUser.rank);
			}
			Singleton<Analytics>.Instance.UpdateCommonAttribute("ab_test", BlitzPlayerPrefs.GetString("abTest"));
			Singleton<Analytics>.Instance.UpdateCommonMetric("crown_balance", BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.crowns]);
			Singleton<Analytics>.Instance.UpdateCommonMetric("coin_balance", BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins]);
			Singleton<Analytics>.Instance.UpdateCommonMetric("quick_loot_token_balance", Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina());
			Singleton<Analytics>.Instance.UpdateCommonMetric("energy_balance", Singleton<StaminaManager>.Instance.GetStamina());
			if (Singleton<AppsFlyerManager>.Instance.conversionData != null)
			{
				if (Singleton<AppsFlyerManager>.Instance.conversionData.campaign != null)
					Singleton<Analytics>.Instance.UpdateCommonAttribute("appsflyer_campaign", Singleton<AppsFlyerManager>.Instance.conversionData.campaign);
				if (Singleton<AppsFlyerManager>.Instance.conversionData.media_source != null)
					Singleton<Analytics>.Instance.UpdateCommonAttribute("appsflyer_media_source", Singleton<AppsFlyerManager>.Instance.conversionData.media_source);
			}
			// A key counts as held only when it is present with a value above zero. This test is
			// used for battle win keys, the analytics counters and the tutorial flag.
			Func<int, bool> hasKey = (int x) => BlitzHelper.currentUser.keys.ContainsKey(x) && BlitzHelper.currentUser.keys[x] > 0;
			var battles = DB.BattleDB.GetAllBattles().Values.ToList();
			// Only battle IDs below 2000 count, split by difficulty 0, 1 and 2. For each
			// difficulty the highest ID whose win key is held is reported, or 0 when none is; wins
			// of difficulty-0 battles 5 and 12 give max_pve_easy 12.
			var easyBattles = battles.Where(x => x.ID < 2000 && x.difficulty == 0 && hasKey(x.winKey));
			var hardBattles = battles.Where(x => x.ID < 2000 && x.difficulty == 1 && hasKey(x.winKey));
			var dangerBattles = battles.Where(x => x.ID < 2000 && x.difficulty == 2 && hasKey(x.winKey));
			Singleton<Analytics>.Instance.UpdateCommonAttribute("max_pve_easy", easyBattles != null && easyBattles.Count() > 0 ? easyBattles.Max(x => x.ID) : 0);
			Singleton<Analytics>.Instance.UpdateCommonAttribute("max_pve_hard", hardBattles != null && hardBattles.Count() > 0 ? hardBattles.Max(x => x.ID) : 0);
			Singleton<Analytics>.Instance.UpdateCommonAttribute("max_pve_doom", dangerBattles != null && dangerBattles.Count() > 0 ? dangerBattles.Max(x => x.ID) : 0);
			// Each counter name is turned into a key ID through the property "analytics user key "
			// plus the name. These are the keys that CurrencyChanged, DoSessionStart, DoBattleEnd
			// and PurchaseMade increment on the server. A missing or non-positive key reports 0.
			foreach (var analyticsKey in new List<string>() { "total_crowns_spent", "total_coins_spent", "pve_played", "pvp_played", "pve_won", "pvp_won", "num_sessions", "total_usd_spent" })
			{
				var keyID = GSProperties.ByIdAsInt("analytics user key " + analyticsKey);
				if (hasKey(keyID))
					Singleton<Analytics>.Instance.UpdateCommonMetric(analyticsKey, BlitzHelper.currentUser.keys[keyID]);
				else
					Singleton<Analytics>.Instance.UpdateCommonMetric(analyticsKey, 0);
			}
			Singleton<Analytics>.Instance.UpdateCommonMetric("user_level", BlitzHelper.currentUser.GetLevel());
			Singleton<Analytics>.Instance.UpdateCommonMetric("tutorial_completed", hasKey(IntroTutorialManager.KEY_TUTORIAL_END_1));
		}
		// Quality, device, platform, client version and GPU values are refreshed on every call,
		// including before any user has loaded.
		Singleton<Analytics>.Instance.UpdateCommonMetric("quality_level", QualitySettings.GetQualityLevel());
		Singleton<Analytics>.Instance.UpdateCommonAttribute("model", SystemInfo.deviceModel);
		Singleton<Analytics>.Instance.UpdateCommonAttribute("platform", GetPlatform());
		Singleton<Analytics>.Instance.UpdateCommonAttribute("platform_version", SystemInfo.operatingSystem);
		Singleton<Analytics>.Instance.UpdateCommonAttribute("client_version", Application.version);
		Singleton<Analytics>.Instance.UpdateCommonAttribute("gpu", SystemInfo.graphicsDeviceName);
		// The social platform ID is added only after authentication has completed.
		if (SocialManager.Instance.authenticationDone)
		{
			Singleton<Analytics>.Instance.UpdateCommonAttribute("social_platform_id", SocialManager.Instance.PlatformID());
		}
	}

	/// <summary>
	/// Unsubscribes every handler Awake added, because the static events would otherwise keep this
	/// instance referenced and keep invoking it after destruction. The base singleton cleanup then
	/// runs.
	/// </summary>
	protected override void OnDestroy()
	{
		Analytics.OnUpdateCommonData -= AddCommonData;
		CurrencyManager.OnCurrencyUpdate -= CurrencyChanged;
		StaminaManager.OnStaminaUpdate -= StaminaChanged;
		QuickLootStaminaManager.OnQuickLootStaminaUpdate -= QuickLootStaminaChanged;
		ItemManager.OnItemsUpdate -= ItemsUpdated;
		UnitManager.OnUnitsUpdate -= UnitsUpdated;
		UnitManager.OnNewUnitsAdded -= NewUnitsAdded;
		UnitManager.OnUnitLevelUp -= UnitLevelUp;
		UnitManager.OnUnitRankUp -= UnitRankUp;
		UnitManager.OnUnitAwakenUp -= UnitAwakenUp;
		PetManager.OnAnyUpdate -= PetsUpdated;
		PetManager.OnNewPetAdded -= PetAdded;
		PetManager.OnPetEquipped -= PetEquipped;
		PetManager.OnPetUpgraded -= PetUpgraded;
		PetManager.OnPetSold -= PetSold;
		MailManager.onMailUpdated -= MailUpdated;
		QuestManager.onQuestsUpdated -= GoalsUpdated;
		base.OnDestroy();
	}

	void Update()
	{
		// Unscaled time keeps pauses and timeScale changes from distorting the FPS figures.
		float delta = Time.unscaledDeltaTime;
		deltaTimes.Add(delta);
		// The longest frame means the lowest FPS, so the area at a new maximum becomes
		// lowestFPSArea; the shortest frame likewise sets highestFPSArea.
		if (delta > highestDelta)
		{
			highestDelta = delta;
			lowestFPSArea = area;
		}
		if (delta < lowestDelta)
		{
			lowestDelta = delta;
			highestFPSArea = area;
		}
		// The countdown also uses unscaled time, so it keeps running while timeScale is zero.
		performanceEventTimeLeft -= Time.unscaledDeltaTime;
		if (performanceEventTimeLeft <= 0)
		{
			performanceEventTimeLeft = performanceEventInterval;
			// FPS is the reciprocal of frame time, with the time floored at 0.00001 s to avoid
			// dividing by zero. A shortest frame of 0.02 s gives 50 highest FPS, and a longest
			// frame of 0.1 s gives 10 lowest FPS. The list always holds at least this frame's
			// sample here, so Min, Max and Average never see an empty list.
			float highestFPS = 1f / Mathf.Max(deltaTimes.Min(), 0.00001f);
			float lowestFPS = 1f / Mathf.Max(deltaTimes.Max(), 0.00001f);
			float averageFPS = 1f / Mathf.Max(deltaTimes.Average(), 0.00001f);
			DoPerformance(highestFPS, highestFPSArea, averageFPS, lowestFPS, lowestFPSArea);
			// Starts a new window: samples and extremes reset, and the fresh countdown and empty
			// sample list are saved at once, so a restart cannot report the finished window again.
			deltaTimes.Clear();
			highestDelta = float.MinValue;
			lowestDelta = float.MaxValue;
			PlayerPrefs.SetFloat("AnalyticsPerformanceEventTimeLeft", performanceEventTimeLeft);
			nextPerformanceTimeSave = Time.realtimeSinceStartup + performanceTimeSaveInterval;
			SavePersistent("deltaTimes.dat", deltaTimes);
		}
		// Periodic save every 10 real seconds, so after an abrupt exit the window resumes with at
		// most that much of its countdown and samples missing.
		if (Time.realtimeSinceStartup >= nextPerformanceTimeSave)
		{
			PlayerPrefs.SetFloat("AnalyticsPerformanceEventTimeLeft", performanceEventTimeLeft);
			nextPerformanceTimeSave = Time.realtimeSinceStartup + performanceTimeSaveInterval;
			SavePersistent("deltaTimes.dat", deltaTimes);
		}
	}

	/// <summary>
	/// Positive changes are reported as earned and negative ones as spent. The size goes in the
	/// earned or spent field and the signed value in *_changed, so crownChange -50 gives
	/// crowns_spent 50 and crowns_changed -50. Spending also adds its size to the server's
	/// total-spent key. A currency whose change is zero adds no fields of its own, but both current
	/// balances are always included.
	/// </summary>
	void CurrencyChanged(long crownChange, long coinChange, string source)
	{
		var trackingEvent = new TrackingEvent("currency_updated");
		trackingEvent.Payload["source"] = source;
		if (crownChange != 0)
		{
			trackingEvent.Payload["crowns_" + (crownChange >= 0 ? "earned" : "spent")] = Mathf.Abs((float)crownChange);
			trackingEvent.Payload["crowns_changed"] = crownChange;
			if (crownChange < 0)
				ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key total_crowns_spent"), Mathf.Abs((int)crownChange));
		}
		if (coinChange != 0)
		{
			trackingEvent.Payload["coins_" + (coinChange >= 0 ? "earned" : "spent")] = Mathf.Abs((float)coinChange);
			trackingEvent.Payload["coins_changed"] = coinChange;
			if (coinChange < 0)
				ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key total_coins_spent"), Mathf.Abs((int)coinChange));
		}
		trackingEvent.Payload["balance_coins"] = CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins);
		trackingEvent.Payload["balance_crowns"] = CurrencyManager.getCurrency(CurrencyManager.CurrencyType.crowns);
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Reconciles stamina changes that arrived without an event. The last reported amount is kept
	/// in PlayerPrefs, and any gap between it and before is reported first, as regeneration if
	/// stamina grew or unknown if it shrank. Saved 10, before 14 and after 9 with source "battle"
	/// give a +4 regeneration event, then a -5 battle event, and 9 is saved. With nothing saved
	/// yet, maximum stamina is the baseline.
	/// </summary>
	void StaminaChanged(float before, float after, string source)
	{
		float lastKnownAmount = PlayerPrefs.HasKey("AnalyticsLastStamina") ? PlayerPrefs.GetFloat("AnalyticsLastStamina") : Singleton<StaminaManager>.Instance.GetStaminaMax();
		float changeSincePlayerPrefs = before - lastKnownAmount;
		if (changeSincePlayerPrefs > 0)
			StaminaChangeTracking("energy", changeSincePlayerPrefs, before, "regeneration");
		else
			if (changeSincePlayerPrefs < 0)
				StaminaChangeTracking("energy", changeSincePlayerPrefs, before, "unknown");
		// Saved before the main event, so the next call measures drift from this call's after
		// value.
		PlayerPrefs.SetFloat("AnalyticsLastStamina", after);
		StaminaChangeTracking("energy", after - before, after, source);
	}

	/// <summary>
	/// Same reconciliation as StaminaChanged, with its own PlayerPrefs key and the quickLootEnergy
	/// prefix. With nothing saved yet, the baseline is read from StaminaManager's maximum.
	/// </summary>
	void QuickLootStaminaChanged(float before, float after, string source)
	{
		float lastKnownAmount = PlayerPrefs.HasKey("AnalyticsLastQuickLootStamina") ? PlayerPrefs.GetFloat("AnalyticsLastQuickLootStamina") : Singleton<StaminaManager>.Instance.GetStaminaMax();
		float changeSincePlayerPrefs = before - lastKnownAmount;
		if (changeSincePlayerPrefs > 0)
			StaminaChangeTracking("quickLootEnergy", changeSincePlayerPrefs, before, "regeneration");
		else
			if (changeSincePlayerPrefs < 0)
				StaminaChangeTracking("quickLootEnergy", changeSincePlayerPrefs, before, "unknown");
		PlayerPrefs.SetFloat("AnalyticsLastQuickLootStamina", after);
		StaminaChangeTracking("quickLootEnergy", after - before, after, source);
	}

	/// <summary>
	/// Shared by both stamina kinds; every event is named currency_updated and uses fields built
	/// from the key. Key "energy" with change -5 gives energy_spent 5, energy_changed -5, and the
	/// current amount as energy_balance.
	/// </summary>
	void StaminaChangeTracking(string key, float change, float current, string source)
	{
		var trackingEvent = new TrackingEvent("currency_updated");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload[key + "_" + (change >= 0 ? "earned" : "spent")] = Mathf.Abs(change);
		trackingEvent.Payload[key + "_changed"] = change;
		trackingEvent.Payload[key + "_balance"] = current;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Each entry maps an item ID to a signed quantity change. Each item is routed by category to
	/// its own event, and items listed in the analytic items table also get an
	/// event_currency_updated event. After the loop a currency_updated event carrying only the
	/// source is queued. Null or empty input queues nothing.
	/// </summary>
	void ItemsUpdated(Dictionary<int, int> newItems, string source)
	{
		if (newItems != null && newItems.Count > 0)
		{
			var trackingEvent = new TrackingEvent("currency_updated");
			trackingEvent.Payload["source"] = source;
			foreach (var kvp in newItems)
			{
				var item = DB.ItemDB.GetItem(kvp.Key);
				// IDs unknown to the item DB skip the category events but can still match the
				// analytic items table below.
				if (item != null)
				{
					switch (item.category)
					{
						case (int)ItemCategory.Key:
							KeysUpdated(item, kvp.Value, source);
						break;
						case (int)ItemCategory.Xp:
							SkillGemsUpdated(item, kvp.Value, source);
						break;
						case (int)ItemCategory.staminaItem:
							PotionsUpdated(item, kvp.Value, source);
						break;
						case (int)ItemCategory.HeroPiece:
							HeroPiecesUpdated(item, kvp.Value, source);
						break;
						default:
						break;
					}
				}
				// The table is keyed by the item ID as a string, and the entry is then found by
				// its id field, so each key must equal its entry's id.
				if (GSStaticData<GSAnalyticItems>.data.Keys.Contains(kvp.Key.ToString()))
				{
					GSAnalyticItems analyticsItem = GSStaticData<GSAnalyticItems>.data.FirstOrDefault(x => x.Value.id == kvp.Key.ToString()).Value;
					EventItemsUpdated(kvp, analyticsItem, source);
				}
			}
			AddEvent(trackingEvent);
		}
	}

	/// <summary>
	/// Queues one new_hero_obtained event per character. The three flags depend only on the source
	/// string, and exactly one is true: "summon" marks gacha, "store" marks purchase, and any other
	/// source marks reward.
	/// </summary>
	void NewUnitsAdded(Character[] chars, string source)
	{
		if (chars == null || chars.Length == 0)
			return;
		foreach (var unit in chars)
		{
			var trackingEvent = new TrackingEvent("new_hero_obtained");
			trackingEvent.Payload["source"] = source;
			trackingEvent.Payload["hero_id"] = unit.id;
			trackingEvent.Payload["hero_name"] = unit.id;
			trackingEvent.Payload["hero_rarity"] = unit.rarityName;
			trackingEvent.Payload["hero_affinity"] = unit.affinity;
			trackingEvent.Payload["hero_race"] = unit.race;
			trackingEvent.Payload["was_gacha"] = source == "summon";
			trackingEvent.Payload["was_purchase"] = source == "store";
			trackingEvent.Payload["was_reward"] = source != "summon" && source != "store";
			AddEvent(trackingEvent);
		}
	}

	/// <summary>
	/// quantity is the signed change passed from ItemsUpdated; -3 gives keys_spent 3 and
	/// keys_changed -3. The gem and potion events below follow the same pattern.
	/// </summary>
	void KeysUpdated(GSItem item, int quantity, string source)
	{
		var trackingEvent = new TrackingEvent("keys_updated");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["key_name"] = item.name;
		trackingEvent.Payload["keys_" + (quantity >= 0 ? "earned" : "spent")] = Mathf.Abs(quantity);
		trackingEvent.Payload["keys_changed"] = quantity;
		AddEvent(trackingEvent);
	}

	void SkillGemsUpdated(GSItem item, int quantity, string source)
	{
		var trackingEvent = new TrackingEvent("skill_gems_updated");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["gem_name"] = item.name;
		trackingEvent.Payload["gems_" + (quantity >= 0 ? "earned" : "spent")] = Mathf.Abs(quantity);
		trackingEvent.Payload["gems_changed"] = quantity;
		AddEvent(trackingEvent);
	}

	void PotionsUpdated(GSItem item, int quantity, string source)
	{
		var trackingEvent = new TrackingEvent("potions_updated");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["potion_name"] = item.name;
		trackingEvent.Payload["potions_" + (quantity >= 0 ? "earned" : "spent")] = Mathf.Abs(quantity);
		trackingEvent.Payload["potions_changed"] = quantity;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Pieces are matched to their hero by using the item ID as a token ID. When no hero uses that
	/// token, the item name fills both hero fields.
	/// </summary>
	void HeroPiecesUpdated(GSItem item, int quantity, string source)
	{
		var trackingEvent = new TrackingEvent("hero_pieces_updated");
		trackingEvent.Payload["source"] = source;
		var hero = GSCharacter.ByTokenID(item.ID);
		string heroName = hero != null ? hero.id : item.name;
		trackingEvent.Payload["hero_id"] = heroName;
		trackingEvent.Payload["hero_name"] = heroName;
		trackingEvent.Payload["hero_pieces_" + (quantity >= 0 ? "earned" : "spent")] = Mathf.Abs(quantity);
		trackingEvent.Payload["hero_pieces_changed"] = quantity;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// The field name comes from the table entry's analyticKey and holds the signed quantity
	/// change, so each event item reports under its own field.
	/// </summary>
	void EventItemsUpdated(KeyValuePair<int, int> itemKvp, GSAnalyticItems analyticItem, string source)
	{
		var trackingEvent = new TrackingEvent("event_currency_updated");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload[analyticItem.analyticKey] = itemKvp.Value;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Queues one hero_updated event per character with its current stats; pet fields are added
	/// only when a pet is equipped. An empty array queues nothing.
	/// </summary>
	void UnitsUpdated(Character[] chars, string source)
	{
		if (chars.Length > 0)
		{
			foreach (var unit in chars)
			{
				var trackingEvent = new TrackingEvent("hero_updated");
				trackingEvent.Payload["source"] = source;
				trackingEvent.Payload["hero_id"] = unit.id;
				trackingEvent.Payload["hero_name"] = unit.id;
				trackingEvent.Payload["hero_power"] = unit.displayPower;
				trackingEvent.Payload["hero_level"] = unit.level;
				trackingEvent.Payload["hero_rank"] = unit.rank;
				trackingEvent.Payload["hero_awakened_level"] = unit.awakenedLevel;
				var equippedPet = unit.activePet;
				if (equippedPet != null)
				{
					trackingEvent.Payload["hero_pet"] = equippedPet.id;
					trackingEvent.Payload["hero_pet_level"] = equippedPet.level;
				}
				AddEvent(trackingEvent);
			}
		}
	}

	/// <summary>
	/// Battle waves share the tutorial step numbering through an offset: step = 100000 + battleID *
	/// 10 + wave, so battle 3 wave 2 gives step 100032.
	/// </summary>
	public void DoTutorialWave(int battleID, int wave)
	{
		DoTutorialStep("battle " + battleID + ", wave " + wave, (100000 + (battleID * 10) + wave));
	}

	/// <summary>
	/// seconds_since_install is computed from server time and the account's creation timestamp, as
	/// in AddCommonData, and floored to whole seconds; it requires a current user.
	/// </summary>
	public void DoTutorialStep(string action, int stepNumber)
	{
		var trackingEvent = new TrackingEvent("tutorial");
		trackingEvent.Payload["action"] = action;
		trackingEvent.Payload["tutorial_step"] = stepNumber;
        var beginning = DBTimeHelper.GetCurrentDBDateTime();
        var creationTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
        trackingEvent.Payload["seconds_since_install"] = Mathf.FloorToInt((float) (beginning - creationTime).TotalSeconds);
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// This and the two handlers after it each report a single changed hero stat, with the
	/// character's id in both hero_id and hero_name.
	/// </summary>
	void UnitRankUp(Character c, string source)
	{
		var trackingEvent = new TrackingEvent("hero_rank_up");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["hero_id"] = c.id;
		trackingEvent.Payload["hero_name"] = c.id;
		trackingEvent.Payload["hero_rank"] = c.rank;
		AddEvent(trackingEvent);
	}

	void UnitLevelUp(Character c, string source)
	{
		var trackingEvent = new TrackingEvent("hero_level_up");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["hero_id"] = c.id;
		trackingEvent.Payload["hero_name"] = c.id;
		trackingEvent.Payload["hero_level"] = c.level;
		AddEvent(trackingEvent);
	}

	void UnitAwakenUp(Character c, string source)
	{
		var trackingEvent = new TrackingEvent("hero_skill_upgrade");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["hero_id"] = c.id;
		trackingEvent.Payload["hero_name"] = c.id;
		trackingEvent.Payload["hero_awakened_level"] = c.awakenedLevel;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Turns a pet change into hero_updated events for the heroes the pets are attached to. Pets
	/// with unitID 0, or with an ID not among the user's units, are skipped. A hero is listed once
	/// for each of its pets that was passed in.
	/// </summary>
	void PetsUpdated(List<Pet> pets, string source)
	{
		var chars = new List<Character>(pets.Count);
		foreach (var pet in pets)
		{
			if (pet.unitID != 0 && BlitzHelper.currentUser.units.Keys.Contains(pet.unitID))
				chars.Add(BlitzHelper.currentUser.units[pet.unitID]);
		}
		UnitsUpdated(chars.ToArray(), source);
	}

	/// <summary>
	/// Stats are numbered from 1 in list order, so two stats give pet_stat_1 and pet_stat_2 holding
	/// their type names.
	/// </summary>
	void PetAdded(Pet pet, string source)
	{
		var trackingEvent = new TrackingEvent("new_pet_obtained");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["pet_name"] = pet.id;
		trackingEvent.Payload["pet_rarity"] = pet.rarity;
		for (int i = 0; i < pet.stats.Count; i++)
		{
			Pet.Stat stat = pet.stats[i];
			trackingEvent.Payload["pet_stat_" + (i + 1)] = stat.type.ToString();
		}
		AddEvent(trackingEvent);
	}

	void PetEquipped(Pet pet, string source)
	{
		var trackingEvent = new TrackingEvent("pet_equipped");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["pet_name"] = pet.id;
		trackingEvent.Payload["pet_rarity"] = pet.rarity;
		AddEvent(trackingEvent);
	}

	void PetUpgraded(Pet pet, string source)
	{
		var trackingEvent = new TrackingEvent("pet_upgraded");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["pet_name"] = pet.id;
		trackingEvent.Payload["pet_rarity"] = pet.rarity;
		trackingEvent.Payload["pet_level"] = pet.level;
		AddEvent(trackingEvent);
	}

	void PetSold(Pet pet, string source)
	{
		var trackingEvent = new TrackingEvent("pet_sold");
		trackingEvent.Payload["source"] = source;
		trackingEvent.Payload["pet_name"] = pet.id;
		trackingEvent.Payload["pet_rarity"] = pet.rarity;
		trackingEvent.Payload["coin_value"] = pet.sellPrice;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Only mails with a positive read timestamp count as collected, and each one gets its own
	/// mail_collected event; null input is ignored.
	/// </summary>
	void MailUpdated(List<Mail> mailUpdated)
	{
		if (mailUpdated == null)
			return;
		foreach (var mail in mailUpdated.Where(x => x.readTS > 0))
		{
			var trackingEvent = new TrackingEvent("mail_collected");
			trackingEvent.Payload["mail_id"] = mail.mailID;
			AddEvent(trackingEvent);
		}
	}

	/// <summary>
	/// Only goals whose IsComplete returns true produce an event, one goal_completed event each;
	/// null input is ignored.
	/// </summary>
	void GoalsUpdated(List<ActiveQuest> updatedGoals)
	{
		if (updatedGoals == null)
			return;
		foreach (var goal in updatedGoals.Where(x => x.IsComplete()))
		{
			var trackingEvent = new TrackingEvent("goal_completed");
			trackingEvent.Payload["goal_id"] = goal.ID;
			AddEvent(trackingEvent);
		}
	}

	/// <summary>
	/// Every unit ID must exist among the current user's units, because the team and power values
	/// index that dictionary directly.
	/// </summary>
	public void DoSideQuestStart(ServerObjects.UserSideQuest userSideQuest, List<int> unitIDs)
	{
		var trackingEvent = new TrackingEvent("side_quest_start");
		var sideQuestDB = DB.SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
		trackingEvent.Payload["quest_id"] = sideQuestDB.ID;
		// team_classIDs
		if (unitIDs != null && unitIDs.Count > 0)
		{
			// The team string lists hero ids ordered by class ID and joined with ", ", so class
			// IDs 7 and 3 list the hero with class 3 first.
			var classIdTeam = unitIDs.Select(x => BlitzHelper.currentUser.units[x].classID).OrderBy(x => x);
			var displayClassTeam = classIdTeam.Select(x => GSCharacter.ByClassID(x).id).Aggregate((a, b) => a + ", " + b);
			trackingEvent.Payload["team"] = displayClassTeam;
		}
		// team_power
		var power = unitIDs.Sum(x => BlitzHelper.currentUser.units[x].displayPower);
		// success_chance is team power divided by quest power, clamped to the 0 to 1 range.
		trackingEvent.Payload["team_power"] = power;
		// quest_power
		trackingEvent.Payload["quest_power"] = sideQuestDB.power;
		// success_chance
		trackingEvent.Payload["success_chance"] = Mathf.Clamp01(power / sideQuestDB.power);
		// quest_length
		trackingEvent.Payload["quest_length_hours"] = sideQuestDB.duration;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Rebuilds the fields of DoSideQuestStart from the quest's own unit list, then adds the
	/// outcome and the hurry cost.
	/// </summary>
	public void DoSideQuestEnd(ServerObjects.UserSideQuest userSideQuest)
	{
		var unitIDs = userSideQuest.units.ToList();
		var trackingEvent = new TrackingEvent("side_quest_end");
		var sideQuestDB = DB.SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
		trackingEvent.Payload["quest_id"] = sideQuestDB.ID;
		// team_classIDs
		if (unitIDs != null && unitIDs.Count > 0)
		{
			var classIdTeam = unitIDs.Select(x => BlitzHelper.currentUser.units[x].classID).OrderBy(x => x);
			var displayClassTeam = classIdTeam.Select(x => GSCharacter.ByClassID(x).id).Aggregate((a, b) => a + ", " + b);
			trackingEvent.Payload["team"] = displayClassTeam;
		}
		// team_power
		var power = unitIDs.Sum(x => BlitzHelper.currentUser.units[x].displayPower);
		trackingEvent.Payload["team_power"] = power;
		// quest_power
		trackingEvent.Payload["quest_power"] = sideQuestDB.power;
		// success_chance
		trackingEvent.Payload["success_chance"] = Mathf.Clamp01(power / sideQuestDB.power);
		// quest_length
		trackingEvent.Payload["quest_length_hours"] = sideQuestDB.duration;
		// succeeded
		trackingEvent.Payload["succeeded"] = userSideQuest.won;
		// hurry_cost
		long timeLeft = userSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp();
		// timeLeft is endTS minus the current server timestamp, so it is zero or negative once the
		// quest's end time has passed.
		trackingEvent.Payload["hurry_cost"] = SideQuestManager.sideQuestHurryCost(timeLeft);
		AddEvent(trackingEvent);
	}

	static private void Log(string str)
	{
		if (loggingEnabled)
		    Debug.Log("[Analytics] " + str, null);
	}

	/// <summary>
	/// Add a trackingEvent to the tracking queue
	/// </summary>
	public void AddEvent(TrackingEvent trackingEvent)
	{
		Log(string.Concat("Adding event \"", trackingEvent.EventName, "\""));
		// Builds a string-valued copy for the Analytics singleton. Null payload values become a
		// single space, and every attribute except eventName is added as well. Dictionary.Add
		// rejects duplicate keys, so the payload and the attributes must not share a key.
		var stringPayload = new Dictionary<string, object>();
		foreach (var kvp in trackingEvent.GetData().payload)
			stringPayload.Add(kvp.Key, kvp.Value != null ? kvp.Value.ToString() : " ");
		foreach (var kvp in trackingEvent.Attr)
			if (kvp.Key != "eventName")
				stringPayload.Add(kvp.Key, kvp.Value.ToString());
		// The event reaches Analytics here, immediately; the queued copy below is separate and
		// only feeds SendBatch and the saved file.
		Singleton<Analytics>.Instance.sendEvent(trackingEvent.EventName, stringPayload);
		// Bounded FIFO: once the count passes the limit the oldest event is removed and counted,
		// so the 1001st event pushes out the first and raises the drop counter to 1.
		m_batch.Enqueue(trackingEvent.GetData());
		if (m_batch.Count > TRACKING_QUEUE_SIZE)
		{
			m_batch.Dequeue();
			m_dropCounter++;
		}
		// Marks the queue dirty so that a later CheckAndSave writes it.
		m_queueChanged = true;
	}

	/// <summary>
	/// Builds the outgoing list in queue order, preceded by a data_discarded summary when events
	/// were dropped. Events without a session ID are stamped with the current one and the app
	/// version. Events that already carry one keep it, so events restored from an earlier session
	/// stay with that session.
	/// </summary>
	private List<TrackingEventData> PrepareWithSession()
	{
		var batch = new List<TrackingEventData>();

        if (m_dropCounter > 0)
        {
            // time_played_offline adds the stored minutes to the span since the last skipped
            // flush; 12.5 stored plus 3.7 live gives 16 after the int cast truncates.
            var offlineMinutes = m_lastFail.HasValue
                ? (DateTime.Now - m_lastFail.Value).TotalMinutes
                : 0;
            var droppedData = new TrackingEvent("data_discarded");
            droppedData.Payload["events_dropped"] = m_dropCounter;
            droppedData.Payload["time_played_offline"] =
                (int) (m_offlineMinutes + offlineMinutes);
		    var droppedEventData = droppedData.GetData();
		    droppedEventData.sid = BlitzPlayerPrefs.GetString("sessionID");
		    droppedEventData.appversion = Application.version;
            batch.Add(droppedEventData);
        }

		foreach (var ev in m_batch)
		{
			if (ev.sid == null)
			{
				ev.sid = BlitzPlayerPrefs.GetString("sessionID");
				ev.appversion = Application.version;
			}
			batch.Add(ev);
		}
		return batch;
	}

    /// <summary>
    /// Empties the queue and writes the file at once; the drop counter and offline minutes are
    /// saved unchanged.
    /// </summary>
    public void ResetAnalytics()
    {
        m_batch.Clear();
        Save();
    }

    /// <summary>
    /// Saves the queue together with both counters to tracking_queue.dat, clears the dirty flag and
    /// restarts the save interval from now.
    /// </summary>
    private void Save()
    {
		QueueWrapper wrapper = new QueueWrapper()
		{
			Queue = m_batch,
			offlineMinutes = m_offlineMinutes,
			dropCounter = m_dropCounter
		};
		SavePersistent<QueueWrapper>("tracking_queue.dat", wrapper);
		m_queueChanged = false;
        Log("Tracking Queue saved #" + m_batch.Count);
		m_lastSaved = DateTime.Now;
    }

	/// <summary>
	/// Writes only when something has changed. Without force it also waits until more than 5
	/// seconds have passed since the last save, so a change made 3 seconds after a save is written
	/// by a later call.
	/// </summary>
	public void CheckAndSave(bool force = false)
	{
		if (m_queueChanged)
		{
			var currentTime = DateTime.Now;
			if (force || (currentTime - m_lastSaved).TotalSeconds > TRACKING_QUEUE_SAVE_INTERVAL)
				Save();
		}
	}

	/// <summary>
	/// Infinite loop that periodically drains the event queue
	/// and keeps its saved state up to date.
	/// </summary>
	public IEnumerator SendBatch()
	{
		// Runs for the object's lifetime; each pass either drains the queue or records offline
		// time, then checks for a save and waits.
		while (true)
		{
			// The list is built before the drain below, because the drain resets the drop counter
			// and offline time the summary reads.
			if (m_batch.Count > 0 && LoginManager.loggedIn)
			{
				var toSend = PrepareWithSession();
				if (m_url != null)
				{
					Log("Sending batch with " + m_batch.Count + " events to " + m_url + ":\n" + JsonConvert.SerializeObject(toSend, Formatting.Indented));
				}

				// The queue and the drop and offline state are reset together and saved at once,
				// so a restart cannot restore events or drops already handled.
				m_batch.Clear();
				m_queueChanged = true;
				m_dropCounter = 0;
                m_lastFail = null;
                m_offlineMinutes = 0;
				CheckAndSave(force: true);
			}
            else
				if (m_batch.Count > 0)
				{
	                // Events are waiting but the user is not logged in. Time since the previous
	                // skipped flush is added to the offline minutes and the marker moves to now,
	                // so two skipped flushes ten seconds apart add about 0.17 minutes. The first
	                // skipped flush only sets the marker.
	                m_offlineMinutes += m_lastFail.HasValue
	                    ? (DateTime.Now - m_lastFail.Value).TotalMinutes
	                    : 0;
					m_lastFail = DateTime.Now;
				}
			
			// Ordinary save check on every pass, limited by the save interval.
			CheckAndSave();
			// Real-time wait, so the cadence holds even while timeScale is zero.
			yield return WaitForRealSeconds(TRACKING_QUEUE_FLUSH_INTERVAL);
		}
	}

    /// <summary>
    /// Yields one frame at a time until the given seconds of realtimeSinceStartup have passed;
    /// unlike WaitForSeconds it ignores Time.timeScale.
    /// </summary>
    public static IEnumerator WaitForRealSeconds(float time) {
         float start = Time.realtimeSinceStartup;
         while (Time.realtimeSinceStartup < start + time)
         {
              yield return null;
         }
     }

	//---- SEND EVENT METHODS ---------------------------------
	//
	// We have a layer of abstraction between gameplay code
	// and tracking code.
	// For each action in the system there is one method here to track it.
	//
	public void DoInstall()
	{
		// Builds a user-attribute event rather than a payload event, carrying the A/B test label
		// and device and platform details.
		var trackingEvent = new TrackingUserAttr();
		trackingEvent.EventName = "install";
		trackingEvent.Set("ab_test", BlitzPlayerPrefs.GetString("abTest"));
		trackingEvent.Set("architecture", Application.platform.ToString());
		trackingEvent.Set("model", SystemInfo.deviceModel);
		trackingEvent.Set("platform", GetPlatform());
		trackingEvent.Set("platform_version", SystemInfo.operatingSystem);
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Maps the runtime platform to "android", "ios" or "other"; the same mapping feeds both the
	/// install event and the common attributes.
	/// </summary>
	string GetPlatform()
	{
		return Application.platform == RuntimePlatform.Android ? "android" : Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "other";
	}

	/// <summary>
	/// Summarises the roster at session start; heroes are sorted by display power so the strongest
	/// come first.
	/// </summary>
	public void DoSessionStart()
	{
		var trackingEvent = new TrackingUserAttr();
		trackingEvent.EventName = "session_start";
		trackingEvent.Set("model", SystemInfo.deviceModel);
		trackingEvent.Set("platform_version", SystemInfo.operatingSystem);
		var takenHeros = BlitzHelper.currentUser.units.Values.OrderByDescending(x => x.displayPower).ToList();
		// max_team_power sums the four highest hero powers, or all of them when fewer exist;
		// powers 900, 800, 700, 600 and 500 give 3000. An empty roster reports 0 for both power
		// fields and for the level.
		trackingEvent.Set("max_team_power", takenHeros.Take(4).Sum(x => x.displayPower));
		trackingEvent.Set("max_hero_power", takenHeros.Count > 0 ? takenHeros[0].displayPower : 0);
		int maxHeroLevel = 0;
		foreach (var kvp in BlitzHelper.currentUser.units)
			if (kvp.Value.level > maxHeroLevel)
				maxHeroLevel = kvp.Value.level;
		trackingEvent.Set("max_hero_level", maxHeroLevel);
		trackingEvent.Set("user_level", BlitzHelper.currentUser.GetLevel());
		AddEvent(trackingEvent);
		// Each session start also increments the num_sessions key on the server, which
		// AddCommonData later reads back.
		ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key num_sessions"), false);
	}

	public void DoEndpoints(string endpoint, string assetbundle, string gameServer, string jsons, string environment)
	{
		var trackingEvent = new TrackingEvent("endpoints_used");
		trackingEvent.Payload["endpoint"] = endpoint;
		trackingEvent.Payload["assetbundle"] = assetbundle;
		trackingEvent.Payload["game_server"] = gameServer;
		trackingEvent.Payload["jsons"] = jsons;
		trackingEvent.Payload["environment"] = environment;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// context falls back to "normal" when null, and the team string is built the same way as in
	/// the side quest events.
	/// </summary>
	public void DoBattleStart(ServerObjects.ServerObj_Response response, string context, string battleType, int enemyOrBattleID, List<int> unitIDs, int energyCost = 0)
	{
		var trackingEvent = new TrackingEvent("battle_start");
		trackingEvent.Payload["enemy_id"] = enemyOrBattleID;
		trackingEvent.Payload["battle_type"] = battleType;
		trackingEvent.Payload["battle_context"] = context != null ? context : "normal";
		// team_classIDs
		if (unitIDs != null && unitIDs.Count > 0)
		{
			var classIdTeam = unitIDs.Select(x => BlitzHelper.currentUser.units[x].classID).OrderBy(x => x);
			var displayClassTeam = classIdTeam.Select(x => GSCharacter.ByClassID(x).id).Aggregate((a, b) => a + ", " + b);
			trackingEvent.Payload["team"] = displayClassTeam;
		}
		// energy_cost
		trackingEvent.Payload["energy_cost"] = energyCost;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Classifies the battle from BattleInitData: a positive pvpID means pvp or tournament,
	/// otherwise a positive raidID means raid, otherwise pve. Pvp, tournament and pve results
	/// increment the played and won keys on the server; raids do not.
	/// </summary>
	public void DoBattleEnd(ServerObjects.ServerObj_Response response, bool playerWin, string context, int battleID = 0)
	{
		var trackingEvent = new TrackingEvent("battle");
		trackingEvent.Payload["battle_result"] = playerWin ? 4 : 0;

		// is_first_loss appears once per install, because the PlayerPrefs flag written on the
		// first loss blocks it afterwards.
		if (!playerWin && !PlayerPrefs.HasKey("AnalyticsManagerFirstLoss"))
		{
			trackingEvent.Payload["is_first_loss"] = true;
			PlayerPrefs.SetInt("AnalyticsManagerFirstLoss", 1);
		}

		if (BattleInitData.pvpID > 0)
		{
			trackingEvent.Payload["battle_type"] = BattleInitData.tournament ? "tournament" : "pvp";
			trackingEvent.Payload["enemy_id"] = BattleInitData.pvpOpponentData.userID;
			ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key pvp_played"), false);
			if (playerWin)
				ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key pvp_won"), false);
		}
		else if (BattleInitData.raidID > 0)
		{
			trackingEvent.Payload["battle_type"] = "raid";
			trackingEvent.Payload["enemy_id"] = BattleInitData.pvpOpponentData.userID;
		}
		else
		{
			trackingEvent.Payload["battle_type"] = "pve";
			// A non-zero battleID argument takes precedence over the one held in BattleInitData.
			trackingEvent.Payload["enemy_id"] = battleID != 0 ? battleID : BattleInitData.GetBattleID();
			ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key pve_played"), false);
			if (playerWin)
				ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key pve_won"), false);
		}
		trackingEvent.Payload["battle_context"] = context != null ? context : "normal";
		// loot_coins
		int coinGain = 0;
		// Coin loot is read from the battle's currency gains, and the field is added only when it
		// is positive.
		if (BattleOverData.currencyGained != null)
			foreach (var gainedAmount in BattleOverData.currencyGained)
			{
				// If several coin entries exist, the last one wins.
				if (gainedAmount.currencyType == (int)CurrencyManager.CurrencyType.coins)
					coinGain = gainedAmount.amount;
			}
		if (coinGain > 0)
			trackingEvent.Payload["loot_coins"] = coinGain;
		// loot_xp
		int xpGain = 0;
		// loot_xp sums the XP gained by all units and is added only when positive.
		if (BattleOverData.unitExpGained != null)
			foreach (var xp in BattleOverData.unitExpGained)
				xpGain += xp.Value;
		if (xpGain > 0)
			trackingEvent.Payload["loot_xp"] =  xpGain;
		// trophy_change
		if (trackingEvent.Payload["battle_type"].ToString() == "pvp")
		{
			// Only plain pvp gets trophy_change, not tournament. It is the current trophy count
			// minus BattleInitData.playerTrophies, so 1520 against 1500 gives 20.
			int oldTrophyCount = BattleInitData.playerTrophies;
			int newTrophyCount = BlitzHelper.currentUser.pvpTrophies;
			int trophyDiff = newTrophyCount - oldTrophyCount;
			trackingEvent.Payload["trophy_change"] = trophyDiff;
		}
		AddEvent(trackingEvent);

		// Except for quick_loot battles, each hero in BattleInitData gets a battle_hero_used
		// event. The first owned character with the same class ID is used, and heroes without a
		// match are skipped. XP gained is looked up by the hero's unit ID and defaults to 0.
		if (context != "quick_loot")
		{
			for (var i = 0; i < BattleInitData.heroes.Count; i++)
			{
				var heroStartBattle = BattleInitData.heroes[i];
				Character hero = null;
				foreach (var c in BlitzHelper.currentUser.units.Values)
					if (c.classID == heroStartBattle.classID)
					{
						hero = c;
						break;
					}
				if (hero == null)
					continue;
				int xpGained = 0;
				if (BattleOverData.unitExpGained != null)
					foreach (var xp in BattleOverData.unitExpGained)
						if (xp.Key == heroStartBattle.unitID)
						{
							xpGained = xp.Value;
							break;
						}
				// battle_type and enemy_id are read back from the payload just filled; enemy_id is
				// cast to int, so every branch above must store an int there.
				BattleHeroUsed(hero, xpGained, playerWin, (string) trackingEvent.Payload["battle_type"], (int) trackingEvent.Payload["enemy_id"]);
			}
		}

		// A pvp chest event is queued only for a pvp win whose response added items.
		if (playerWin && BattleInitData.pvpID > 0 && response.itemsAdded != null)
			PvpChestOpened(response);
		AppsFlyerManager.CheckShortOfferwall(playerWin, BattleInitData.GetBattleID());
	}

	public void BattleHeroUsed(Character c, int xpGained, bool playerWin, string battleType, int enemyID)
	{
		var trackingEvent = new TrackingEvent("battle_hero_used");
		trackingEvent.Payload["hero_id"] = c.id;
		trackingEvent.Payload["hero_name"] = c.id;
		trackingEvent.Payload["hero_level"] = c.level;
		trackingEvent.Payload["hero_power"] = c != null ? c.displayPower : 0;
		trackingEvent.Payload["hero_xp_gained"] = xpGained;
		trackingEvent.Payload["battle_result"] = playerWin ? 4 : 0;
		trackingEvent.Payload["battle_type"] = battleType;
		trackingEvent.Payload["enemy_id"] = enemyID;
		AddEvent(trackingEvent);
	}

	public void PvpChestOpened(ServerObjects.ServerObj_Response response)
	{
		Singleton<BrawlManager>.Instance.GetBrawl((brawl) => {
			// The event is queued inside the GetBrawl callback, so it is added only when that
			// callback runs. The win streak is the daily kill count minus one, and tier 1 is used
			// when no brawl data is passed in.
			int winstreak = BlitzHelper.currentUser.pvpDailyKills - 1;
			var chestInfo = DB.PvpDB.GetNextWinsRewardsValues(winstreak, brawl != null ? brawl.tier : 1);
			var trackingEvent = new TrackingEvent("pvp_chest_opened");
			trackingEvent.Payload["tokens_used"] = chestInfo.Value;
			trackingEvent.Payload["chest_tier"] = DB.PvpDB.ChestTierForWins(winstreak);
			AddEvent(trackingEvent);
		}, null);
	}

	/// <summary>
	/// Unknown products are logged and produce no event. priceUSD comes from the store DB's
	/// reference price, while price and currency are the localized values from the purchased
	/// product.
	/// </summary>
	public void IAPPurchased(PurchaseEventArgs args)
	{
		var receipt = args.purchasedProduct;
		var productId = args.purchasedProduct.definition.id;
		var storeObj = DB.StoreDB.GetStoreItem(productId);
		if (storeObj == null)
		{
			Debug.LogWarning("AnalyticsManager IAPPurchased: storeObj for productId " + productId + " was null! Returning without confirming purchase.", null);
			return;
		}
		var productName = storeObj.name;
		var priceUSD = DB.StoreDB.getDevReferencePrice(storeObj.IAPID);
		PurchaseMade(productName, productId, storeObj.descQuantity, (double) receipt.metadata.localizedPrice, receipt.metadata.isoCurrencyCode, receipt.transactionID, storeObj.tabID.ToString(), priceUSD);
	}

	/// <summary>
	/// Unknown products are ignored without a log entry.
	/// </summary>
	public void IAPFailed(PurchaseEventArgs args)
	{
		var receipt = args.purchasedProduct;
		var productId = args.purchasedProduct.definition.id;
		var storeObj = DB.StoreDB.GetStoreItem(productId);
		if (storeObj == null)
			return;
		var productName = storeObj.name;
        
        string currencyId = string.Empty;
        string transactionId = string.Empty;

        // Currency and transaction ID stay empty strings when there is no purchased product.
        if (receipt != null) {
            currencyId = receipt.metadata.isoCurrencyCode;
            transactionId = receipt.transactionID;
        }

		PurchaseFailed(productName, productId, storeObj.descQuantity, (double)receipt.metadata.localizedPrice, currencyId, transactionId, storeObj.tabID.ToString());
	}

	/// <summary>
	/// The payment goes straight to Analytics.sendPaymentEvent rather than through AddEvent, so
	/// purchases never enter the queue or the saved file.
	/// </summary>
	public void PurchaseMade(string productName, string productId, int quantity, double price, string currency, string transactionId, string category, float priceUSD = 0f)
	{
		Singleton<Analytics>.Instance.sendPaymentEvent(productName, productId, quantity, price, currency, transactionId, category, "purchase_item", priceUSD, new Dictionary<string, object>());
		// The USD price is rounded to whole units before being added to the total_usd_spent key,
		// so 4.99 adds 5 and 0.49 adds 0.
		ServerManager.Instance.SendMSG_addKey(GSProperties.ByIdAsInt("analytics user key total_usd_spent"), Mathf.RoundToInt(priceUSD), false);
	}

	public void PurchaseFailed(string productName, string productId, int quantity, double price, string currency, string transactionId, string category)
	{
		var trackingEvent = new TrackingEvent("purchase_item_failed");
		trackingEvent.Payload["item_name"] = productName;
		trackingEvent.Payload["item_product_id"] = productId;
		// The store tab becomes part of the category, so tab 3 gives "store_tab_3".
		trackingEvent.Payload["item_category"] = "store_tab_" + category;
		trackingEvent.Payload["quantity"] = quantity;
		trackingEvent.Payload["currency"] = currency;
		trackingEvent.Payload["price"] = price;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// These two server-call events carry the function name and elapsed time, plus the error text
	/// for failures.
	/// </summary>
	public void ServerCallDelay(string function, float timeTaken)
	{
		var trackingEvent = new TrackingEvent("server_call_delay");
		trackingEvent.Payload["func"] = function;
		trackingEvent.Payload["time_elapsed"] = timeTaken;
		AddEvent(trackingEvent);
	}

	public void ServerCallFailure(string function, float timeTaken, string error)
	{
		var trackingEvent = new TrackingEvent("server_call_failure");
		trackingEvent.Payload["func"] = function;
		trackingEvent.Payload["time_elapsed"] = timeTaken;
		trackingEvent.Payload["error"] = error;
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Called only from Update when a performance window ends, with FPS values already derived from
	/// frame times.
	/// </summary>
	void DoPerformance(float highestFPS, string highestFPSArea, float averageFPS, float lowestFPS, string lowestFPSArea)
	{
		var trackingEvent = new TrackingEvent("performance");
		trackingEvent.Payload["highest_fps"] = highestFPS;
		trackingEvent.Payload["highest_fps_area"] = highestFPSArea;
		trackingEvent.Payload["average_fps"] = averageFPS;
		trackingEvent.Payload["lowest_fps"] = lowestFPS;
		trackingEvent.Payload["lowest_fps_area"] = lowestFPSArea;
		AddEvent(trackingEvent);
	}

	public void LoadScreen(float timeTaken, bool isFirstTimeLoad)
	{
		var trackingEvent = new TrackingEvent("load_screen");
		trackingEvent.Payload["time_elapsed"] = timeTaken;
		trackingEvent.Payload["is_first_time_load"] = isFirstTimeLoad;
		AddEvent(trackingEvent);
	}

	public void DoException(string logString, string stackTrace)
	{
		var trackingEvent = new TrackingEvent("exception");
		trackingEvent.Payload["log_string"] = logString;
		// Splits the stack trace on any line ending and drops empty lines; the remaining lines
		// become custom_string_1, custom_string_2 and so on, so "a\r\n\r\nb" gives two fields.
		var stackLog = stackTrace.Split(new String[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Where(x => x != string.Empty).ToList();
		for (int i = 0; i < stackLog.Count(); i++)
		{
			trackingEvent.Payload["custom_string_" + (i + 1)] = stackLog[i];
		}
		AddEvent(trackingEvent);
	}

	public void DoError(string errorMessage, string usefulDetails)
	{
		var trackingEvent = new TrackingEvent("error");
		trackingEvent.Payload["log_string"] = errorMessage;
		var usefulLog = usefulDetails.Split(new String[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Where(x => x != string.Empty).ToList();
		for (int i = 0; i < usefulLog.Count(); i++)
		{
			trackingEvent.Payload["custom_string_" + (i + 1)] = usefulLog[i];
		}
		// The message and details are also written to the Unity error log before the event is
		// queued; the details are split into numbered fields as in DoException.
		Debug.LogError(errorMessage + "\n" + usefulDetails, null);
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Each dice item of the current dice event is reported by its position, numbered from 1, with
	/// the user's held quantity or 0 when the user has none.
	/// </summary>
	public void DieHeroRolled(ServerObjects.ServerObj_Response resp, GSDiceEventItem usedDiceItem)
	{
		var trackingEvent = new TrackingEvent("die_hero_rolled");
		var dice = DiceEvent.currentEvent;
		if (dice != null && dice.items != null)
		{
			for (var i = 0; i < dice.items.Count; i++)
			{
				var currentDice = dice.items[i];
				var quantity = BlitzHelper.currentUser.items.ContainsKey(currentDice.itemID) ? BlitzHelper.currentUser.items[currentDice.itemID] : 0;
				trackingEvent.Payload["die_" + (i + 1) + "_quantity"] = quantity;
			}
		}
		if (usedDiceItem != null)
		{
			trackingEvent.Payload["multiplier"] = usedDiceItem.xpMultiplier;
		}
		// Hero fields appear only when the response names a unit the user owns.
		if (resp.unitID > 0 && BlitzHelper.currentUser.units.ContainsKey(resp.unitID))
		{
			var unit = BlitzHelper.currentUser.units[resp.unitID];
			trackingEvent.Payload["hero_name"] = unit.id;
			trackingEvent.Payload["hero_level"] = unit.level;
			trackingEvent.Payload["hero_power"] = unit.displayPower;
		}
		trackingEvent.Payload["battle_id"] = BattleInitData.GetBattleID();
		AddEvent(trackingEvent);
	}

	public void DieHeroXPApplied(Character c, int totalXP, float xpMultiplier, int battleID)
	{
		var trackingEvent = new TrackingEvent("die_hero_xp_applied");
		trackingEvent.Payload["xp_earned"] = totalXP;
		trackingEvent.Payload["multiplier"] = xpMultiplier;
		trackingEvent.Payload["hero_name"] = c.id;
		trackingEvent.Payload["hero_level"] = c.level;
		trackingEvent.Payload["hero_power"] = c.displayPower;
		trackingEvent.Payload["hero_xp"] = c.GetExperience();
		// hero_max_xp is the total experience for the hero's maximum level at its rarity.
		trackingEvent.Payload["hero_max_xp"] = GSLevelExperience.total(c.maxLevel, c.rarity);
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Adds shared guild fields to the event's payload. Nothing is added without a current user and
	/// a guild, and only guild_id is added when the guild has no info loaded.
	/// </summary>
	public void AddCommonGuildData(ref TrackingEvent e)
	{
		if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.guild != null)
		{
			var gInfo = BlitzHelper.currentUser.guild.guildInfo;
			e.Payload["guild_id"] = (BlitzHelper.currentUser.guildId <= 0 ? -1 : BlitzHelper.currentUser.guildId).ToString();
			if (gInfo != null)
			{
				e.Payload["custom_int_10"] = gInfo.numMembers;
				e.Payload["custom_int_11"] = gInfo.guildTitanID;
				e.Payload["custom_int_12"] = gInfo.guildType;
				e.Payload["custom_int_13"] = gInfo.flag;
				var guildMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
				// Member rank falls back to -1 when the user is not found among the guild's
				// members.
				e.Payload["custom_int_14"] = (int) (guildMember != null ? guildMember.MemberRank : (GuildRank) (-1));
				e.Payload["custom_int_15"] = gInfo.language;
				e.Payload["custom_int_9"] = gInfo.minPlayerLevel;
				e.Payload["guild_name"] = gInfo.name;
				// Each of the five fixed titan IDs is reported in its own field, with 0 when the
				// guild's list lacks that ID.
				if (gInfo.titanList != null)
				{
					e.Payload["custom_int_16"] = gInfo.titanList.ContainsKey(295) ? gInfo.titanList[295].level : 0;
					e.Payload["custom_int_17"] = gInfo.titanList.ContainsKey(296) ? gInfo.titanList[296].level : 0;
					e.Payload["custom_int_18"] = gInfo.titanList.ContainsKey(297) ? gInfo.titanList[297].level : 0;
					e.Payload["custom_int_19"] = gInfo.titanList.ContainsKey(298) ? gInfo.titanList[298].level : 0;
					e.Payload["custom_int_20"] = gInfo.titanList.ContainsKey(299) ? gInfo.titanList[299].level : 0;
				}
			}
		}

	}

	/// <summary>
	/// Guild events put their own values in custom fields numbered 1 to 8 and in bool fields, which
	/// do not overlap the custom_int_9 to custom_int_20 fields written by AddCommonGuildData.
	/// </summary>
	public void GuildJoined(bool GuildAcceptedRequest)
	{
		var trackingEvent = new TrackingEvent("guild_joined");
		trackingEvent.Payload["custom_bool_10"] = GuildAcceptedRequest;
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}

	public void GuildManagement(int modifiedPlayerID, int previousRank, int newRank)
	{
		var trackingEvent = new TrackingEvent("guild_management");
		trackingEvent.Payload["custom_int_8"] = modifiedPlayerID;
		trackingEvent.Payload["custom_int_7"] = previousRank;
		trackingEvent.Payload["custom_int_6"] = newRank;
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}

	public void GuildCreated()
	{
		var trackingEvent = new TrackingEvent("guild_created");
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}

	public void GuildTitanChanged(int previousTitanID)
	{
		var trackingEvent = new TrackingEvent("guild_titan_changed");
		trackingEvent.Payload["custom_int_5"] = previousTitanID;
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}

	public void GuildLeft()
	{
		var trackingEvent = new TrackingEvent("guild_left");
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}

	public void GuildDonate(ServerObjects.DonationData donation)
	{
		var trackingEvent = new TrackingEvent("guild_donate");
		trackingEvent.Payload["custom_int_4"] = donation.points;
		trackingEvent.Payload["custom_int_3"] = donation.quantity;
		trackingEvent.Payload["custom_int_2"] = donation.exp;
		trackingEvent.Payload["coins_earned"] = donation.coins;
		trackingEvent.Payload["custom_int_1"] = donation.chestTitanExp;
		trackingEvent.Payload["custom_int_5"] = donation.chestTitanID;
		trackingEvent.Payload["custom_bool_9"] = donation.chestAdded;
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}

	/// <summary>
	/// Titan exp and level come from the guild info passed in, while the shared fields come from
	/// the user's current guild.
	/// </summary>
	public void GuildRewardCollected(ServerObjects.GuildInfo gInfo)
	{
		var trackingEvent = new TrackingEvent("guild_reward_collected");
		trackingEvent.Payload["custom_int_1"] = gInfo.currentTitanExp;
		trackingEvent.Payload["custom_int_2"] = gInfo.currentTitanLvl;
		AddCommonGuildData(ref trackingEvent);
		AddEvent(trackingEvent);
	}
}
