using System.Collections.Generic;

/// <summary>
/// Adds, changes and removes the current user's heroes (LocalUser.units, by unit ID) and tells
/// listeners what changed.
/// </summary>
public static class UnitManager
{
	public static event System.Action<Character[], string> OnUnitsUpdate;
	public static event System.Action<Character[], string> OnNewUnitsAdded;
	public static event System.Action<Character, string> OnUnitLevelUp;
	public static event System.Action<Character, string> OnUnitRankUp;
	public static event System.Action<Character, string> OnUnitAwakenUp;

	static Dictionary<int, Character> Units
	{
		get
		{
			LocalUser user = BlitzHelper.currentUser;
			if (user.units == null)
				user.units = new Dictionary<int, Character>();
			return user.units;
		}
	}

	/// <summary>
	/// A unit whose ID is already held replaces it; only the others count as new.
	/// </summary>
	public static void addUnits(Character[] units, string source)
	{
		List<Character> added = new List<Character>();
		foreach (Character c in units)
		{
			if (!Units.ContainsKey(c.unitID))
				added.Add(c);
			Units[c.unitID] = c;
		}
		if (added.Count > 0 && OnNewUnitsAdded != null)
			OnNewUnitsAdded(added.ToArray(), source);
		UnitsUpdated(units, source);
	}

	public static void removeUnit(int unitID, string source)
	{
		if (Units.Remove(unitID))
			UnitsUpdated(new Character[0], source);
	}

	/// <summary>
	/// Each entry (by unit ID) carries a held unit's new experience, rank and keys; units not held
	/// are skipped.
	/// </summary>
	public static void UnitsAltered(Dictionary<int, Unit> units, string source)
	{
		List<Character> changed = new List<Character>();
		foreach (KeyValuePair<int, Unit> kv in units)
		{
			Character c;
			Unit u = kv.Value;
			if (u == null || !Units.TryGetValue(kv.Key, out c))
				continue;
			int level = c.level, rank = c.rank, awakened = c.awakenedLevel;
			c.SetExperience(u.exp);
			c.rank = u.rank;
			if (u.unitKeys != null)
				c.unitKeys = u.unitKeys;
			c.ClearCache();
			changed.Add(c);
			Raise(c, level, rank, awakened, source);
		}
		UnitsUpdated(changed.ToArray(), source);
	}

	/// <summary>
	/// Each entry's exp is the unit's new total, not the amount gained.
	/// </summary>
	public static void UnitsExpAdded(IEnumerable<Unit> unitExp, string source)
	{
		List<Character> changed = new List<Character>();
		foreach (Unit u in unitExp)
		{
			Character c;
			if (u == null || !Units.TryGetValue(u.unitID, out c))
				continue;
			int level = c.level;
			c.SetExperience(u.exp);
			changed.Add(c);
			Raise(c, level, c.rank, c.awakenedLevel, source);
		}
		UnitsUpdated(changed.ToArray(), source);
	}

	public static void addUnitKey(int unitID, int keyID, int quantity, string source)
	{
		Character c;
		if (!Units.TryGetValue(unitID, out c))
			return;
		int awakened = c.awakenedLevel;
		c.AddUnitKey(keyID, quantity);
		c.ClearCache();
		Raise(c, c.level, c.rank, awakened, source);
		UnitsUpdated(new Character[] { c }, source);
	}

	static void Raise(Character c, int level, int rank, int awakened, string source)
	{
		if (c.level > level && OnUnitLevelUp != null)
			OnUnitLevelUp(c, source);
		if (c.rank > rank && OnUnitRankUp != null)
			OnUnitRankUp(c, source);
		if (c.awakenedLevel > awakened && OnUnitAwakenUp != null)
			OnUnitAwakenUp(c, source);
	}

	static void UnitsUpdated(Character[] units, string source)
	{
		if (OnUnitsUpdate != null)
			OnUnitsUpdate(units, source);
	}
}
