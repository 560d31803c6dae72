/*
 * Tracks a player's progress through a weekly, level-gated dungeon run: the current floor and
 * battle, which of their units have been drafted, the units' remaining health and cooldowns, and
 * the weekly rankings. Server replies flow into Initialize or the response callbacks, which
 * rebuild floors, enemy groups and rank lists from static game data tables. A per-frame clock
 * counts the week down, then runs a lock period, then requests a new week and reinitializes from
 * the reply. Battle flow expects StartBattle to snapshot the used units, then either
 * CompleteBattle to advance or FleeBattle to roll back to that snapshot. Listeners subscribe to
 * the dungeon-changed and week-state-changed callbacks.
 */
using Core;
using DB;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DraftDungeonManager : Singleton<DraftDungeonManager> {
	public static readonly int DRAFT_COUNT = 8;
	/// <summary>
	/// Number of battle groups per floor, and also the multiplier that folds a floor and battle
	/// pair into one score, so floor 2 battle 3 scores 2 * 5 + 3 = 13.
	/// </summary>
	public static readonly int MAX_BATTLES_PER_FLOOR = 5;

	private List<GSDraftDungeonFloor> m_Floors = new List<GSDraftDungeonFloor>(20);//All floors in the dungeon currently, later used to get enemies, battle settings, rewards
	private GSDraftDungeonFloor m_CurrentFloor;
	private GSDraftDungeonFloor m_Difficulty;

	// time stamp - to track elapsed time between updates
	private float m_TimeStamp;
	/// <summary>
	/// Seconds left in the current week. Zero means the week has ended and either the lock
	/// countdown or a week switch is in progress.
	/// </summary>
	private float m_Timer;
	/// <summary>
	/// Seconds left in the lock period that follows the end of a week. While this is nonzero,
	/// IsLocked reports true, and battles and ranking requests are refused.
	/// </summary>
	private float m_LockedTimer;
	/// <summary>
	/// Set while a new-week request is outstanding, so IsLocked stays true from the moment the lock
	/// runs out until the server replies.
	/// </summary>
	private bool m_WeekSwitching;
	/// <summary>
	/// Lock period length in seconds. It is overwritten by the server's lock duration each time
	/// server time is applied.
	/// </summary>
	public float m_LockTime = 10;
    
	private int m_Week;
	private int m_FloorIndex;
	private int m_BattleIndex;
    /// <summary>
    /// Index of the floor whose reward can be claimed, or -1 when no reward is pending.
    /// </summary>
    private int m_FloorRewardsIndex = -1;
    /// <summary>
    /// Deepest floor and battle reached this week, as reported by the server and raised locally
    /// whenever a win goes past them.
    /// </summary>
    private int m_BestFloorIndex = -1;
    private int m_BestBattleIndex = -1;

    private int m_Rank;
    private int m_PvpTier = 1;

    /// <summary>
    /// Last week's results, filled from the server's last-week block. These stay -1 until that
    /// block arrives.
    /// </summary>
    private int m_LastWeek = -1;
    private int m_LastFloorIndex = -1;
    private int m_LastBattleIndex = -1;

    private int m_LastWeeksRank = -1;
    private bool m_LastWeeksReward = false;
    private int m_LastPvpTier = 1;

    /// <summary>
    /// Set by a lost battle. CompleteBattle refuses further progress until StartOver clears it.
    /// </summary>
    private bool m_Stuck;

	/// <summary>
	/// One ranking position. Every player sharing the same score is grouped under a single rank and
	/// reward.
	/// </summary>
	public class RankList {
		public int m_Rank;
        public int m_Score;
        public int m_FloorIndex;
        public int m_BattleIndex;
		public GSDraftDungeonWeeklyReward m_Reward;
		public List<ServerObjects.DungeonPlayer> m_Players;
	}

	// for tracking selected units
	private Dictionary<int, ServerObjects.DungeonUnit> m_LastUsedCharacters = new Dictionary<int, ServerObjects.DungeonUnit>();
    /// <summary>
    /// Units drafted into this week's run, keyed by unit id, holding health fraction, death,
    /// discard and skill cooldowns. m_LastUsedCharacters holds a cloned snapshot of it, which is
    /// used to undo changes made during a battle.
    /// </summary>
    private Dictionary<int, ServerObjects.DungeonUnit> m_UsedCharacters = new Dictionary<int, ServerObjects.DungeonUnit>();
    private List<ServerObjects.DungeonPlayer> m_Players = new List<ServerObjects.DungeonPlayer>();
    private List<RankList> m_Ranks = new List<RankList>();
    private List<RankList> m_LastRanks = new List<RankList>();
    /// <summary>
    /// Enemy lists for the current floor, one per battle group, with index 0 being group 1. The
    /// lists are reused and refilled rather than replaced.
    /// </summary>
    private List<List<Character>> m_Enemies = new List<List<Character>>(MAX_BATTLES_PER_FLOOR);

    /// <summary>
    /// Starts disabled until a server reply with valid week info arrives through Initialize.
    /// </summary>
    private bool m_Disabled = true;
    /// <summary>
    /// Prevents a second enable request from being sent while one is still waiting for its reply.
    /// </summary>
    private bool m_TryingToEnable;

    private List<Character> m_CachedAvailableDraftList = null;

	private System.Action m_DungeonChangedAction;
	private System.Action m_WeekStateChangedAction;

    #region Getters

    public List<GSDraftDungeonFloor> GetFloors() { return m_Floors; }

    /// <summary>
    /// The run counts as drafted once any unit has an entry, whether it was drafted, discarded or
    /// recorded from a battle.
    /// </summary>
    public bool IsInitialDraftDone() {
        return m_UsedCharacters.Count > 0;
    }

    public List<ServerObjects.DungeonPlayer> GetPlayers() { return m_Players; }

    public List<RankList> GetRanks() { return m_Ranks; }

    public List<RankList> GetLastWeeksRanks() { return m_LastRanks;  }

    public GSDraftDungeonFloor GetDifficulty() { return m_Difficulty; }

	public float GetTimer() { return m_Timer; }

	/// <summary>
	/// Locked during the post-week countdown and while waiting for the next week from the server.
	/// </summary>
	public bool IsLocked() { return !Util.Approximately(m_LockedTimer, 0) || m_WeekSwitching; }

    public float GetLockedTimer() { return m_LockedTimer; }

	public int GetFloorIndex() { return m_FloorIndex; }

	public int GetBattleIndex() { return m_BattleIndex; }

    public bool IsRewardAvailable() { return m_FloorRewardsIndex >= 0; }

	public int GetFloorRewardsIndex() { return m_FloorRewardsIndex; }

    public int GetBestFloorIndex() { return m_BestFloorIndex; }
    
    public int GetCurrentRank() { return m_Rank; }

    public int GetPvPTier() { return m_PvpTier; }

    public int GetLastWeeksRank() { return m_LastWeeksRank; }

    public bool IsLastWeeksRewardAvailable() { return m_LastWeeksReward; }
    
    public int GetLastWeeksPvPTier() { return m_LastPvpTier; }

    public bool IsStuck() { return m_Stuck; }

    public bool IsDisabled() { return m_Disabled; }
	#endregion

	public void AddDungeonChangedAction(System.Action action) { m_DungeonChangedAction += action; }
	public void RemoveDungeonChangedAction(System.Action action) { m_DungeonChangedAction -= action; }

	public void AddWeekStateChangedAction(System.Action action) { m_WeekStateChangedAction += action; }
	public void RemoveWeekStateChangedAction(System.Action action) { m_WeekStateChangedAction -= action; }

	/// <summary>
	/// Returns null once the floor index has moved past the last floor, which is also when
	/// IsDungeonComplete reports true.
	/// </summary>
	public GSDraftDungeonFloor GetCurrentFloor() { return m_FloorIndex < m_Floors.Count ? m_Floors[m_FloorIndex] : null; }

    public GSDraftDungeonFloor GetRewardsFloor() { return m_FloorRewardsIndex >= 0 && m_FloorRewardsIndex < m_Floors.Count ? m_Floors[m_FloorRewardsIndex] : null; }

    public GSDraftDungeonFloor GetFloor(int index) { return index >= 0 && index < m_Floors.Count ? m_Floors[index] : null; }
    
    /// <summary>
    /// Builds a new list so callers get a collection separate from the dictionary's values, though
    /// the units inside are the same objects.
    /// </summary>
    public List<ServerObjects.DungeonUnit> UsedCharactersToList() { return new List<ServerObjects.DungeonUnit>(m_UsedCharacters.Values); }

    public IEnumerable<ServerObjects.DungeonUnit> GetUsedCharacters() { return m_UsedCharacters.Values; }

    public ServerObjects.DungeonUnit GetCharacter(int id) {
        ServerObjects.DungeonUnit dungeonUnit = null;
        m_UsedCharacters.TryGetValue(id, out dungeonUnit);
        return dungeonUnit;
    }

	#region Monobehaviours

	/// <summary>
	/// Seeds the frame clock so the first Update measures time from creation rather than from zero.
	/// </summary>
	void Awake() {
		m_TimeStamp = Time.realtimeSinceStartup;
	}

    void OnEnable() {
        LevelManager.OnLevelUpdate += OnLevelUpdate;
    }

    void OnDisable() {
        LevelManager.OnLevelUpdate -= OnLevelUpdate;
    }

    /// <summary>
    /// Only a new level can cross the unlock threshold, so enabling is retried only then.
    /// </summary>
    private void OnLevelUpdate(bool newLvl) {
        if (newLvl) {
            Enable();
        }
    }

    /// <summary>
    /// Sends at most one info request at a time, and only once the player's level reaches the
    /// feature's unlock level. It asks for week 0, and the reply goes to EnterDungeon.
    /// </summary>
    public void Enable() {
        if (m_Disabled && !m_TryingToEnable) {
            int level = BlitzHelper.currentUser.GetLevel();
            if (level >= GSLevelUnlock.ByFeature("draft dungeon")) {
                m_TryingToEnable = true;
                Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Dungeon ENABLED player level {0}", level));
				ServerManager.Instance.SendMSG_draftDungeonGetInfo(0, EnterDungeon);
            }
        }
    }

    /// <summary>
    /// Clears the pending flag first, so if initialization leaves the dungeon disabled, a later
    /// level-up can still retry. Week listeners are notified only when the dungeon ended up
    /// enabled.
    /// </summary>
    private void EnterDungeon(ServerObjects.ServerObj_Response response) {
        m_TryingToEnable = false;
        Initialize(response.dungeonInfo);
        if (!IsDisabled() && m_WeekStateChangedAction != null) {
            m_WeekStateChangedAction.Invoke();
        }
    }

    /// <summary>
    /// Applies a server end time without the drift check done in UpdateServerTime. A zero or
    /// negative remainder locks the week.
    /// </summary>
    private void OnSetEndTime(ServerObjects.ServerObj_Response response) {
        if (response.dungeonInfo != null) {
			Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Set week {0} time {1}", m_Week, response.dungeonInfo.weekInfo.leftSecs));
            SetServerTime(response.dungeonInfo);
        }
    }

    public void SetEndTime(int seconds) {
    }

    /// <summary>
    /// Replaces all local state from a full server snapshot. A null snapshot or missing week info
    /// leaves the dungeon disabled and returns before touching any other state. Order matters here:
    /// the tier and floors must be stored before UpdateEnemies, because enemies are looked up by
    /// tier and by floor.
    /// </summary>
    public void Initialize(ServerObjects.DungeonInfo dungeonInfo) {
        if (dungeonInfo == null) {
            int level = BlitzHelper.currentUser.GetLevel();
            if (level < GSLevelUnlock.ByFeature("draft dungeon")) {
                Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Dungeon DISABLED player level {0}", level));
            } else {
                Debug.LogError("DraftDungeonManager.Initialize() Dungeon info should never be null");
            }
            m_Disabled = true;
            return;
        }
        if (dungeonInfo.weekInfo == null) {
            m_Disabled = true;
            Debug.LogError("DraftDungeonManager.Initialize() Week info should never be null");
            return;
        }
        m_Disabled = false;

        m_Week = dungeonInfo.week;
        
        m_FloorIndex = dungeonInfo.floorIndex;

        m_BattleIndex = dungeonInfo.battleIndex;

        // A pending reward belongs to the floor just finished, one below the current index. For
        // example, floor 3 with a reward pending marks floor 2.
        if (dungeonInfo.rewardAvailable)
        {
            m_FloorRewardsIndex = m_FloorIndex - 1;
        } else {
            m_FloorRewardsIndex = -1;
        }

        m_BestFloorIndex = dungeonInfo.deepestFloorIndex;

        m_BestBattleIndex = dungeonInfo.deepestBattleIndex;

        m_PvpTier = dungeonInfo.tier;

        m_Stuck = dungeonInfo.stuck;

        m_UsedCharacters.Clear();
        if (dungeonInfo.usingUnits != null) {
            foreach (ServerObjects.DungeonUnit dungeonUnit in dungeonInfo.usingUnits) {
                m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
            }
        }
        // Make a copy as we are modifying this list on the fly for fancy UI
        SaveCurrentUsedCharacters();

        m_Floors.Clear();
        if (dungeonInfo.floors != null) {
            foreach (ServerObjects.DungeonFloor dungeonFloor in dungeonInfo.floors) {
                GSDraftDungeonFloor floor = null;
                // Floor ids with no matching static entry are dropped. This means m_Floors can be
                // shorter than the server's list, and later indices shift down.
                if (GSDraftDungeonFloor.data.TryGetValue(dungeonFloor.floorID, out floor)) {
                    m_Floors.Add(floor);
                }
            }
        }
        UpdateEnemies();

        // Time is applied after enemies are built. A week that is already over locks immediately.
        SetServerTime(dungeonInfo);

        UpdateLastWeek(dungeonInfo);
        SortPlayers(dungeonInfo);

        Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Initialized week {0}, time {1}, weekly reward {2}", m_Week, m_Timer, m_LastWeeksReward));
    }

    void SetServerTime(ServerObjects.DungeonInfo dungeonInfo) {
        // The server's offset is subtracted from the remaining time, so 600 seconds left with a 5
        // second offset gives 595.
        m_Timer = dungeonInfo.weekInfo.leftSecs - dungeonInfo.weekInfo.timeOffsetSecs;
        m_LockTime = dungeonInfo.weekInfo.lockWeekSecs;
        // A remainder at or near zero starts the lock period right away instead of waiting for
        // Update to notice.
        if (m_Timer < Util.EPSILON) {
            m_Timer = 0;
            LockWeek();
        }
    }

    /// <summary>
    /// Used for periodic refreshes. A missing snapshot or missing week info is ignored, and the
    /// drift check is skipped while the local timer is zero.
    /// </summary>
    void UpdateServerTime(ServerObjects.DungeonInfo dungeonInfo) {
        if (dungeonInfo == null || dungeonInfo.weekInfo == null) {
            return;
        }
        float newTimer = dungeonInfo.weekInfo.leftSecs - dungeonInfo.weekInfo.timeOffsetSecs;
        // The offset doubles as the tolerance, so with a 5 second offset, a local 595 against a
        // server 588 logs a warning. The server value is applied either way.
        if (!Util.Approximately(m_Timer, 0) && Mathf.Abs(newTimer - m_Timer) > dungeonInfo.weekInfo.timeOffsetSecs) {
            // We should never see critically out of sync time.
            Debug.LogWarning(string.Format("DraftDungeonManager.UpdateTimer() Time {0} from server is out of sync with client {1}", newTimer, m_Timer));
        }
        UpdateTime(newTimer);
    }

    /// <summary>
    /// A positive time simply replaces the timer. Reaching zero locks the week and notifies
    /// listeners only on that transition, because a timer already at zero is left untouched and
    /// never relocks.
    /// </summary>
    void UpdateTime(float newTime) {
        if (newTime > Util.EPSILON) {
            m_Timer = newTime;
        } else if (!Util.Approximately(m_Timer, 0)) {
            LockWeek();
            m_Timer = 0;
            if (m_WeekStateChangedAction != null) {
                m_WeekStateChangedAction.Invoke();
            }
        }
    }

    /// <summary>
    /// Restarts the lock countdown at full length. It is also used to retry the new-week request
    /// after a failed switch.
    /// </summary>
    void LockWeek() {
		Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Locking week {0}", m_Week));
        m_LockedTimer = m_LockTime;
    }
    
    /// <summary>
    /// Last-week fields keep their previous values when the snapshot has no last-week block. A
    /// claimable reward also refreshes notifications.
    /// </summary>
    void UpdateLastWeek(ServerObjects.DungeonInfo dungeonInfo) {
        if (dungeonInfo.lastWeekUserInfo != null) {
            m_LastWeek = dungeonInfo.lastWeekUserInfo.week;
            m_LastFloorIndex = dungeonInfo.lastWeekUserInfo.deepestFloorIndex;
            m_LastBattleIndex = dungeonInfo.lastWeekUserInfo.deepestBattleIndex;
            m_LastWeeksReward = dungeonInfo.lastWeekUserInfo.weeklyRewardAvailable;
            if (m_LastWeeksReward) {
                AlertManager.UpdateDraftDungeonNotifications();
            }
            m_LastPvpTier = dungeonInfo.lastWeekUserInfo.tier;
        }
    }

    /// <summary>
    /// Resets progress locally at once, without waiting for the server, whose request has no
    /// callback. Both unit maps are emptied, so every unit becomes draftable again and the snapshot
    /// cannot bring old units back.
    /// </summary>
    public void StartOver() {
        ServerManager.Instance.SendMSG_draftDungeonStartOver(m_Week, null);
        m_FloorIndex = 0;
        m_BattleIndex = 0;
        m_FloorRewardsIndex = -1;
        m_Stuck = false;
        m_LastUsedCharacters.Clear();
        m_UsedCharacters.Clear();
        UpdateEnemies();
    }

    private void UpdateEnemies() {
        FindEnemiesForFloor(m_FloorIndex, m_Enemies);
    }

    /// <summary>
    /// Fills the given outer list with exactly MAX_BATTLES_PER_FLOOR inner lists, reusing existing
    /// ones, then fills each with the enemies for that group. The data tables use one-based
    /// numbers: group i+1 and floor number floorIndex+1. An invalid floor index logs an error and
    /// leaves every group empty, and a group without a matching difficulty row stays empty.
    /// </summary>
    public void FindEnemiesForFloor(int floorIndex, List<List<Character>> floorEnemies) {
        for (int i = 0; i < floorEnemies.Count; i++) {
            floorEnemies[i].Clear();
        }
        // Pads to the fixed group count so that indexing by battle index stays in range.
        for (int i = floorEnemies.Count; i < MAX_BATTLES_PER_FLOOR; i++) {
            floorEnemies.Add(new List<Character>(5));
        }
        if (floorIndex < 0 || floorIndex >= m_Floors.Count) {
            Debug.LogError(string.Format("DraftDungeonManager.FindEnemiesForFloor() No floor for index {0}", floorIndex));
            return;
        }

        GSDraftDungeonFloor currentFloor = m_Floors[floorIndex];
        for (int i = 0; i < floorEnemies.Count; i++) {
            GSDraftDungeonDifficulty difficulty = null;
            // The first matching row wins, so the data order decides which row is used if several
            // match.
            foreach (var item in GSDraftDungeonDifficulty.data.Values) {
                if (item.pvpTier == m_PvpTier && item.floorNumber == floorIndex + 1 && item.group == i + 1) {
                    difficulty = item;
                    break;
                }
            }
            if (difficulty == null) {
                Debug.LogError(string.Format("DraftDungeonManager.FindEnemiesForFloor() Not valid difficulty, pvp tier: {0} floor: {1} group: {2}", m_PvpTier, floorIndex, i));
                continue;
            }
            List<Character> enemyList = floorEnemies[i];
            float totalRar = 0;
            foreach (GSDraftDungeonEnemy enemy in GSDraftDungeonEnemy.data.Values) {
                if (Str.Equals(enemy.floorID, currentFloor.id) && enemy.group == i + 1) {
                    GSCharacter characterData = GSCharacter.ByClassID(enemy.classID);
                    // Each enemy is a fresh temporary unit built from its class template, then
                    // scaled by the difficulty row: its AI override, its defense adjusted by
                    // hpPercent, full health, and awakening keys.
                    Character characterFromDB = Character.FromCharacter(characterData, 0, 0, Character.TEMP_UNIT_ID, null, -1f, BattleInitChar.BossType.NotBoss, 0);
                    characterFromDB.useSkillsInSequence = false;
                    characterFromDB.aiOverride = difficulty.aiOverride;
                    characterFromDB.AdjustDefense(difficulty.hpPercent);
                    // Health is reset after AdjustDefense so the unit starts at its new maximum.
                    characterFromDB.hp = characterFromDB.maxHP;
                    // Adds awaken keys 1 through awakenLevel-1, so awakenLevel 3 applies keys 1
                    // and 2, and an awakenLevel of 1 or less applies none.
                    for (int il = 1; il <= difficulty.awakenLevel - 1; il++)
                    {
                        characterFromDB.AddUnitKey(AwakenDB.s_AwakenKeys[il], 1);
                    }
                    enemyList.Add(characterFromDB);

                    // The weight grows with rarity: rarity 1 gives 1.0, and rarity 3 gives 2.0.
                    float mult = 0.5f + 0.5f * characterFromDB.rarity;
                    characterFromDB.multiplier = mult;
                    totalRar += mult;
                }
            }
            // Normalizes the weights so a group's multipliers sum to 1. With weights 1.0 and 2.0,
            // the total is 3, giving 1/3 and 2/3. The group's shared power from the difficulty row
            // is set on every member.
            if (enemyList.Count > 0) {
                foreach (Character c in enemyList) {
                    c.multiplier /= totalRar;
                    c.powerOverride = difficulty.power;
                }
            }
        }
    }

    /// <summary>
    /// Skipped while locked or disabled. The reply refreshes time and ranks through OnGetInfo.
    /// </summary>
    public void UpdateRankings() {
        if (!IsLocked() && !IsDisabled()) {
			Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Request update week {0}, time {1}", m_Week, m_Timer));
            ServerManager.Instance.SendMSG_draftDungeonGetInfo(m_Week, OnGetInfo);
        }
    }

    /// <summary>
    /// Also serves as the callback for battle results. It refreshes only time and rankings, not the
    /// floor or battle indices. A reply for a different week logs an error but is still applied.
    /// </summary>
    private void OnGetInfo(ServerObjects.ServerObj_Response response) {
        if (response.dungeonInfo != null) {
			if (response.dungeonInfo.week != m_Week) {
				Debug.LogError(string.Format("DraftDungeonManager.OnGetNewWeek() Week {0} is the same as current {1}", response.dungeonInfo.week, m_Week));
			}
            UpdateServerTime(response.dungeonInfo);
			SortPlayers(response.dungeonInfo);
			if (m_DungeonChangedAction != null) {
				m_DungeonChangedAction.Invoke();
			}
        } else {
			Debug.LogError("DraftDungeonManager.OnGetInfo() No dungeon info");
        }
    }

    /// <summary>
    /// Current ranks are always rebuilt. Last week's ranks are rebuilt only when both last-week
    /// players and last-week info are present; otherwise the previous lists stay.
    /// </summary>
    private void SortPlayers(ServerObjects.DungeonInfo dungeonInfo) { 
        m_Rank = FillRanks(m_Ranks, dungeonInfo.players, dungeonInfo.tier);
        if (dungeonInfo.lastWeekPlayers != null && dungeonInfo.lastWeekUserInfo != null) {
            m_LastWeeksRank = FillRanks(m_LastRanks, dungeonInfo.lastWeekPlayers, dungeonInfo.lastWeekUserInfo.tier);
        }
    }

    /// <summary>
    /// Builds a list sorted by score, highest first, by insertion. A player whose score matches an
    /// existing entry joins that entry; otherwise a new entry goes before the first lower score, or
    /// at the end. Ranks then use competition numbering, so scores 12, 12 and 7 give ranks 1, 1 and
    /// 3. Returns the current user's rank, or 0 if they are not listed.
    /// </summary>
    private static int FillRanks(List<RankList> ranks, ServerObjects.DungeonPlayer[] players, int pvpTier) {
        ranks.Clear();
        foreach (var player in players) {
            int playerScore = GetPlayerScore(player);
            int insertIndex = 0;
            for (int i = 0; i < ranks.Count; i++) {
                RankList rank = ranks[i];
                if (playerScore == rank.m_Score) {
                    // Same depth and battle means same rank
                    rank.m_Players.Add(player);
                    // -1 marks the player as already placed, so no new entry is made.
                    insertIndex = -1;
                    break;
                } else if (playerScore > rank.m_Score) {
                    insertIndex = i;
                    break;
                } else {
                    // Keeps moving the insertion point past higher scores, ending at the end of
                    // the list when every existing score is higher.
                    insertIndex = i + 1;
                }
            }
            if (insertIndex >= 0) {
                RankList rank = new RankList();
                rank.m_FloorIndex = player.deepestFloorIndex;
                rank.m_BattleIndex = player.deepestBattleIndex;
                rank.m_Score = playerScore;
                rank.m_Players = new List<ServerObjects.DungeonPlayer>();
                rank.m_Players.Add(player);
                if (insertIndex < ranks.Count) {
                    ranks.Insert(insertIndex, rank);
                } else {
                    ranks.Add(rank);
                }
            }
        }
        int playerRank = 0;
        int currentRank = 1;
        for (int i = 0; i < ranks.Count; i++) {
            RankList rank = ranks[i];
            rank.m_Rank = currentRank;
            rank.m_Reward = GetWeeklyRewards(currentRank, pvpTier);
            if (playerRank == 0) {
                for (int j = 0; j < rank.m_Players.Count; j++) {
                    if (rank.m_Players[j].userID == BlitzHelper.currentUser.ID) {
                        playerRank = currentRank;
                        break;
                    }
                }
            }
            // Advances the rank by the number of players in the group, which produces the gap
            // after ties.
            currentRank += rank.m_Players.Count;
        }
        return playerRank;
    }

    /// <summary>
    /// Floor and battle fold into one ordered number. While battle indices stay below 5, any deeper
    /// floor outranks any battle on a shallower floor.
    /// </summary>
    public static int GetPlayerScore(ServerObjects.DungeonPlayer player) {
        return player.deepestFloorIndex * MAX_BATTLES_PER_FLOOR + player.deepestBattleIndex;
    }
    
    public int GetCurrentScore() {
        return m_FloorIndex * MAX_BATTLES_PER_FLOOR + m_BattleIndex;
    }

    public int GetHighScore() {
        return m_BestFloorIndex * MAX_BATTLES_PER_FLOOR + m_BestBattleIndex;
    }
    
    public int GetLastWeeksScore() {
        return m_LastFloorIndex * MAX_BATTLES_PER_FLOOR + m_LastBattleIndex;
    }

    /// <summary>
    /// Returns the rank of the group containing the player. An unlisted player gets one past the
    /// total player count, so with 7 listed players it returns 8.
    /// </summary>
    public int GetRank(int playerID) {
        int finalRank = 0;
        for (int i = 0; i < m_Ranks.Count; i++) {
            RankList rank = m_Ranks[i];
            finalRank += rank.m_Players.Count;
            for (int j = 0; j < rank.m_Players.Count; j++) {
                if (rank.m_Players[j].userID == playerID) {
                    return rank.m_Rank;
                }
            }
        }
        Debug.LogWarning("DraftDungeonManager.GetRank() Could not find player in ranks");
        // Didn't find the player, lowest rank
        return finalRank + 1;
    }

	/// <summary>
	/// Keys start at 1 for the current battle and cover only battles not yet fought. With battle
	/// index 2, keys 1, 2 and 3 map to groups 2, 3 and 4. The lists are the live cached ones, not
	/// copies.
	/// </summary>
	public Dictionary<int, List<Character>> GetEnemyGroups() {
        Dictionary<int, List<Character>> characters = new Dictionary<int, List<Character>>(MAX_BATTLES_PER_FLOOR);
        int count = 1;
        for (int i = m_BattleIndex; i < m_Enemies.Count; i++) {
            characters.Add(count, m_Enemies[i]);
            count++;
        }
        return characters;
    }

    /// <summary>
    /// Flattens the remaining groups, from the current battle onward, into one new list.
    /// </summary>
    public List<Character> GetEnemyList() {
        List<Character> characters = new List<Character>(MAX_BATTLES_PER_FLOOR * 5);
        for (int i = m_BattleIndex; i < m_Enemies.Count; i++) {
            characters.AddRange(m_Enemies[i]);
        }
        return characters;
    }
    
	/// <summary>
	/// Records the heroes' state, snapshots it, and reports the result to the server. The floor and
	/// battle indices are sent before they change, so the server receives the pre-advance values. A
	/// loss marks the run stuck; a win advances, and OnGetInfo later refreshes ranks and time.
	/// </summary>
	public void CompleteBattle(Dictionary<int, BattleCharacter> heroes, bool win)
    {
        if (m_Stuck) {
            Debug.LogError("DungeonManager.CompleteBattle() Player is stuck, dungeon needs to be reset before a battle can be completed");
            return;
        }
        if (IsLocked()) {
            Debug.LogError("DungeonManager.CompleteBattle() Dungeon is locked, player shouldn't be completing battles");
            return;
        }
        foreach (BattleCharacter bc in heroes.Values) {
            UpdateBattleCharacter(bc);
        }
        SaveCurrentUsedCharacters();
        ServerManager.Instance.SendMSG_draftDungeonBattleEnd(m_Week, m_FloorIndex, m_BattleIndex, win, UsedCharactersToList(), OnGetInfo);
        if (!win) {
            m_Stuck = true;
        } else {
            m_BattleIndex++;
            // Winning the fifth battle finishes the floor. For example, floor 2 battle 4 becomes
            // floor 3 battle 0, and floor 2's reward becomes claimable.
            if (m_BattleIndex >= MAX_BATTLES_PER_FLOOR) {
                m_FloorRewardsIndex = m_FloorIndex;
                m_FloorIndex++;
                m_BattleIndex = 0;
            }
            // Compared after advancing, so the best record follows the new position.
            if (GetCurrentScore() > GetHighScore()) {
                m_BestFloorIndex = m_FloorIndex;
                m_BestBattleIndex = m_BattleIndex;
            }
            // Refetches enemies after every win. On a new floor this rebuilds all groups; past the
            // last floor it logs an error and leaves the groups empty.
            UpdateEnemies();
        }
    }

    public bool IsDungeonComplete() {
        return m_FloorIndex >= m_Floors.Count;
    }

	/// <summary>
    /// Claims the reward of the last completed floor and returns it, or null if no reward is available.
    /// </summary>
    /// <param name="onRewardClaimed"></param>
    /// <returns></returns>
	public GSDraftDungeonReward ClaimFloorReward(System.Action<ServerObjects.ServerObj_Response> onRewardClaimed = null) {
        // Clears the pending index right away, without waiting for the server, then notifies
        // listeners. The returned reward is looked up locally using the current tier.
        if (m_FloorRewardsIndex < 0) {
            return null;
        }
        ServerManager.Instance.SendMSG_draftDungeonClaimReward(m_Week, onRewardClaimed);
		GSDraftDungeonReward reward = GetFloorRewards(m_FloorRewardsIndex);
        m_FloorRewardsIndex = -1;
		if (m_DungeonChangedAction != null) {
			m_DungeonChangedAction.Invoke();
		}
		return reward;
    }

    /// <summary>
    /// Returns the reward row for last week's rank and tier. The available flag is cleared before
    /// the request, so a second claim is refused even if the lookup then finds nothing.
    /// </summary>
    public GSDraftDungeonWeeklyReward ClaimWeeklyReward(System.Action<ServerObjects.ServerObj_Response> onRewardClaimed = null) {
        if (!m_LastWeeksReward) {
            Debug.LogError("DungeonManager.ClaimWeeklyReward() Reward not available");
            return null;
        }
		Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Claim weekly reward week {0}, reward from week {1}", m_Week, m_LastWeek));
        m_LastWeeksReward = false;
		ServerManager.Instance.SendMSG_draftDungeonClaimWeeklyReward(m_Week, onRewardClaimed);
		GSDraftDungeonWeeklyReward reward = GetWeeklyRewards(m_LastWeeksRank, m_LastPvpTier);
        if (reward == null) {
            Debug.LogError(string.Format("DungeonManager.ClaimWeeklyReward() Couldn't find reward for rank {0} and tier {1}", m_LastWeeksRank, m_LastPvpTier));
        }
		return reward;
    }
    
    /// <summary>
    /// Creates an entry for a hero not yet recorded, then overwrites its health fraction and death
    /// flag from the battle state. It also stores each active skill's cooldown by skill id. Passive
    /// skills are not stored, so ApplyCooldowns leaves them alone.
    /// </summary>
    public void UpdateBattleCharacter(BattleCharacter bc) {
        ServerObjects.DungeonUnit dungeonUnit = null;
        if (!m_UsedCharacters.TryGetValue(bc.character.unitID, out dungeonUnit)) {
            dungeonUnit = new ServerObjects.DungeonUnit();
            dungeonUnit.unitID = bc.character.unitID;
            dungeonUnit.died = false;
            dungeonUnit.discarded = false;
            m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
        }
        // Stored as a fraction of max health, from 0 to 1.
        dungeonUnit.hpPct = bc.character.hp / bc.character.maxHP;
        dungeonUnit.died = bc.character.isDead;
        if (dungeonUnit.skills == null) {
            dungeonUnit.skills = new Dictionary<string, int>(5);
        }
        foreach (Skill skill in bc.character.skills) {
            if (skill.isPassive) {
                continue;
            }
            if (dungeonUnit.skills.ContainsKey(skill.skillID)) {
                dungeonUnit.skills[skill.skillID] = skill.currentCooldown;
            } else {
                dungeonUnit.skills.Add(skill.skillID, skill.currentCooldown);
            }
        }
    }

    /// <summary>
    /// Adds a unit at full health if it is absent. An existing entry is left as it is, so drafting
    /// a unit again does not heal or revive it.
    /// </summary>
    public void DraftCharacter(Character character) {
        ServerObjects.DungeonUnit dungeonUnit = null;
        if (!m_UsedCharacters.TryGetValue(character.unitID, out dungeonUnit)) {
            dungeonUnit = new ServerObjects.DungeonUnit();
            dungeonUnit.unitID = character.unitID;
            dungeonUnit.died = false;
            dungeonUnit.discarded = false;
            dungeonUnit.hpPct = 1;
            m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
        }
    }

    /// <summary>
    /// Marks a unit as discarded, creating its entry at full health if absent, so it leaves the
    /// draft list and the available count.
    /// </summary>
    public void DiscardCharacter(Character c) {
        ServerObjects.DungeonUnit dungeonUnit = null;
        if (!m_UsedCharacters.TryGetValue(c.unitID, out dungeonUnit)) {
            dungeonUnit = new ServerObjects.DungeonUnit();
            dungeonUnit.unitID = c.unitID;
            dungeonUnit.hpPct = 1;
            dungeonUnit.died = false;
            m_UsedCharacters.Add(dungeonUnit.unitID, dungeonUnit);
        }
        dungeonUnit.discarded = true;
    }

    /// <summary>
    /// Lists the user's units not yet in the run, minus the heroes already chosen: the pre-battle
    /// selection during the initial draft, or the heroes on the battlefield otherwise. The result
    /// is sorted by display power, ascending.
    /// </summary>
    public List<Character> GenerateAvailableDraftList(bool initialDraft) {
        List<Character> availableList = new List<Character>(BlitzHelper.currentUser.units.Count);
        foreach (Character c in BlitzHelper.currentUser.units.Values) {
            if (!m_UsedCharacters.ContainsKey(c.unitID)) {
                availableList.Add(c);
            }
        }
        if (initialDraft) {
            for (int i = 0; i < BattleInitData.heroes.Count; i++) {
                if (availableList.Contains(BattleInitData.heroes[i])) {
                    availableList.Remove(BattleInitData.heroes[i]);
                }
            }
        } else {
            availableList.RemoveAll(x => BattleManager.Instance().characterManager.heroes.ContainsKey(x.unitID));
        }
        return availableList.OrderBy(x => x.displayPower).ToList<Character>();
    }

    /// <summary>
    /// Lists units not yet in the run, weakest display power first, without excluding any current
    /// selection.
    /// </summary>
    public List<Character> GetDraftList() {
        List<Character> availableList = new List<Character>(BlitzHelper.currentUser.units.Count);
        foreach (Character c in BlitzHelper.currentUser.units.Values) {
            if (!m_UsedCharacters.ContainsKey(c.unitID)) {
                availableList.Add(c);
            }
        }
        return availableList.OrderBy(x => x.displayPower).ToList<Character>();
    }

    /// <summary>
    /// Counts the units not lost to death or discard. A unit that was drafted and is still alive
    /// stays counted.
    /// </summary>
    public int GetAvailableHeroCount() {
        int count = BlitzHelper.currentUser.units.Count;
        foreach (ServerObjects.DungeonUnit dungeonUnit in m_UsedCharacters.Values) {
            if (dungeonUnit.died || dungeonUnit.discarded) {
                count--;
            }
        }
        return count;
    }

	/// <summary>
	/// If the floor has no reward, returns an empty list.
	/// </summary>
	/// <param name="floorIndex"></param>
	/// <param name="showReplayRewards"></param>
	/// <returns></returns>
    //Centralized function to get all the items of a floor for the player to receive as their reward for defeating the floor
    public List<CraftingDB.QuantityChanceItem> GetFloorItems(int floorIndex, bool showReplayRewards = true) {
        // Coins always come first. Items and character tokens are added only when replay rewards
        // are not requested, or when the floor is at or beyond the best floor index.
        List<CraftingDB.QuantityChanceItem> list = new List<CraftingDB.QuantityChanceItem>();

        GSDraftDungeonReward reward = GetFloorRewards(floorIndex);
        if (reward == null) {
            return list;
        }
        CraftingDB.QuantityChanceItem coinsReward = new CraftingDB.QuantityChanceItem(GSItem.GetCurrency(LocalUser.CurrencyEnum.coins, reward.coins), 1, reward.coins, reward.coins, LocalUser.CurrencyEnum.none);
        list.Add(coinsReward);

        GSDraftDungeonFloor floor = Singleton<DraftDungeonManager>.Instance.GetFloor(floorIndex);
        if (floor != null) {
            //If the floor to check is the furthest the player has achieved, show the rewards instead of the replay reward
            if (!showReplayRewards || floorIndex >= Singleton<DraftDungeonManager>.Instance.GetBestFloorIndex()) {
                list.AddRange(CraftingDB.FlattenItemQC(reward.itemID));

                for (int i = 0; i < reward.tokenChances.Length; i++) {
                    float chance = reward.tokenChances[i];
                    if (chance < Util.EPSILON) {
                        continue;
                    }
                    // Each token chance becomes a quantity range from its ceiling minus one up to
                    // its ceiling. Chance 1.5 gives 1 to 2, and chance 0.3 gives 0 to 1.
                    int max = Mathf.CeilToInt(chance);
                    // The position in tokenChances is read as the token rarity, and every token of
                    // that rarity matching the floor's reward type is listed.
                    GSDraftDungeonToken.Rarity rarity = (GSDraftDungeonToken.Rarity)i;
                    foreach (GSDraftDungeonToken token in GSDraftDungeonToken.data.Values) {
                        if (token.rewardType == floor.rewardType && token.rarity == rarity) {
                            GSCharacter character = null;
                            if (GSCharacter.data.TryGetValue(token.characterID, out character)) {
                                CraftingDB.QuantityChanceItem charTokenReward = new CraftingDB.QuantityChanceItem(ItemDB.GetItem(character.tokenItemID), 1f, max - 1, max, LocalUser.CurrencyEnum.none);
                                list.Add(charTokenReward);
                            }
                        }
                    }
                }
            }
        }
        
        return list;
    }

    public GSDraftDungeonReward GetCurrentFloorRewards() { return GetFloorRewards(m_FloorIndex); }

    /// <summary>
    /// Looks up the first reward row for the one-based floor number and the current tier. An index
    /// past the floors returns null silently, while a missing row logs an error and returns null.
    /// </summary>
    public GSDraftDungeonReward GetFloorRewards(int floorIndex) {
        if (floorIndex >= m_Floors.Count) {
            return null;
        }
        GSDraftDungeonFloor floor = m_Floors[floorIndex];
        GSDraftDungeonReward rewards = null;
        foreach (GSDraftDungeonReward item in GSDraftDungeonReward.data.Values) {
            if (item.floorNumber == floorIndex+1 && item.pvpTier == m_PvpTier) {
                rewards = item;
                break;
            }
        }
        if (rewards == null) {
            Debug.LogError(string.Format("DraftDungeonManager.GetFloorRewards() Cannot find reward for floor index {0}, reward type {1}, and pvp tier {2}", floorIndex, floor.rewardType, m_PvpTier));
        }
        return rewards;
    }

    public GSDraftDungeonWeeklyReward GetCurrentWeeklyRewards() { return GetWeeklyRewards(m_Rank, m_PvpTier); }
    
    public GSDraftDungeonWeeklyReward GetPlayersWeeklyRewards(int playerID) { return GetWeeklyRewards(GetRank(playerID), m_PvpTier); }
    
    public GSDraftDungeonWeeklyReward GetWeeklyRewards(int rank) { return GetWeeklyRewards(rank, m_PvpTier); }
    /// <summary>
    /// Skips rows of another tier or with a rank below the requested one, then returns the first
    /// remaining row in data enumeration order. When no row qualifies, an error is logged and null
    /// is returned.
    /// </summary>
    public static GSDraftDungeonWeeklyReward GetWeeklyRewards(int rank, int pvpTier) {        
        GSDraftDungeonWeeklyReward reward = null;
        foreach (GSDraftDungeonWeeklyReward item in GSDraftDungeonWeeklyReward.data.Values) {
            if (item.pvpTier != pvpTier || item.rank < rank) {
                continue;
            }
            if (reward == null || reward.rank < item.rank) {
                reward = item;
                break;
            }
        }

        if (reward == null) {
            Debug.LogError(string.Format("DraftDungeonManager.GetWeeklyRewards() Cannot find reward for rank {0} and tier {1}", rank, pvpTier));
        }
        return reward;
    }

    /// <summary>
    /// Snapshots the current units before telling the server the battle has begun, so FleeBattle
    /// can restore this exact state.
    /// </summary>
    public void StartBattle() {
        SaveCurrentUsedCharacters();
        ServerManager.Instance.SendMSG_draftDungeonBattleStart(m_Week, m_FloorIndex, m_BattleIndex, UsedCharactersToList(), null);
    }

    /// <summary>
    /// Discards changes made since the last snapshot by rebuilding the used units from cloned
    /// copies. Because the snapshot itself is untouched, it can be restored again by a later flee.
    /// </summary>
    public void FleeBattle() {
        m_UsedCharacters.Clear();
        foreach (var item in m_LastUsedCharacters) {
            m_UsedCharacters.Add(item.Key, ServerObjects.DungeonUnit.Clone(item.Value));
        }
    }

    /// <summary>
    /// Cloning keeps later edits to the live units from changing the snapshot.
    /// </summary>
    void SaveCurrentUsedCharacters() {
        m_LastUsedCharacters.Clear();
        foreach (var item in m_UsedCharacters) {
            m_LastUsedCharacters.Add(item.Key, ServerObjects.DungeonUnit.Clone(item.Value));
        }
    }

    /// <summary>
    /// On regaining focus, first applies the real time that has passed, then asks the server for
    /// its time unless the dungeon is disabled, locked, or in a battle test.
    /// </summary>
    void OnApplicationFocus(bool focused) {
        if (focused) {
            // update the dungeon because time might have passed!
            UpdateTime();
			Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> RETURNED week {0}, time {1}, lock {2}", m_Week, m_Timer, m_LockedTimer));
            if (!IsDisabled() && !IsLocked() && !BattleInitData.isBattleTest) {
                ServerManager.Instance.SendMSG_draftDungeonGetInfo(m_Week, OnFocusUpdateServerTime);
            }
        } else {
			Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> LOST FOCUS week {0}, time {1}, lock {2}", m_Week, m_Timer, m_LockedTimer));
		}
    }

    private void OnFocusUpdateServerTime(ServerObjects.ServerObj_Response obj) {
        if (obj.dungeonInfo != null) {
            UpdateServerTime(obj.dungeonInfo);
        }
    }

    void Update() {
        UpdateTime();
    }

    /// <summary>
    /// Advances the stamp before the disabled check, so enabling later does not apply all the time
    /// spent disabled in one step. While the week runs, its time counts down; once it reaches zero,
    /// the lock counts down; when the lock ends, a single new-week request is sent, and
    /// m_WeekSwitching keeps the dungeon locked until the reply.
    /// </summary>
    private void UpdateTime() {
        float prevTime = m_TimeStamp;
        m_TimeStamp = Time.realtimeSinceStartup;
        float timeStep = m_TimeStamp - prevTime;
        if (m_Disabled) {
            return;
        }
		if (!Util.Approximately(m_Timer, 0)) {
			UpdateTime(m_Timer - timeStep);
		} else if (!Util.Approximately(m_LockedTimer, 0)) {
			float lockTime = m_LockedTimer - timeStep;
			// The lock is zeroed before sending, so the next frame finds both timers at zero and
			// sends nothing more.
			if (lockTime < Util.EPSILON) {
				Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Week over {0}, try to start new week...", m_Week));
				m_LockedTimer = 0;
				m_WeekSwitching = true;
				ServerManager.Instance.SendMSG_draftDungeonNewWeek(m_Week, OnGetNewWeek);
            } else {
                m_LockedTimer = lockTime;
            }
        }
        // This only logs. Steps longer than about a second, such as after a pause, are still
        // applied in full.
        if (timeStep > 1.01f) {
			Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Big time step {0},  timeStamp {1}, last {2}, week {3}, time {4}, lock {5}", timeStep, m_TimeStamp, prevTime, m_Week, m_Timer, m_LockedTimer));
        }
    }

    /// <summary>
    /// Clears the switching flag first. A missing or same-week reply restarts the lock, so another
    /// request follows when it runs out. A new week rebuilds everything through Initialize and
    /// notifies listeners.
    /// </summary>
    private void OnGetNewWeek(ServerObjects.ServerObj_Response response) {
        m_WeekSwitching = false;
        if (response.dungeonInfo == null) {
            Debug.LogError("DraftDungeonManager.OnGetNewWeek() No dungeon info");
            LockWeek();
            return;
        }
		if (response.dungeonInfo.week == m_Week) {
			Debug.LogError("DraftDungeonManager.OnGetNewWeek() Week " + m_Week + " is the same as current");
			LockWeek();
			return;
		}
		Debug.Log(string.Format("<color=blue>[DRAFT DUNGEON MANAGER]</color> Week {0} ending, starting new week {1}!", m_Week, response.dungeonInfo.week));
		Initialize(response.dungeonInfo);
		if (m_WeekStateChangedAction != null) {
			m_WeekStateChangedAction.Invoke();
		}
    }

	/// <summary>
	/// Copies stored cooldowns back onto the heroes for skills that were recorded. Units or skills
	/// without entries keep their current cooldowns.
	/// </summary>
	public void ApplyCooldowns(Dictionary<int, BattleCharacter> chars) {
        foreach (BattleCharacter c in chars.Values) {
            ServerObjects.DungeonUnit dungeonUnit = null;
            if (m_UsedCharacters.TryGetValue(c.character.unitID, out dungeonUnit) && dungeonUnit.skills != null) {
                foreach (Skill s in c.character.skills) {
                    if (dungeonUnit.skills.ContainsKey(s.skillID)) {
                        s.currentCooldown = dungeonUnit.skills[s.skillID];
                    }
                }
            }
        }
    }
    #endregion
}
