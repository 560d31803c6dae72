using System.Collections.Generic;
using System.Linq;
using Core;

/// <summary>
/// A parting blow: when its holder dies (BattleCharacter.TryLastGasp, before the holder's effects
/// are removed) the effect named by effectID, with its sequence, strikes a random living opponent
/// of the holder.
/// </summary>
public class LastGaspEffect : Effect
{
	public LastGaspEffect()
	{
	}

	public override bool SanityCheck()
	{
		if (Str.IsEmpty(effectID))
		{
			UnityEngine.Debug.LogError("LastGaspEffect \"" + id + "\" has no effect ID to apply.");
			return false;
		}
		return true;
	}

	public void OnDeath()
	{
		BattleCharacter holder = applyTo;
		List<BattleCharacter> all = BattleManager.GetAllCurrentCharacters();
		List<BattleCharacter> opponents = all == null ? new List<BattleCharacter>() : all.Where(x => x.isHeroTeam != holder.isHeroTeam && !x.character.isDead).ToList();
		if (opponents.Count == 0 || !GSEffect.IDExists(effectID))
		{
			return;
		}
		BattleCharacter victim = opponents[UnityEngine.Random.Range(0, opponents.Count)];
		Effect effect = FromStaticEffect(GSEffect.ByID(effectID), sourceSkill, holder, victim, effectFraction);
		new EffectProcessor(new List<Effect>(effect.sequence), isPassive).processEverything(holder, victim, true);
	}
}
