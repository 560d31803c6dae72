/*
 * Holds the static rows that describe how each effect kind looks and stacks. AllByType groups
 * every row by its type into a dictionary on the first call and reuses it afterwards.
 * OnClearStaticCache drops that dictionary, so the next call rebuilds it from the reloaded data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// How an effect kind looks and stacks: its name, icon, FX prefabs and animations. An effect finds
/// its row by typeID; generic Buff/Debuff and ProcOnHit rows are picked by statAffected/procEffect.
/// </summary>
[Serializable]
public class GSEffectType : GSStaticData<GSEffectType>
{
	public enum PrefabPosition
	{
		MidMarker,
		Overhead,
		Transform,
		MidMarkerCameraFacing,
	}

	public EffectType type;
	public StatType statAffected;
	public string procEffect;
	/// <summary>
	/// Defaults to 1 when a row leaves it out.
	/// </summary>
	public int maxStacks = 1;
	public bool isAura;
	public bool useUnscaledBossHp;
	public bool canCallOutFailedChances;
	public string displayName;
	public string description;
	public string iconImage;
	public string prefab;
	public PrefabPosition prefabPosition;
	public string prefab2d;
	public string prefabTriggered;
	public PrefabPosition prefabTriggeredPosition;
	public string material;
	public string animationIn;
	public string animationTick;
	public string animationFail;

	private static Dictionary<EffectType, List<GSEffectType>> s_ByType;

	[JsonIgnore] public string localizedDisplayName { get { return LocUtil.Localize(displayName); } }
	[JsonIgnore] public string localizedDescription { get { return LocUtil.Localize(description); } }

	/// <summary>
	/// Returns the cached list itself, so callers that change it change later results; an unknown
	/// type gets a new, uncached empty list.
	/// </summary>
	public static List<GSEffectType> AllByType(EffectType type)
	{
		if (s_ByType == null)
		{
			// Within each group, rows keep the order of data.Values, so FirstByType picks the
			// first row in that order.
			s_ByType = data.Values.GroupBy(x => x.type).ToDictionary(x => x.Key, x => x.ToList());
		}
		List<GSEffectType> list;
		return s_ByType.TryGetValue(type, out list) ? list : new List<GSEffectType>();
	}

	public static GSEffectType FirstByType(EffectType type)
	{
		return AllByType(type).FirstOrDefault();
	}

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		// Cleared alongside the base cache so the grouping never outlives the data it was built
		// from.
		s_ByType = null;
	}
}
