using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The passive skill a guild titan of a level gives its guild's heroes in battle.
/// </summary>
[System.Serializable]
public class GSGuildTitanPassiveBonus : GSStaticData<GSGuildTitanPassiveBonus>
{
	public int titanID;
	public int level;
	public string skillID;

	public static GSGuildTitanPassiveBonus ByTitanIDLevel(int titanID, int level)
	{
		return data.Values.FirstOrDefault(x => x.titanID == titanID && x.level == level);
	}

	public static Skill GetGuildTitanPassiveSkill(BattleCharacter character, int titanID, int level)
	{
		GSGuildTitanPassiveBonus bonus = ByTitanIDLevel(titanID, level);
		List<GSSkill> skills = bonus != null ? GSSkill.BySkillID(bonus.skillID) : null;
		return skills != null && skills.Count > 0 ? Skill.FromStaticSkill(skills[0], character.character) : null;
	}
}
