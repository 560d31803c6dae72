/*
 * Removes matching effects from the characters in its set. By default it takes any cleansable
 * effect, or only effects of resistanceType when one is set. Removal goes through
 * ModifyEffectsEffect's traversal, and removal text is shown when the effect type has no 2D
 * prefab. Previews drop the effect, plus any shield amount, from the preview state. A sequence
 * effect of type IfEffectRemoved is told whether anything would be removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public class RemoveEffectsEffect : ModifyEffectsEffect
{
    public RemoveEffectsEffect()
    {
    }

    public override Effect sequenceEffect
    {
        get
        {
            // Built on the first read and cached in _sequenceEffect, so the removal check runs
            // only at that moment.
            if (_sequenceEffect == null && sequenceStaticEffect != null)
            {
                _sequenceEffect = Effect.FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target);

                if (_sequenceEffect != null && _sequenceEffect.type == EffectType.IfEffectRemoved)
                {
                    IfEffectRemovedEffect ifEffectRemovedEffect = _sequenceEffect as IfEffectRemovedEffect;
                    if (ifEffectRemovedEffect == null)
                    {
                        Debug.LogError(Str.Build("RemoveEffectsEffect.sequenceEffect: IfEffectRemoved effect with id ", base.sequenceEffect.id, " cannot be cast to IfEffectRemovedEffect type."));
                    }
                    else
                    {
                        // The flag reflects the matching effects present when this property is
                        // first read, counted with the same filter that removal uses.
                        ifEffectRemovedEffect.m_EffectRemoved = CalculateModificationCount() > 0;
                    }
                }
            }

            return _sequenceEffect;
        }
    }

    protected override bool ShouldModifyEffect(Effect effect)
    {
        if (resistanceType != EffectType.None && effect.type != resistanceType)
        {
            return false;
        }
        return effect.isCleansable;
    }

    protected override void ModifyEffect(Effect effect, int hitNumber)
    {
        effect.applyTo.character.RemoveEffect(effect);

        if (DoText)
        {
            if (effectType == null || effectType.prefab2d == null)
            {
                // The text is tied to this hit only when the removed effect sits on the caster or
                // the target; for anyone else it is shown unqueued, with -1.
                if (target != effect.applyTo && caster != effect.applyTo)
                {
                    hitNumber = -1;
                }
                effect.PlayRemovedText(effectType != null ? effectType.localizedDisplayName : string.Empty, hitNumber);
            }
        }
    }

    protected override void ModifyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, Effect effect)
    {
        // Shields also take their stored setAmount off the preview shield total before the effect
        // leaves the preview.
        if (effect.type == EffectType.Shield)
        {
            effect.applyTo.character.RemovePreviewShield(effect.setAmount);
        }

        effect.applyTo.character.RemovePreviewEffect(effect);
    }
}
