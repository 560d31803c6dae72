/// <summary>
/// Whose stats an effect reads (statSourceTarget) or changes (statAffectedTarget).
/// </summary>
public enum EffectTargetType
{
	None,
	Caster,
	Target,
	PreviousEffect,
}
