/*
 * Revives a dead carrier unless it carries ReviveBlock. The heal equals amount when statAffected
 * is hp. Afterwards it applies each entry in the sequence of the static effect named by effectID,
 * with the carrier as target. The preview does the same for dead carriers: it adds a heal preview
 * and previews that sequence.
 */
using UnityEngine;
using Core;
using System.Collections.Generic;

public class ReviveEffect : Effect
{
    public ReviveEffect()
    {
    }

    /// <summary>
    /// Only an hp revive heals by amount; any other stat gives 0.
    /// </summary>
    protected override float baseHeal
    {
        get
        {
            if (statAffected == StatType.hp)
            {
                return amount;
            }
            return 0;
        }
    }

    public override void Apply(int hitNumber)
    {
        // A living carrier is left alone and shows no failure text.
        if (!applyTo.character.isDead)
        {
            return;
        }
        else if (applyTo.character.HasEffect(EffectType.ReviveBlock))
        {
            // A ReviveBlock counts as a failed effect instead of being skipped silently.
            EffectFailed(hitNumber);
            return;
        }

        applyTo.SetValueUpdateRequired();
        float heal = healPreview;
        applyTo.ShowReviveTextTargetingThis(hitNumber);
        applyTo.Revive(heal);
        // Follow-up effects run only after Revive, so they land on a living character.
        ApplyEffects();
    }

    public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        if (applyTo.character.isDead)
        {
            applyTo.character.ApplyHealPreview(healPreview, true);

            if (!Str.IsEmpty(effectID))
            {
                GSEffect seq = GSStaticData<GSEffect>.ByID(effectID);
                if (seq == null)
                {
                    Debug.LogError("ReviveEffect.ApplyEffectPreview: Invalid application effect id \"" + effectID + "\" on revive with effect id \"" + id + "\".");
                }
                else
                {
                    Effect effect = FromStaticEffect(seq, sourceSkill, caster, applyTo);
                    // Each sequence entry is previewed separately; the wrapping effect itself is
                    // not previewed.
                    for (int i = 0; i < effect.sequence.Count; i++)
                    {
                        effect.sequence[i].PreviewEffect(possibleTargets, primaryTarget);
                    }
                }
            }
        }

        return base.ApplyEffectPreview(possibleTargets, primaryTarget);
    }

    void ApplyEffects()
    {
        // With no effectID, the revive has no follow-up effects.
        if (Str.IsEmpty(effectID))
        {
            return;
        }

        GSEffect seq = GSStaticData<GSEffect>.ByID(effectID);
        if (seq == null)
        {
            Debug.LogError("ReviveEffect.ApplyEffects: Invalid application effect id \"" + effectID + "\" on revive with effect id \"" + id + "\".");
            return;
        }

        Effect effect = FromStaticEffect(seq, sourceSkill, caster, applyTo);
        for (int i = 0; i < effect.sequence.Count; i++)
        {
            effect.sequence[i].Apply();
        }
    }
}
