/*
 * Heals its carrier at the end of the carrier's own turn. The base heal is amount times the
 * "regenerate multiplier" property, with a minimum of 1.
 */
using UnityEngine;

public class RegenerateEffect : Effect
{
    public RegenerateEffect()
    {
    }

    public override bool isHeal
    {
        get { return true; }
    }

    protected override float baseHeal
    {
        get { return Mathf.Max(1, amount * GSProperties.ByIdAsFloat("regenerate multiplier")); }
    }

    protected override float durationFactor
    {
        get { return 1.0f; }
    }

    public override float WaitForEndOfTurnAction(BattleCharacter activeCharacter)
    {
        // Ticks only when the active character has the carrier's unit ID, and never once the
        // carrier is dead.
        if (activeCharacter.character.unitID != applyTo.character.unitID || applyTo.character.isDead)
        {
            return 0;
        }

        ApplyHealEffect(-1);

        if (DoFX)
        {
            StatusEffects.PulseEffect(target.gameObject, effectFXMaterialID);
            applyTo.StartCoroutine(PlayTickAnimation());
            PlayParticleSystem();
        }

        // The tick spacing is returned as the wait after a tick; skipped turns return 0.
        return DOT_TICK_SPACING;
    }
}
