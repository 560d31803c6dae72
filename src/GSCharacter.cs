/*
 * Static game data for one character, held in the base class's shared data dictionary keyed by id.
 * Fixed tables convert between rarity numbers and names. Lookups by class ID and by token item ID
 * build lazy static indexes over that dictionary, which OnClearStaticCache resets so they are
 * rebuilt from reloaded data. Each instance resolves its skill IDs into a cached map that
 * ClearCache empties. PostRuntimeFill fills the localized fields, and the other properties derive
 * role, icons and rank limits from the stat fractions and rarity.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Threading;

using I2.Loc;

[System.Serializable]
public class GSCharacter : GSStaticData<GSCharacter>
{
	/// <summary>
	/// Names are lowercase so rarityNumberForName can compare case-insensitively; rarityIcon
	/// title-cases them and strips spaces, so "very rare" becomes "VeryRare".
	/// </summary>
	[JsonIgnore] public static Dictionary<int, string> rarityNames = new Dictionary<int, string>
	{
		{1, "common"},
		{2, "rare"},
		{3, "very rare"},
		{4, "epic"},
		{5, "legendary"},
		{6, "super legendary"}
	};
	/// <summary>
	/// PostRuntimeFill indexes this table directly, with no ContainsKey check, so it must hold
	/// every rarity a character can have.
	/// </summary>
	[JsonIgnore] public static Dictionary<int, string> localizeRarityIDSuffix = new Dictionary<int, string>
	{
		{1, "Common"},
		{2, "Rare"},
		{3, "VeryRare"},
		{4, "Epic"},
		{5, "Legendary"},
		{6, "SuperLegendary"}
	};
		
	/// <summary>
	/// An unknown rarity logs a message and returns null rather than throwing; maxRarityName relies
	/// on this when rarity 6 asks for rarity 7.
	/// </summary>
	public static string rarityNameForNumber(int rarity)
	{
		if (!rarityNames.ContainsKey(rarity))
		{
			Debug.Log("Attempted to get the rarity name for rarity " + rarity + ", but there's no such rarity");
			return null;
		}
		return rarityNames[rarity];
	}
			
	/// <summary>
	/// The match ignores case, so "Epic" and "EPIC" both give 4. An unknown name gives 0, which is
	/// not a key in rarityNames.
	/// </summary>
	public static int rarityNumberForName(string rarityName)
	{
		if (!rarityNames.ContainsValue(rarityName.ToLower()))
		{
			Debug.Log("Attempted to get the rarity number for rarity name " + rarityName + ", but there's no such rarity");
			return 0;
		}
		return rarityNames.Where(x => (x.Value.ToLower() == rarityName.ToLower())).FirstOrDefault().Key;
	}
	
	[JsonIgnore] public static List<string> affinities = new List<string>{"Dark", "Gaea", "Mirror", "Elemental", "Wyld"};
	/// <summary>
	/// The property key is the lowercased affinity plus " icon", so "Dark" reads "dark icon".
	/// </summary>
	[JsonIgnore] public virtual string affinityImage { get { return GSProperties.ByIdAsString(affinity.ToLower() + " icon"); } }
	[JsonIgnore] public virtual Color rarityColor { get { return ColorConstants.RarityColor(rarity); } }

	public int classID;
	public string name;
	public string displayName;
	public int rarity;
	public string affinity;
	public string race;
	public string displayRace;
	public bool enabled;
	public bool visible;
	public string resourceName;
	public string image;
	public string imageBoss;
	public int itemID;
	public int tokenItemID;
	public string skillID1;
	public string skillID2;
	public string skillID3;
	public string skillID4;
	public string skillID5;
	public string skillID6;
	public string friendshipSkillID;
	public string story;
	public string quote;
	public int villageSlot1;
	public int villageSlot2;
	public int villageSlot3;
	public float sortOrder;

	public string localizedName;
	public string localizedDisplayName;
	public string localizedAffinity;
	public string localizedRace;
	public string localizedStory;
	public string localizedQuote;
	public string localizedRarityName;

	public float shopScale;

	public bool skillsOverridden;
	
	public HeroState heroState;

	/// <summary>
	/// Maps classID to the string id used as the key in data; it is null until the first ByClassID
	/// call after a cache clear.
	/// </summary>
	private static Dictionary<int, string> idByClassID = null;

	protected override void OnClearStaticCache()
	{
		idByClassID = null;
		byTokenID = null;
	}

	/// <summary>
	/// If data is not loaded yet, this returns null without building the index, so a later call can
	/// still build it. When two characters share a classID, the one enumerated last overwrites the
	/// earlier one.
	/// </summary>
	public static GSCharacter ByClassID(int classID)
	{
		if(idByClassID == null)
		{
			if((data == null))
			{
				return null;
			}
			idByClassID = new Dictionary<int, string>(data.Count);
			foreach(GSCharacter datum in data.Values)
			{
				idByClassID[datum.classID] = datum.id;
			}
		}
		if(!idByClassID.ContainsKey(classID))
		{
			Debug.LogError("classID " + classID + " was not found!");
			return null;
		}
		return data[idByClassID[classID]];
	}

	private static Dictionary<int, GSCharacter> byTokenID = null;

	/// <summary>
	/// Groups are keyed by tokenItemID; only keys above 0 are reported as duplicates. Each key
	/// keeps the first character of its group, so characters with tokenItemID 0 collapse into one
	/// entry.
	/// </summary>
	public static GSCharacter ByTokenID(int itemID)
	{
		if(data == null)
		{
			return null;
		}
		// Like idByClassID, this index is reset by OnClearStaticCache, so it is rebuilt after the
		// data reloads.
		if(byTokenID == null)
		{
			var groups = data.Values.GroupBy(x => x.tokenItemID, x => x);
			var duplicates = groups.Where(x => x.Key > 0 && x.Count() > 1).ToList();
			if(duplicates.Count > 0)
			{
				Debug.LogError("The following characters have the same tokenID.  Taking the first of each:\n" + duplicates.Aggregate(string.Empty, (s, x) => s + "\n" + x.Key + ": " + x.Aggregate(string.Empty, (s2, c) => s2 + ", " + c.id)));
			}
			byTokenID = groups.ToDictionary(x => x.Key, x => x.First());
		}
		if(!byTokenID.ContainsKey(itemID))
		{
			Debug.LogError("tokenID " + itemID + " was not found!");
			return null;
		}
		return byTokenID[itemID];
	}

	private Dictionary<string, List<GSSkill>> _rawSkills;
	/// <summary>
	/// Skill slots with a null or empty ID are skipped, and IDs that BySkillID cannot find are
	/// logged and left out, so the map can hold fewer than six entries. Two slots with the same ID
	/// share one key. The result is cached until ClearCache, so a change to skillsOverridden or to
	/// the skill IDs takes effect only after that call.
	/// </summary>
	[JsonIgnore] public Dictionary<string, List<GSSkill>> rawSkills
		{
			get
			{
				if(_rawSkills == null)
				{
					int count = (string.IsNullOrEmpty(skillID1) ? 1 : 0) + (string.IsNullOrEmpty(skillID2) ? 1 : 0) + (string.IsNullOrEmpty(skillID3) ? 1 : 0) +
								(string.IsNullOrEmpty(skillID4) ? 1 : 0) + (string.IsNullOrEmpty(skillID5) ? 1 : 0) + (string.IsNullOrEmpty(skillID6) ? 1 : 0);
					_rawSkills = new Dictionary<string, List<GSSkill>>(count);
					if(!string.IsNullOrEmpty(skillID1))
					{
						List<GSSkill> skill1Data = GSSkill.BySkillID(skillID1, skillsOverridden);

						if(skill1Data == null ) {
							Debug.LogError(string.Format("GSSkill.BySkillID: Override skill1ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID1, id));
						} else {
							_rawSkills[skillID1] = skill1Data;
						}
					}
					if(!string.IsNullOrEmpty(skillID2))
					{
						List<GSSkill> skill2Data = GSSkill.BySkillID(skillID2, skillsOverridden);

						if(skill2Data == null ) {
							Debug.LogError(string.Format("GSSkill.BySkillID: Override skill2ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID2, id));
						} else {
							_rawSkills[skillID2] = skill2Data;
						}
					}
					if(!string.IsNullOrEmpty(skillID3))
					{
						List<GSSkill> skill3Data = GSSkill.BySkillID(skillID3, skillsOverridden);

						if(skill3Data == null ) {
							Debug.LogError(string.Format("GSSkill.BySkillID: Override skill3ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID3, id));
						} else {
							_rawSkills[skillID3] = skill3Data;
						}
					}
					if(!string.IsNullOrEmpty(skillID4))
					{
						List<GSSkill> skill4Data = GSSkill.BySkillID(skillID4, skillsOverridden);

						if(skill4Data == null ) {
							Debug.LogError(string.Format("GSSkill.BySkillID: Override skill4ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID4, id));
						} else {
							_rawSkills[skillID4] = skill4Data;
						}
					}
					if(!string.IsNullOrEmpty(skillID5))
					{
						List<GSSkill> skill5Data = GSSkill.BySkillID(skillID5, skillsOverridden);

						if(skill5Data == null ) {
							Debug.LogError(string.Format("GSSkill.BySkillID: Override skill5ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID5, id));
						} else {
							_rawSkills[skillID5] = skill5Data;
						}
					}
					if(!string.IsNullOrEmpty(skillID6))
					{
						List<GSSkill> skill6Data = GSSkill.BySkillID(skillID6, skillsOverridden);

						if(skill6Data == null ) {
							Debug.LogError(string.Format("GSSkill.BySkillID: Override skill6ID {0}\"{1}\" on character {2} was not found!", skillsOverridden ? "overriden " : string.Empty, skillID6, id));
						} else {
							_rawSkills[skillID6] = skill6Data;
						}
					}
				}
				return _rawSkills;
			}
		}
		
		/// <summary>
		/// A null friendshipSkillID returns null without logging, but an empty string is still
		/// looked up. On success the lookup runs a second time and returns the first skill in the
		/// list.
		/// </summary>
		[JsonIgnore] public GSSkill rawFriendshipSkill	{ get {
														if(friendshipSkillID != null)
														{
															List<GSSkill> skillByIDListData = GSSkill.BySkillID(friendshipSkillID, false);
															if(skillByIDListData == null || skillByIDListData.Count == 0 || skillByIDListData[0] == null)
															{
																Debug.LogError("Character " + id + ": could not find friendship skill id " + friendshipSkillID);
																return null;
															}
												        }
														return friendshipSkillID != null ? GSSkill.BySkillID(friendshipSkillID, false)[0] : null;
														}}
														
	/// <summary>
	/// -1 is the default for stats the data does not set. With all three fractions at -1, role
	/// returns Support, because -1 + -1 - (-1) is not above 0.2.
	/// </summary>
	public float fractionDefense = -1.0f;
	public float fractionAttack = -1.0f;
	public float fractionWill = -1.0f;
	public float speed = -1.0f;
	public float defense = -1.0f;
	public float crit = -1.0f;
	public float critDamage = -1.0f;
	public float doubleChance = -1.0f;

	[JsonIgnore] public string rarityName { get { return rarityNameForNumber(rarity); } }
	/// <summary>
	/// One rarity above the character's own; the highest rarity, with none above it, keeps its own.
	/// </summary>
	[JsonIgnore] public string maxRarityName { get { return rarityNameForNumber(rarity+1) ?? rarityName; } }
	/// <summary>
	/// The title-casing uses the current thread's culture; for rarity 2, "rare" gives
	/// "Ico_Rarity_Rare".
	/// </summary>
	[JsonIgnore] public virtual string rarityIcon { get { return "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityName).Replace(" ", string.Empty); } }
	[JsonIgnore] public virtual string maxRarityIcon { get { return "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(maxRarityName).Replace(" ", string.Empty); } }
	
	/// <summary>
	/// Tank requires defense to be strictly above both other fractions. With defense 0.5, attack
	/// 0.3 and will 0.2, the result is Tank. With defense 0.3, attack 0.4 and will 0.3, the sum 0.4
	/// + 0.3 - 0.3 = 0.4 exceeds 0.2, so the result is Attacker. With defense 0.45, attack 0.45 and
	/// will 0.1, neither condition holds (0.45 + 0.1 - 0.45 = 0.1), so the result is Support.
	/// </summary>
	[JsonIgnore] public string role { get { 
			if(fractionDefense > fractionAttack && fractionDefense > fractionWill)
			{
				return ScriptLocalization.TXT_SCRIPTS_GSCharacter_RoleTank;
			}
			else if((fractionAttack + fractionWill - fractionDefense) > 0.2)
			{
				return ScriptLocalization.TXT_SCRIPTS_GSCharacter_RoleAttacker;
			}
			else
			{
				return ScriptLocalization.TXT_SCRIPTS_GSCharacter_RoleSupport;
			}
		}}	
	
	/// <summary>
	/// The property key is built from the rarity name, so rarity 4 reads "max rank epic".
	/// </summary>
	[JsonIgnore] public int maxRank { get { return GSProperties.ByIdAsInt("max rank " + rarityName); } }
	
	/// <summary>
	/// Clears only this instance's skill map; the static indexes are reset separately by
	/// OnClearStaticCache.
	/// </summary>
	public virtual void ClearCache()
	{
		_rawSkills = null;
	}
	
	/// <summary>
	/// The stored fields are passed through LocUtil, and the rarity is mapped through
	/// localizeRarityIDSuffix, so for rarity 3 "VeryRare" goes to LocalizeEnum.
	/// </summary>
	public override void PostRuntimeFill()
	{
		localizedName = LocUtil.Localize(name);
		localizedDisplayName = LocUtil.Localize(displayName);
		localizedAffinity = LocUtil.LocalizeEnum(affinity);
		localizedRace = LocUtil.Localize(displayRace);
		localizedStory = LocUtil.Localize(story);
		localizedQuote = LocUtil.Localize(quote);
		localizedRarityName = LocUtil.LocalizeEnum(localizeRarityIDSuffix[rarity]);
	}
}
