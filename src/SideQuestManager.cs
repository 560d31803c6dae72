using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

/// <summary>
/// Fetches the player's side quests from the server and keeps the last answer for the screens.
/// </summary>
public class SideQuestManager : Singleton<SideQuestManager>
{
	public List<UserSideQuest> userSideQuests;

	/// <summary>
	/// The callback gets the server's list, or the kept one when the call fails.
	/// </summary>
	public void GetSideQuests(Action<List<UserSideQuest>> onReceived)
	{
		ServerManager.Instance.SendMSG_getSideQuests(response =>
		{
			if (response != null && response.success && response.userSideQuests != null)
				userSideQuests = new List<UserSideQuest>(response.userSideQuests);
			if (onReceived != null)
				onReceived(GetCachedUserSideQuests());
		});
	}

	public List<UserSideQuest> GetCachedUserSideQuests()
	{
		return userSideQuests ?? new List<UserSideQuest>();
	}

	/// <summary>
	/// Finishing a side quest early costs "side quest hurry cost per hour" for each hour or part
	/// of one left.
	/// </summary>
	public static int sideQuestHurryCost(long secondsLeft)
	{
		if (secondsLeft <= 0)
			return 0;
		return Mathf.CeilToInt(secondsLeft / 3600f) * GSProperties.ByIdAsInt("side quest hurry cost per hour");
	}
}
