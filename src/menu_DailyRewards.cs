/*
 * Shows the daily login reward calendar and plays the reward sequence for the day just claimed.
 * SetDailyRewardsResponse keeps a server response in static state when it carries rewards, and
 * OnEnterVillage queues this menu once for that response. Setup parses the response's reward JSON,
 * picks the first-time or standard layout, fills the reward list and loads the featured hero into
 * the village's hero window. The first close request then runs the reward sequence instead of
 * closing, and the menu closes after it ends.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class menu_DailyRewards : GameMenu, IGameMenu
{
	public static string DAILY_REWARDS_REQUIRED_KEY_PROPERTY = "daily rewards required key";

	/// <summary>
	/// Players with at most this many total days see the short first-time calendar; everyone else
	/// sees up to DAY_COUNT entries.
	/// </summary>
	private static readonly int FIRST_TIME_DAY_COUNT = 7;

	private static readonly int DAY_COUNT = 18;

	/// <summary>
	/// Holds the response waiting to be shown; s_DailyRewardsShown stops OnEnterVillage from
	/// queueing it again until a new rewarding response arrives.
	/// </summary>
	private static ServerObj_Response s_DailyRewardsResponse;

	private static bool s_DailyRewardsShown;

	[SerializeField]
	private ScrollBox rewardListStandard;

	[SerializeField]
	private ScrollBox rewardListFirstTime;

	[SerializeField]
	private GameObject panelStandard;

	[SerializeField]
	private GameObject panelFirstTime;

	[SerializeField]
	private RectTransform heroWindowStandard;

	[SerializeField]
	private RectTransform heroWindowFirstTime;

	[SerializeField]
	private GameObject[] m_MissedDayExMarks;

	private ScrollBox rewardList;

	private bool firstTime;

	private float endTime;

	private int lastClaimedDay;

	/// <summary>
	/// Becomes false once Setup finds reward JSON. While it is false, CloseMenu plays the reward
	/// sequence instead of closing.
	/// </summary>
	private bool isCloseable = true;

	private static bool RewardsGiven(ServerObj_Response dailyRewardsResponse)
	{
		// A response counts as rewarding when it added any items, currency or units.
		return dailyRewardsResponse.itemsAdded != null || dailyRewardsResponse.curAdded != null || dailyRewardsResponse.unitsAdded != null;
	}

	public static void SetDailyRewardsResponse(ServerObj_Response response)
	{
		Debug.Log(Core.Str.Build("Daily Rewards: Time to next ", TimeStringConverter.SecToString(response.remainingSecsUntilNextDay, TimeStringConverter.timeFormat.hourMinSec_Dashes)));
		if (RewardsGiven(response))
		{
			Debug.Log("Daily Rewards: REWARD AVAILABLE!");
			s_DailyRewardsResponse = response;
			s_DailyRewardsShown = false;
		}
	}

	public void Setup(ServerObj_Response dailyRewardsResponse)
	{
		panelStandard.SetActive(false);
		panelFirstTime.SetActive(false);
		StartCoroutine(SetupSequence(dailyRewardsResponse));
	}

	private IEnumerator SetupSequence(ServerObj_Response dailyRewardsResponse)
	{
		if (dailyRewardsResponse == null)
		{
			CloseMenu();
			yield break;
		}
		if (Core.Str.IsEmpty(dailyRewardsResponse.dailyRewardJson))
		{
			CloseMenu();
			yield break;
		}
		isCloseable = false;
		GSCharacter heroData = null;
		ResetTimerManager.DailyRewardJsonObject dailyReward = DeserializeyRewardJson(dailyRewardsResponse);
		// The days since the last claim set how many missed-day marks show. For example, realDay 5
		// with dayClaimed 3 gives diff 2, lighting marks 0 and 1, while a diff of 0 or less lights
		// none.
		int diff = dailyReward.realDay - dailyReward.dayClaimed;
		for (int i = 0; i < m_MissedDayExMarks.Length; i++)
		{
			m_MissedDayExMarks[i].SetActive(i <= diff - 1);
		}
		// The featured hero comes from the summon key's summon group.
		GSSummonKey key = GSStaticData<GSSummonKey>.ByID(dailyReward.GSSummonKeyID);
		GSSummonGroup group = GSSummonGroup.BySummonGroupID(key.summonGroupID);
		heroData = GSStaticData<GSCharacter>.ByID(group.characterID);
		BlitzPlayerPrefs.SetString(ResetTimerManager.dailyRewardPrefKey, dailyRewardsResponse.dailyRewardJson);
		Singleton<NotificationManager>.Instance.SetupDailyRewardNotification();
		if (heroData != null)
		{
			VillageManager.Instance.m_DailyRewardsHeroWindow.LoadHero(heroData);
		}
	}

	public IEnumerator DoRewardSequence()
	{
		bool rewardsGiven = RewardsGiven(s_DailyRewardsResponse);
		if (rewardsGiven)
		{
			yield return new WaitForSeconds(0.5f);
			// Animates the list entry for the last claimed day, the same entry FillRewardSection
			// flagged as next, then waits until the reward sequence screen reports completion.
			yield return rewardList.GetItem(lastClaimedDay - 1).GetComponent<listItem_DailyRewards>().DoAnim(listItem_DailyRewards.AnimType.doneIn);
			bool rewardsSequenceFinished = false;
			VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_RewardSequence, delegate(RewardSequenceScreen rewardSequenceScreen)
			{
				rewardSequenceScreen.Setup(s_DailyRewardsResponse, RewardSequenceScreen.Skintype.Treasure, delegate
				{
					rewardsSequenceFinished = true;
				});
			});
			while (!rewardsSequenceFinished)
			{
				yield return null;
			}
		}
		// CloseMenu sets isCloseable before starting this coroutine, so this call takes the plain
		// closing path.
		if (isCloseable)
		{
			CloseMenu();
		}
		isCloseable = true;
	}

	public void ButtonClose()
	{
		CloseMenu();
	}

	public override void CloseMenu()
	{
		// First close after Setup. The flag is set before the coroutine starts so that the
		// CloseMenu call at the end of DoRewardSequence really closes the menu.
		if (!isCloseable)
		{
			isCloseable = true;
			StartCoroutine(DoRewardSequence());
		}
		else
		{
			if ((UnityEngine.Object)VillageManager.Instance != (UnityEngine.Object)null && (UnityEngine.Object)VillageManager.Instance.m_DailyRewardsHeroWindow != (UnityEngine.Object)null)
			{
				VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
			}
			base.CloseMenu();
		}
	}

	private void Update()
	{
		if (endTime >= 0f)
		{
			// Shows the time left until endTime, which is the start timestamp plus the response's
			// total limit in seconds.
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetTimeText.text = I2.Loc.ScriptLocalization.TXT_UI_Map_RESETSIN + " <color=#e66767>" + TimeStringConverter.SecToString((int)DBTimeHelper.SecondsUntilTimestamp((int)endTime), TimeStringConverter.timeFormat.dayHourMinSec_Letters) + "</color>";
		}
	}

	private void FillRewardSection(int dailyRewardID)
	{
		rewardList.Clear();
		var rewards = DB.ItemDB.GetDailyRewards(dailyRewardID);
		if (rewards == null)
		{
			Debug.LogError("NO DAILY REWARDS FOUND FOR DailyRewardID: " + dailyRewardID);
			return;
		}
		// Shows at most 7 or 18 entries, or fewer if the database holds fewer rewards.
		int num = (firstTime ? FIRST_TIME_DAY_COUNT : DAY_COUNT);
		for (int i = 0; i < Mathf.Min(num, rewards.Count); i++)
		{
			// With lastClaimedDay 3, entries 0-2 are shown as done and entry 2, the day just
			// claimed, is flagged as next.
			bool displayAsNext = lastClaimedDay == i + 1;
			bool isDone = i < lastClaimedDay;
			GSItem rewardItem = DB.ItemDB.GetItem(rewards[i].itemID);
			var flattened = DB.CraftingDB.FlattenItem(rewards[i].itemID);
			var counts = DB.ItemDB.ItemCounts(flattened);
			// The amount is how many times the reward's own ID appears after flattening it, or 1
			// if it does not appear.
			int amount = (counts.ContainsKey(rewardItem.ID) ? counts[rewardItem.ID] : 1);
			listItem_DailyRewards listItem_DailyRewards2 = listItem_DailyRewards.Instantiate(rewardItem, amount, rewards[i].day, displayAsNext, isDone, rewards[i].isBonus == 1);
			rewardList.AddItem(listItem_DailyRewards2.gameObject.GetComponent<RectTransform>());
			if (displayAsNext)
			{
				rewardList.GetItem(i).GetComponent<listItem_DailyRewards>().SetDisplayValues(true, false);
			}
		}
		// Progress is the claimed day over the shown entries, so 3 of 18 gives a fill of about
		// 0.17, kept between 0 and 1.
		float progress = Mathf.Clamp((float)lastClaimedDay / (float)rewardList.GetCount(), 0f, 1f);
		VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressText.text = lastClaimedDay + " / " + rewardList.GetCount();
		VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressBar.fillAmount = progress;
	}

	/// <summary>
	/// Besides parsing, this sets firstTime, endTime, lastClaimedDay and rewardList and activates
	/// the matching panel. FillRewardSection reads all of these, so they must be set before the
	/// list is filled.
	/// </summary>
	private ResetTimerManager.DailyRewardJsonObject DeserializeyRewardJson(ServerObj_Response resp)
	{
		firstTime = resp.totalDays <= FIRST_TIME_DAY_COUNT;
		Debug.Log(Core.Str.Build("menu_DailyRewards.DeserializeyRewardJson: Total days: ", resp.totalDays.ToString(), ", first time calendar: ", firstTime.ToString(), "."));
		ResetTimerManager.DailyRewardJsonObject dailyRewardJsonObject = JsonConvert.DeserializeObject<ResetTimerManager.DailyRewardJsonObject>(resp.dailyRewardJson);
		endTime = dailyRewardJsonObject.startTs + resp.totalLimitSecs;
		lastClaimedDay = dailyRewardJsonObject.dayClaimed;
		VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(true);
		if (firstTime)
		{
			rewardList = rewardListFirstTime;
			panelFirstTime.SetActive(true);
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetPanel.SetActive(false);
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowFirstTime);
		}
		else
		{
			rewardList = rewardListStandard;
			panelStandard.SetActive(true);
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetPanel.SetActive(true);
			VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowStandard);
		}
		FillRewardSection(dailyRewardJsonObject.dailyRewardID);
		return dailyRewardJsonObject;
	}

	public void ChangeTopConfig()
	{
		if ((UnityEngine.Object)VillageManager.Instance != (UnityEngine.Object)null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true, true, true, false, ReadoutEvent.ReadoutCategory.defaulted);
		}
	}

	public override void OnEnterVillage()
	{
		if (!IntroTutorialManager.isTutorial && !(s_DailyRewardsResponse == null) && !s_DailyRewardsShown)
		{
			// The response is captured in a local so the queued callback sets up the menu with
			// this response, even if the static field changes before the menu opens.
			ServerObj_Response rewardsResponse = s_DailyRewardsResponse;
			VillageManager.MenuQueue.Add(VillageManager.MenuType.Menu_DailyRewards, delegate(menu_DailyRewards menu)
			{
				menu.Setup(rewardsResponse);
			});
			s_DailyRewardsShown = true;
		}
	}
}
