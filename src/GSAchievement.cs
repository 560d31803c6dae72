/*
 * Static achievement definition loaded through GSStaticData, with defaults for fields left unset.
 * QuestDataFromAchievementID adapts a definition into a QuestDB.QuestDaily and caches one per
 * achievement id, and OnClearStaticCache drops that cache along with the base cache.
 */
using System.Collections.Generic;
using DB;
using Core;
using Newtonsoft.Json;
using System;

[System.Serializable]
public class GSAchievement : GSStaticData<GSAchievement> {
	public string name = Str.EMPTY;
	public int goalType = -1;
	public string description = Str.EMPTY;
	public int num = 1;
	public string reqProperty = Str.EMPTY;
	public int reqClass = -1;
	public int reqBattleDifficulty = -1;
	public string icon = Str.EMPTY;

	/// <summary>
	/// Keyed by achievement id; entries stay until OnClearStaticCache runs.
	/// </summary>
	private static Dictionary<string, QuestDB.QuestDaily> s_QuestData = new Dictionary<string, QuestDB.QuestDaily>();
	
	public static QuestDB.QuestDaily QuestDataFromAchievementID(string achievementID)
	{
		if (s_QuestData.ContainsKey(achievementID))
			return s_QuestData[achievementID];
		
		// Unknown ids return null and aren't cached, so they are looked up again on each call.
		if (!GSStaticData<GSAchievement>.data.ContainsKey(achievementID))
			return null;

		GSAchievement staticAchievement = GSStaticData<GSAchievement>.data[achievementID];
		
		var questData = new QuestDB.QuestDaily();
		questData.name = staticAchievement.name;
		questData.description = staticAchievement.description;
		// Marks the entry as an achievement; quest fields with no achievement counterpart get
		// fixed values and an empty reward list.
		questData.isAchievement = 1;
		questData.goalType = staticAchievement.goalType;
		questData.num = staticAchievement.num;
		questData.reqProperty = staticAchievement.reqProperty;
		questData.reqClass = staticAchievement.reqClass;
		questData.reqBattleDifficulty = staticAchievement.reqBattleDifficulty;
		questData.icon = staticAchievement.icon;
		questData.ID = -1;
		questData.type = -1;
		questData.var3 = -1;
		questData.minLvl = 0;
		questData.maxLvl = int.MaxValue;
		questData.weight = -1;
		questData.displayKey = -1;
		questData.smallName = string.Empty;
		questData.rewardItemIDs = new List<int>();
		s_QuestData.Add(achievementID, questData);

		return questData;
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		
		s_QuestData.Clear();
	}
}
