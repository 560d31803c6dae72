/// <summary>
/// One chosen action: who uses which skill on whom, and whether it is a charged-up skill being
/// finished. Kept as a fighter's lastUsedSkill so it can be reused.
/// </summary>
public class ActionUseData
{
	public BattleCharacter battleCharacter;
	public BattleCharacter primaryTarget;
	public Skill skill;
	public bool chargedSkill;

	public ActionUseData(BattleCharacter battleCharacter, BattleCharacter primaryTarget, Skill skill, bool chargedSkill)
	{
		this.battleCharacter = battleCharacter;
		this.primaryTarget = primaryTarget;
		this.skill = skill;
		this.chargedSkill = chargedSkill;
	}
}
