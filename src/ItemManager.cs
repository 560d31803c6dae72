using System.Collections.Generic;

/// <summary>
/// Applies item count changes to the current user and tells listeners what changed.
/// </summary>
public static class ItemManager
{
	public static event System.Action<Dictionary<int, int>, string> OnItemsUpdate;

	/// <summary>
	/// Each entry is a change (negative removes); an item whose count falls to zero or below is
	/// dropped from the user's items.
	/// </summary>
	public static void UpdateItems(Dictionary<int, int> changes, string source)
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user == null || changes == null)
			return;
		if (user.items == null)
			user.items = new Dictionary<int, int>();
		foreach (KeyValuePair<int, int> kv in changes)
		{
			int count;
			user.items.TryGetValue(kv.Key, out count);
			count += kv.Value;
			if (count > 0)
				user.items[kv.Key] = count;
			else
				user.items.Remove(kv.Key);
		}
		if (OnItemsUpdate != null)
			OnItemsUpdate(changes, source);
	}
}
