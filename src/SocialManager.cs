using System;
using UnityEngine;

/// <summary>
/// Signs the player in to the platform's game service (Social) and reports achievements and the
/// PvP score there while signed in.
/// </summary>
public class SocialManager : SingletonWithoutMonoBehaviour<SocialManager>
{
	public bool authenticationDone;
	public bool authenticationSuccessful;
	public bool userCheckinDone;

	public void Authenticate(Action<bool> onDone)
	{
		Social.localUser.Authenticate(success =>
		{
			authenticationDone = true;
			authenticationSuccessful = success;
			if (onDone != null)
				onDone(success);
		});
	}

	/// <summary>The signed-in player's platform ID, or empty.</summary>
	public string PlatformID()
	{
		return authenticationSuccessful && Social.localUser.id != null ? Social.localUser.id : string.Empty;
	}

	public string GetPlatformString()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer ? "gamecenter" : "googleplay";
	}

	public void ReportPVPScore()
	{
		if (authenticationSuccessful && BlitzHelper.currentUser != null)
			Social.ReportScore(BlitzHelper.currentUser.pvpTrophies, GSProperties.ByIdAsString("pvp leaderboard id"), success => { });
	}

	/// <summary>Signs in first when needed; nothing shows if sign-in fails.</summary>
	public void ShowAchievements()
	{
		if (authenticationSuccessful)
			Social.ShowAchievementsUI();
		else
			Authenticate(success => { if (success) Social.ShowAchievementsUI(); });
	}

	public void Reset()
	{
		authenticationDone = false;
		authenticationSuccessful = false;
		userCheckinDone = false;
	}
}
