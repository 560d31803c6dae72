/// <summary>
/// Transfers the character's beneficial effects to the other character.
/// </summary>
public class TransferBeneficialEffectsEffect : TransferEffectsEffect
{
	public TransferBeneficialEffectsEffect() : base()
	{
	}

	/// <summary>
	/// Adds the beneficial filter on top of the base resistance-type and transferable checks.
	/// </summary>
	protected override bool ShouldModifyEffect(Effect effect)
	{
		return base.ShouldModifyEffect(effect) && effect.isBeneficial;
	}
}
