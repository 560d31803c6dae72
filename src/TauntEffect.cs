/*
 * At the start of each opposing character's turn, replays the effect's in-animation as a coroutine
 * on the caster.
 */
using UnityEngine;

public class TauntEffect : Effect
{
    public TauntEffect()
    {

    }

    public override void OnTurnStart(BattleCharacter activeCharacter)
    {
        if (activeCharacter.isHeroTeam == applyTo.isHeroTeam)
        {
            return;
        }
        caster.StartCoroutine(PlayInAnimation(false));
    }
}
