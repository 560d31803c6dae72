/// <summary>
/// Who a skill may be aimed at; the Exclusive values leave the caster out.
/// </summary>
public enum SkillTargetType
{
	Enemies,
	Allies,
	AlliesExclusive,
	Any,
	AnyExclusive,
	Caster,
}
