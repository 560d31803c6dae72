/*
 * Renders the carrier inactive. When the carrier takes attack damage, it builds the static effect
 * named by effectID, rolls that effect's chance, and on success applies each sequence entry for
 * that hit. On cleanup it fires the FX animator's death trigger and delays the base cleanup by 0.5
 * seconds.
 */
using UnityEngine;
using Core;

public class TangleEffect : Effect
{
    public TangleEffect()
    {
    }

    public override bool rendersInactive
    {
        get { return true; }
    }

    protected override float durationFactor
    {
        // A duration of 4 gives 0.25; durations below 1 count as 1, so the factor never exceeds 1.
        get { return 1.0f / Mathf.Max(1, duration); }
    }

    public override bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber)
    {
        if (!isAttackDamage || Str.IsEmpty(effectID))
        {
            return base.OnDamageEffectApplied(attacker, damageAmount, isAttackDamage, hitNumber);
        }

        GSEffect seq = GSStaticData<GSEffect>.ByID(effectID);
        if (seq == null)
        {
            Debug.LogError("TangleEffect.UpdateApplications: Invalid application effect id \"" + effectID + "\" on tangle with effect id \"" + id + "\".");
        }
        else
        {
            Effect effect = FromStaticEffect(seq, sourceSkill, caster, applyTo);

            if (effect.RollForChance())
            {
                for (int i = 0; i < effect.sequence.Count; i++)
                {
                    effect.sequence[i].Apply(hitNumber);
                }
            }
        }

        // The base handler runs on every path, after any follow-up effects.
        return base.OnDamageEffectApplied(attacker, damageAmount, isAttackDamage, hitNumber);
    }

    public override void CleanUp(float delay = 0)
    {
        if (effectFXGameObject != null)
        {
            Animator animator = effectFXGameObject.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("death");
            }
        }

        base.CleanUp(delay + 0.5f);
    }
}
