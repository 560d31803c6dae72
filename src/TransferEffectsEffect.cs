/*
 * Moves matching effects between characters. Each effect that passes ShouldModifyEffect is copied
 * onto applyTo, the copy is applied, and the original is removed from whoever held it; the preview
 * path mirrors this with preview calls. The character searched is the target, or the caster for
 * any other statSourceTarget.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Transfers the character's specified resistance type effects from the applyTo character to the other character.
/// </summary>
public class TransferEffectsEffect : ModifyEffectsEffect
{
	public TransferEffectsEffect() : base()
	{
	}

	protected override List<BattleCharacter> GetCharacterSet()
	{
		if (statSourceTarget == EffectTargetType.Target)
		{
			return new List<BattleCharacter> { target };
		}

		return new List<BattleCharacter> { caster };
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		// A resistanceType of Null matches every effect type; otherwise only that type moves, and
		// only if it is transferable.
		if (resistanceType != EffectType.Null && effect.type != resistanceType)
		{
			return false;
		}

		return effect.isTransferable;
	}

	protected override void ModifyEffect(Effect effect, int hitNumber)
	{
		Effect effectCopy = CopyEffectsEffect.CreateEffectCopy(applyTo, sourceSkill, effect);
		// When no copy can be made, the original stays where it is.
		if (effectCopy == null)
		{
			return;
		}

		effectCopy.Apply(hitNumber);
		effect.applyTo.character.RemoveEffect(effect);

		if (DoText && (effectType == null || effectType.prefab2d == null))
		{
			// Only show text if on caster or target
			if (target != effect.applyTo && caster != effect.applyTo)
			{
				hitNumber = -1;
			}

			effect.PlayRemovedText(effectType != null ? effectType.localizedDisplayName : string.Empty, hitNumber);
		}
	}

	protected override void ModifyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, Effect effect)
	{
		Effect effectCopy = CopyEffectsEffect.CreateEffectCopy(applyTo, sourceSkill, effect);
		if (effectCopy == null)
		{
			return;
		}

		effectCopy.PreviewEffect(possibleTargets, primaryTarget);

		// Remove shield preview amount, which isn't affected by Effect.PreviewEffect

		if (effect.type == EffectType.Shield)
		{
			effect.applyTo.character.RemovePreviewShield(effect.setAmount);
		}

		effect.applyTo.character.RemovePreviewEffect(effect);
	}
}
