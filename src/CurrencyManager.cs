using System.Collections.Generic;

/// <summary>
/// Applies currency totals to the current user and tells listeners how much each changed.
/// The keys are LocalUser.CurrencyEnum values (crowns 1, coins 2).
/// </summary>
public static class CurrencyManager
{
	public enum CurrencyType { none = 0, crowns = 1, coins = 2 }

	/// <summary>(crown change, coin change, source)</summary>
	public static event System.Action<long, long, string> OnCurrencyUpdate;

	public static long getCurrency(CurrencyType type)
	{
		return getCurrency((int)type);
	}

	public static long getCurrency(int type)
	{
		long amount;
		if (BlitzHelper.currentUser == null || BlitzHelper.currentUser.currency == null || !BlitzHelper.currentUser.currency.TryGetValue(type, out amount))
			return 0;
		return amount;
	}

	/// <summary>
	/// Each entry is the new total of that currency; others are kept. Passing the user's own
	/// dictionary after changing it in place only tells the listeners.
	/// </summary>
	public static void updateCurrency(Dictionary<int, long> totals, string source)
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user == null || totals == null)
			return;
		if (user.currency == null)
			user.currency = new Dictionary<int, long>();
		long crowns = getCurrency(CurrencyType.crowns), coins = getCurrency(CurrencyType.coins);
		if (!ReferenceEquals(totals, user.currency))
		{
			foreach (KeyValuePair<int, long> kv in totals)
				user.currency[kv.Key] = kv.Value;
		}
		if (OnCurrencyUpdate != null)
			OnCurrencyUpdate(getCurrency(CurrencyType.crowns) - crowns, getCurrency(CurrencyType.coins) - coins, source);
	}
}
