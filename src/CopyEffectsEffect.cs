using System.Collections.Generic;

/// <summary>
/// Copies effects onto applyTo from the target (statSourceTarget Target) or the caster: every
/// transferable effect, or only those of resistanceType unless that is Null. The originals stay.
/// </summary>
public class CopyEffectsEffect : ModifyEffectsEffect
{
	public CopyEffectsEffect()
	{
	}

	/// <summary>
	/// A copy of effect that lands on newOwner, with its remaining duration and its own FX; null when
	/// the effect lands on nobody.
	/// </summary>
	public static Effect CreateEffectCopy(BattleCharacter newOwner, Skill sourceSkill, Effect effect)
	{
		if (effect.applyTo == null || newOwner == null)
		{
			return null;
		}
		Effect copy = FromEffect(effect);
		if (effect.applyTo == effect.caster)
		{
			copy.caster = newOwner;
		}
		else
		{
			copy.target = newOwner;
		}
		copy.sourceSkill = sourceSkill;
		copy.reflectedFromTarget = null;
		copy.effectFXGameObject = null;
		copy.effect2dFXGameObject = null;
		copy.effectFXMaterialID = -1;
		return copy;
	}

	protected override List<BattleCharacter> GetCharacterSet()
	{
		return new List<BattleCharacter> { statSourceTarget == EffectTargetType.Target ? target : caster };
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		return (resistanceType == EffectType.Null || effect.type == resistanceType) && effect.isTransferable;
	}

	protected override void ModifyEffect(Effect effect, int hitNumber)
	{
		Effect copy = CreateEffectCopy(applyTo, sourceSkill, effect);
		if (copy != null)
		{
			copy.Apply(hitNumber);
		}
	}

	protected override void ModifyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, Effect effect)
	{
		Effect copy = CreateEffectCopy(applyTo, sourceSkill, effect);
		if (copy != null)
		{
			copy.PreviewEffect(possibleTargets, primaryTarget);
		}
	}
}

