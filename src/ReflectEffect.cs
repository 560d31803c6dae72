/*
 * Sends a share of each incoming attack's damage back to the attacker, with at least 1 dealt.
 */
using UnityEngine;

public class ReflectEffect : Effect
{
    public ReflectEffect()
    {
    }

    public float GetReflectedAmount(float damageAmount)
    {
        // With 200 damage and statSourceFraction 0.25, 50 is reflected; with 2 damage the result
        // is 0.5, which the floor raises to 1.
        float reflectedDamage = (damageAmount * statSourceFraction);

        return Mathf.Max(1, reflectedDamage);
    }

    public override bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber)
    {
        // Damage that does not come from an attack is not reflected.
        if (!isAttackDamage)
        {
            return false;
        }

        float reflectedAmount = GetReflectedAmount(damageAmount);
        ApplyDamage(attacker, reflectedAmount, false, false, false, -1);
        return false;
    }
}
