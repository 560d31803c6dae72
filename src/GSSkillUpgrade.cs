/*
 * Finds the skill upgrade row for a character's next awakening level. Rows are indexed lazily by
 * character override, affinity, rarity and awake level. A lookup first tries a key carrying the
 * character's own id, then the same key with no character, so a per-character row wins over a
 * general one. Clearing the static cache empties the index so it is rebuilt from data on the next
 * lookup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;

[System.Serializable]
public class GSSkillUpgrade : GSStaticData<GSSkillUpgrade>
{
	/// <summary>
	/// Maps each row's four-field signature to its row id; two signatures match when all four
	/// fields are equal.
	/// </summary>
	static Dictionary<Signature, string> s_IdsBySignature = new Dictionary<Signature, string>();

	public string overrideCharacterID = Core.Str.EMPTY;
	public string affinity = Core.Str.EMPTY;
	public int rarity;
	public int awakeLvl;
	public int gemItemID;
	public int quantity;
	public int coins;
	public int addKeyID;

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_IdsBySignature.Clear();
	}

	/// <summary>
	/// Targets awakenedLevel + 1: a rarity-3 character at awake level 2 matches rows with awakeLvl
	/// 3. Returns null when neither the override key nor the general key exists.
	/// </summary>
	public static GSSkillUpgrade GetNextSkillUpgrade(Character character)
	{
		if (s_IdsBySignature.Count <= 0)
		{
			Init();
		}

		//First try to look up an override
		var s = new Signature(character.id, character.affinity, character.rarity, character.awakenedLevel + 1);
		if (s_IdsBySignature.ContainsKey(s))
		{
			return GSSkillUpgrade.ByID(s_IdsBySignature[s]);
		}

		//Fall back to a standard upgrade
		s = new Signature(null, character.affinity, character.rarity, character.awakenedLevel + 1);
		if (s_IdsBySignature.ContainsKey(s))
		{
			return GSSkillUpgrade.ByID(s_IdsBySignature[s]);
		}

		return null;
	}

	private static void Init()
	{
		s_IdsBySignature = new Dictionary<Signature, string>();
		foreach (var upgrade in data.Values)
		{
			// A later row with the same signature overwrites an earlier one, so only one id is
			// kept per signature.
			s_IdsBySignature[new Signature(upgrade.overrideCharacterID, upgrade.affinity, upgrade.rarity, upgrade.awakeLvl)] = upgrade.id;
		}
	}

	private struct Signature
	{
		private string overrideCharacterID;
		private string affinity;
		private int rarity;
		private int awakeLvl;

		public Signature(string overrideCharacterID, string affinity, int rarity, int awakeLvl)
		{
			// An empty override becomes null, so rows with no override share the null key the
			// fallback lookup builds.
			this.overrideCharacterID = Core.Str.IsEmpty(overrideCharacterID) ? null : overrideCharacterID;
			this.affinity = affinity;
			this.rarity = rarity;
			this.awakeLvl = awakeLvl;
		}
	}
}
