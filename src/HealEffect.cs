/// <summary>
/// An instant heal of its amount when it affects hp.
/// </summary>
public class HealEffect : Effect
{
	public HealEffect()
	{
	}

	protected override float baseHeal
	{
		get { return statAffected == StatType.hp ? amount : 0f; }
	}

	public override float ApplyEffectPreview(System.Collections.Generic.List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		applyTo.character.ApplyHealPreview(healPreviewWithoutSequence, false);
		return healPreviewWithoutSequence / GSProperties.ByIdAsFloat("heal weight");
	}
}
