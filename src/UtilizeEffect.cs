using UnityEngine;

/// <summary>
/// Passes a calculated utility value to its sequence effect as the previous amount.
/// </summary>
public class UtilizeEffect : Effect
{
	public UtilizeEffect() : base()
	{
	}

	public override bool hasNoDirectEffect
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The follow-up effect is built once; its previousAmount is the utility value at that moment
	/// and is not recomputed.
	/// </summary>
	public override Effect sequenceEffect
	{
		get
		{
			if (_sequenceEffect == null && sequenceStaticEffect != null)
			{
				_sequenceEffect = Effect.FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target, 1f);
				if (_sequenceEffect != null)
				{
					_sequenceEffect.previousAmount = CalculateUtilityValue();
				}
			}
			return _sequenceEffect;
		}
	}

	/// <summary>
	/// The default of 1 is also the value used when a subclass cannot compute.
	/// </summary>
	public virtual float CalculateUtilityValue()
	{
		return 1f;
	}
}
