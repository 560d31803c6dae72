using System.Collections.Generic;
using Core;

/// <summary>
/// Calls the caster's whole team into the attack: every teammate that can join a combo (alive,
/// active, with a friendship skill; when property is set, only those of that race or affinity)
/// follows up with its friendship skill (SkillManager sets the combo controllers up).
/// </summary>
public class FullTeamComboEffect : Effect
{
	public FullTeamComboEffect()
	{
	}

	public static bool MeetsRequirements(Effect effect, BattleCharacter character)
	{
		if (character == effect.caster || character.isHeroTeam != effect.caster.isHeroTeam || !SpecialMoveStarter.IsAvailableForTeamCombo(character))
		{
			return false;
		}
		return Str.IsEmpty(effect.property) || effect.property == character.character.race || effect.property == character.character.currentAffinity;
	}

	/// <summary>Previews each joining teammate's friendship skill once (alreadyPreviewedTargets holds their unit ids).</summary>
	public void PreviewEffect(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, List<int> alreadyPreviewedTargets)
	{
		List<BattleCharacter> characters = BattleManager.GetAllCurrentCharacters();
		if (characters == null)
		{
			return;
		}
		foreach (BattleCharacter character in characters)
		{
			if (alreadyPreviewedTargets.Contains(character.character.unitID) || !MeetsRequirements(this, character))
			{
				continue;
			}
			alreadyPreviewedTargets.Add(character.character.unitID);
			character.character.friendshipSkill.PreviewSkill(possibleTargets, primaryTarget);
		}
	}
}
