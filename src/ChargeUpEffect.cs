using System.Collections.Generic;
using Core;

/// <summary>
/// The caster spends this turn charging; on its next turn BattleManager.FinishChargedSkill uses
/// chargeUpSkill (the skill row named by property, flagged as a charge-up hit) on this effect's
/// target. Stuns and other disabling effects remove the charge.
/// </summary>
public class ChargeUpEffect : Effect
{
	private Skill m_ChargeUpSkill;

	public ChargeUpEffect()
	{
	}

	public Skill chargeUpSkill
	{
		get
		{
			if (m_ChargeUpSkill == null && !Str.IsEmpty(property))
			{
				m_ChargeUpSkill = Skill.FromStaticSkill(GSSkill.ByID(property), caster.character, sourceSkill.skillIndex);
				if (m_ChargeUpSkill != null)
				{
					m_ChargeUpSkill.isChargeUpHit = true;
				}
			}
			return m_ChargeUpSkill;
		}
	}

	public override bool SanityCheck()
	{
		if (Str.IsEmpty(property) || !GSSkill.IDExists(property))
		{
			UnityEngine.Debug.LogError("ChargeUpEffect \"" + id + "\" names no charged skill in property.");
			return false;
		}
		return true;
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);
		applyTo.battleChar.SetAnimatorChargingUp(true);
	}

	public override void CleanUp(float delay = 0f)
	{
		if (!isCleanedUp && applyTo != null)
		{
			applyTo.battleChar.SetAnimatorChargingUp(false);
		}
		base.CleanUp(delay);
	}

	/// <summary>Previews what the charged skill will do, unless that skill would charge again.</summary>
	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		Skill skill = chargeUpSkill;
		if (skill != null && !skill.staticEffectsWithSequences.Exists(x => x.type == EffectType.ChargeUp))
		{
			skill.PreviewSkill(possibleTargets, primaryTarget);
		}
		return base.ApplyEffectPreview(possibleTargets, primaryTarget);
	}

	public override void ClearCache()
	{
		base.ClearCache();
		m_ChargeUpSkill = null;
	}
}
