using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;

/// <summary>
/// The player's daily goals (LocalUser.activeQuests) and achievements: which are shown, the
/// progress the client counts itself (damage, potions, quick loot, joining a guild), refreshing
/// and collecting through the server, and the alerts for new and finished goals.
/// </summary>
public class QuestManager
{
	/// <summary>
	/// Goal types (QuestDaily.goalType / GSAchievement.goalType). The server counts the daily goals
	/// of battles won (1) and summons (2); the client counts the others, achievements included.
	/// </summary>
	public const int GOAL_SUMMON = 2, GOAL_DEAL_DAMAGE = 10, GOAL_USE_POTIONS = 11, GOAL_QUICK_LOOT = 12, GOAL_JOIN_GUILD = 13, GOAL_COLLECT_GOALS = 14;
	const string SEEN_KEY = "SeenQuestIDs";

	static QuestManager s_Instance;
	public static QuestManager Instance { get { if (s_Instance == null) s_Instance = new QuestManager(); return s_Instance; } }

	public static event Action<List<ActiveQuest>> onQuestsUpdated;
	public static event Action<ActiveQuest> onQuestCollected;

	/// <summary>Damage of the current battle per side: caster, then target, then amount.</summary>
	Dictionary<BattleCharacter, Dictionary<BattleCharacter, float>> m_PlayerDamage = new Dictionary<BattleCharacter, Dictionary<BattleCharacter, float>>();
	Dictionary<BattleCharacter, Dictionary<BattleCharacter, float>> m_EnemyDamage = new Dictionary<BattleCharacter, Dictionary<BattleCharacter, float>>();
	bool m_Watching;

	public void Init()
	{
		ClearDamageData();
	}

