using System.Collections.Generic;

/// <summary>
/// Transfers the detrimental effects of the character's allies to the other character.
/// </summary>
public class TransferDetrimentalEffectsFromAlliesEffect : TransferDetrimentalEffectsEffect
{
	public TransferDetrimentalEffectsFromAlliesEffect() : base()
	{
	}

	/// <summary>
	/// Takes effects from every ally of the target or caster rather than from one character;
	/// GetAllies decides whether that character is included.
	/// </summary>
	protected override List<BattleCharacter> GetCharacterSet()
	{
		if (statSourceTarget == EffectTargetType.Target)
		{
			return target.GetAllies();
		}

		return caster.GetAllies();
	}
}
