/// <summary>
/// A direct hit: deals its amount as damage when it affects hp (defense, crits, shields and
/// affinity are applied by Effect).
/// </summary>
public class DamageEffect : Effect
{
	public DamageEffect()
	{
	}

	protected override float baseDamage
	{
		get { return statAffected == StatType.hp ? amount : 0f; }
	}

	public override float ApplyEffectPreview(System.Collections.Generic.List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		float damage = damagePreviewWithoutSequence;
		applyTo.character.ApplyDamagePreview(damage);
		return damage / GSProperties.ByIdAsFloat("damage weight");
	}
}