	public IEnumerable<ActiveQuest> GetVisibleQuests()
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user == null || user.activeQuests == null)
			return new List<ActiveQuest>();
		int level = user.GetLevel();
		long now = DBTimeHelper.GetCurrentDBTimestamp();
		return user.activeQuests.Where(q =>
		{
			DB.QuestDB.QuestDaily data = q.GetQuestData();
			return data != null && (q.expireTs <= 0 || q.expireTs > now) && level >= data.minLvl && (data.maxLvl <= 0 || level <= data.maxLvl);
		}).ToList();
	}

	public IEnumerable<ActiveQuest> GetVisibleAchievements()
	{
		return Singleton<AchievementManager>.Instance.GetActiveAchievementsAsQuests();
	}

	/// <summary>The visible goals the player has not seen yet.</summary>
	public List<ActiveQuest> GetNewQuests()
	{
		HashSet<int> seen = SeenIDs();
		return GetVisibleQuests().Where(q => !seen.Contains(q.ID)).ToList();
	}

	public void UpdateNotifications(List<ActiveQuest> newQuests)
	{
		foreach (ActiveQuest q in newQuests)
			AlertManager.Notify(q.ID, 1, AlertManager.AlertType.New, AlertManager.AlertCategory.DailyQ);
		foreach (ActiveQuest q in GetVisibleQuests().Where(x => x.IsComplete()))
			AlertManager.Notify(q.ID, 1, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.VillageCategory);
	}

	/// <summary>
	/// Marks the visible goals seen (only the seen ones still shown are kept) and clears the "new"
	/// alerts of both tabs, or of the one given.
	/// </summary>
	public void MarkQuestsSeen(AlertManager.AlertCategory? category = null)
	{
		HashSet<int> seen = SeenIDs();
		List<ActiveQuest> visible = GetVisibleQuests().ToList();
		seen.IntersectWith(visible.Select(q => q.ID));
		if (category != AlertManager.AlertCategory.Achievement)
			seen.UnionWith(visible.Select(q => q.ID));
		BlitzPlayerPrefs.SetString(SEEN_KEY, string.Join(",", seen.Select(x => x.ToString()).ToArray()));
		if (category != AlertManager.AlertCategory.Achievement)
			AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.DailyQ, true);
		if (category != AlertManager.AlertCategory.DailyGoal)
			AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.AchievementQ, true);
	}

	HashSet<int> SeenIDs()
	{
		HashSet<int> seen = new HashSet<int>();
		string saved = BlitzPlayerPrefs.GetString(SEEN_KEY, null);
		if (!string.IsNullOrEmpty(saved))
		{
			foreach (string s in saved.Split(','))
			{
				int id;
				if (int.TryParse(s, out id))
					seen.Add(id);
			}
		}
		return seen;
	}

	/// <summary>
	/// Asks the server for the current goals; they replace the user's (unknown quest IDs dropped).
	/// </summary>
	public void RefreshQuestList(Action<List<ActiveQuest>> onRefreshed)
	{
		ServerManager.Instance.SendMSG_getDailyQuests(response =>
		{
			if (response != null && response.success && response.activeQuests != null)
				SetQuests(response.activeQuests.Where(q => DB.QuestDB.QuestExists(q.questID)).ToArray());
			List<ActiveQuest> quests = BlitzHelper.currentUser.activeQuests == null ? new List<ActiveQuest>() : BlitzHelper.currentUser.activeQuests.ToList();
			if (onRefreshed != null)
				onRefreshed(quests);
		});
	}

	/// <summary>
	/// Claims a finished goal's rewards. On success the goal leaves the list and every "collect
	/// goals" goal moves one step. The callback always gets the response.
	/// </summary>
	public void CollectQuest(ActiveQuest quest, Action<ServerObj_Response> onCollected)
	{
		ServerManager.Instance.SendMSG_claimQuestReward(quest.ID, response =>
		{
			if (response != null && response.success)
			{
				LocalUser user = BlitzHelper.currentUser;
				if (user.activeQuests != null)
					SetQuests(user.activeQuests.Where(q => q.ID != quest.ID).ToArray());
				AddProgress(GOAL_COLLECT_GOALS, 1, null);
				if (onCollected != null)
					onCollected(response);
				if (onQuestCollected != null)
					onQuestCollected(quest);
			}
			else if (onCollected != null)
				onCollected(response);
		});
	}

	void SetQuests(ActiveQuest[] quests)
	{
		BlitzHelper.currentUser.activeQuests = quests;
		if (onQuestsUpdated != null)
			onQuestsUpdated(quests.ToList());
	}

	/// <summary>
	/// Adds amount steps to each goal and achievement of the type whose requirements the hero
	/// meets (any hero when null), then sends the goals' new progress to the server.
	/// </summary>
	void AddProgress(int goalType, int amount, Character hero)
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user == null || amount <= 0)
			return;
		List<ActiveQuest> updated = new List<ActiveQuest>();
		if (user.activeQuests != null)
		{
			foreach (ActiveQuest q in user.activeQuests)
			{
				DB.QuestDB.QuestDaily data = q.GetQuestData();
				if (data == null || data.goalType != goalType || q.IsComplete() || !Meets(hero, data.reqClass, data.reqProperty))
					continue;
				q.progress = Math.Min(1f, q.progress + (float)amount / Math.Max(1, data.num));
				updated.Add(q);
			}
		}
		foreach (ActiveQuest a in GetVisibleAchievements().ToList())
		{
			GSAchievement data = GSStaticData<GSAchievement>.ByID(a.achievementID);
			if (data != null && data.goalType == goalType && Meets(hero, data.reqClass, data.reqProperty))
				Singleton<AchievementManager>.Instance.RecordProgress(a.achievementID, amount);
		}
		if (updated.Count == 0)
			return;
		ServerManager.Instance.SendMSG_setDailyGoalProgress(updated.Select(q => new ServerManager.GoalProgressObj(q.ID, q.progress)).ToArray());
		if (onQuestsUpdated != null)
			onQuestsUpdated(updated);
		UpdateNotifications(new List<ActiveQuest>());
	}

	static bool Meets(Character hero, int reqClass, string reqProperty)
	{
		if (hero == null)
			return reqClass <= 0 && string.IsNullOrEmpty(reqProperty);
		return (reqClass <= 0 || hero.classID == reqClass) && (string.IsNullOrEmpty(reqProperty) || reqProperty == hero.affinity);
	}

	/// <summary>Starts counting damage for the battle that is starting; it is handed in when it ends.</summary>
	public void WatchBattle()
	{
		ClearDamageData();
		if (!m_Watching)
		{
			BattleManager.onBattleOver += OnBattleOver;
			m_Watching = true;
		}
	}

	void OnBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
	{
		BattleManager.onBattleOver -= OnBattleOver;
		m_Watching = false;
		foreach (KeyValuePair<BattleCharacter, Dictionary<BattleCharacter, float>> kv in m_PlayerDamage)
			AddProgress(GOAL_DEAL_DAMAGE, (int)kv.Value.Values.Sum(), kv.Key.character);
	}

	public void OnDamageApplied(BattleCharacter caster, BattleCharacter target, int amount)
	{
		if (caster == null || target == null || amount <= 0)
			return;
		Dictionary<BattleCharacter, Dictionary<BattleCharacter, float>> side = caster.isHeroTeam ? m_PlayerDamage : m_EnemyDamage;
		Dictionary<BattleCharacter, float> byTarget;
		if (!side.TryGetValue(caster, out byTarget))
			side[caster] = byTarget = new Dictionary<BattleCharacter, float>();
		float sum;
		byTarget.TryGetValue(target, out sum);
		byTarget[target] = sum + amount;
	}

	/// <summary>true: the player's side; false: the enemy's.</summary>
	public Dictionary<BattleCharacter, Dictionary<BattleCharacter, float>> GetDamageDealt(bool playerSide)
	{
		return playerSide ? m_PlayerDamage : m_EnemyDamage;
	}

	public void ClearDamageData()
	{
		m_PlayerDamage.Clear();
		m_EnemyDamage.Clear();
	}

	public void PotionsConsumed(Character character, int potionCount)
	{
		AddProgress(GOAL_USE_POTIONS, potionCount, character);
	}

	public void OnBattleQuickLooted(int battleID)
	{
		AddProgress(GOAL_QUICK_LOOT, 1, null);
	}

	/// <summary>
	/// Joining a guild also earns the "joinGuildQuestKey" key (the guild ticker stops asking for it).
	/// </summary>
	public void OnGuildJoinedOrCreated()
	{
		int key = GSProperties.ByIdAsInt("joinGuildQuestKey");
		LocalUser user = BlitzHelper.currentUser;
		if (key > 0 && user != null && !user.HasKey(key))
		{
			user.keys[key] = 1;
			ServerManager.Instance.SendMSG_addKey(key, false);
		}
		AddProgress(GOAL_JOIN_GUILD, 1, null);
	}
}
