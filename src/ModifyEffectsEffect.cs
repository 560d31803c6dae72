/*
 * Base for effects that act on other effects. Subclasses supply a filter, a real modification and
 * a preview modification. This class walks every effect on each character that GetCharacterSet
 * returns and applies the matching step to each effect that passes the filter. The set is just
 * applyTo by default, and subclasses can widen it. Apply and ApplyEffectPreview use the same
 * traversal, and CalculateModificationCount uses the same filter to count matches without changing
 * anything.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ModifyEffectsEffect : Effect
{
    protected ModifyEffectsEffect()
    {
    }

    protected abstract bool ShouldModifyEffect(Effect effect);
    protected abstract void ModifyEffect(Effect effect, int hitNumber);
    protected abstract void ModifyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, Effect effect);

    /// <summary>
    /// Counts the effects that would pass ShouldModifyEffect and changes nothing; for example, two
    /// characters holding 3 and 1 matching effects give 4.
    /// </summary>
    public int CalculateModificationCount()
    {
        int modifications = 0;
        List<BattleCharacter> characters = GetCharacterSet();
        for (int i = 0; i < characters.Count; i++)
        {
            List<Effect> allEffects = characters[i].character.GetAllEffects();
            for (int j = 0; j < allEffects.Count; j++)
            {
                if (ShouldModifyEffect(allEffects[j]))
                {
                    ++modifications;
                }
            }
        }
        return modifications;
    }

    public override void Apply(int hitNumber = -1)
    {
        // Marks the carrier for a value refresh; the loop then also marks each character in the
        // set.
        applyTo.SetValueUpdateRequired();
        PerformModifications(hitNumber);
    }

    public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        // Runs the modification previews before the base preview value is returned.
        PreviewModifications(possibleTargets, primaryTarget);
        return base.ApplyEffectPreview(possibleTargets, primaryTarget);
    }

    protected virtual List<BattleCharacter> GetCharacterSet()
    {
        return new List<BattleCharacter>() { applyTo };
    }

    private void PerformModifications(int hitNumber)
    {
        List<BattleCharacter> characters = GetCharacterSet();
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].SetValueUpdateRequired();
            // Iterates over a copy, so ModifyEffect can remove effects from the character (as
            // RemoveEffectsEffect does) without shifting the indices of this loop.
            List<Effect> allEffects = new List<Effect>(characters[i].character.GetAllEffects());
            for (int j = 0; j < allEffects.Count; j++)
            {
                if (ShouldModifyEffect(allEffects[j]))
                {
                    ModifyEffect(allEffects[j], hitNumber);
                }
            }
        }
    }

    private void PreviewModifications(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        List<BattleCharacter> characters = GetCharacterSet();
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].SetValueUpdateRequired();
            // Unlike PerformModifications, this loop reads the list directly without copying it.
            List<Effect> allEffects = characters[i].character.GetAllEffects();
            for (int j = 0; j < allEffects.Count; j++)
            {
                if (ShouldModifyEffect(allEffects[j]))
                {
                    ModifyEffectPreview(possibleTargets, primaryTarget, allEffects[j]);
                }
            }
        }
    }
}
