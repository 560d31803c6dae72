using Core;

/// <summary>
/// While it lasts, its holder strikes back at each enemy that attacks it (BattleCharacter.Attacked),
/// with the skill row named by property, or else with its basic attack. Counter attacks never
/// trigger counters.
/// </summary>
public class CounterEffect : Effect
{
	private Skill m_CounterSkill;

	public CounterEffect()
	{
	}

	public Skill counterSkill
	{
		get
		{
			if (m_CounterSkill == null)
			{
				Skill attack = applyTo.character.attackSkill;
				GSSkill staticSkill = !Str.IsEmpty(property) ? GSSkill.ByID(property) : (attack != null ? GSSkill.ByID(attack.id) : null);
				m_CounterSkill = Skill.FromStaticSkill(staticSkill, applyTo.character, attack != null ? attack.skillIndex : 0);
				if (m_CounterSkill != null)
				{
					m_CounterSkill.isCounter = true;
				}
			}
			return m_CounterSkill;
		}
	}

	public override void ClearCache()
	{
		base.ClearCache();
		m_CounterSkill = null;
	}
}
