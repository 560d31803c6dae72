/// <summary>
/// Transfers the character's detrimental effects to the other character.
/// </summary>
public class TransferDetrimentalEffectsEffect : TransferEffectsEffect
{
	public TransferDetrimentalEffectsEffect() : base()
	{
	}

	/// <summary>
	/// Adds the detrimental filter on top of the base resistance-type and transferable checks.
	/// </summary>
	protected override bool ShouldModifyEffect(Effect effect)
	{
		return base.ShouldModifyEffect(effect) && effect.isDetrimental;
	}
}
