/// <summary>
/// Adds account experience to the current user and tells listeners of the new progress and level.
/// </summary>
public static class LevelManager
{
	/// <summary>true when the account reached a new level.</summary>
	public static event System.Action<bool> OnLevelUpdate;
	/// <summary>The fraction of the way to the next level.</summary>
	public static event System.Action<float> OnEXPUpdated;

	/// <summary>
	/// Adding zero only tells the listeners, which refreshes the displays.
	/// </summary>
	public static void AddExp(long exp)
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user == null)
			return;
		int before = user.GetLevel();
		user.exp += exp;
		int after = user.GetLevel();
		if (OnEXPUpdated != null)
			OnEXPUpdated(DB.AccountLevelDB.GetExpPctToNextLevel());
		if (after != before && OnLevelUpdate != null)
			OnLevelUpdate(after > before);
	}
}
