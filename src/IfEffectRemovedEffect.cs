using Core;

/// <summary>
/// A branch after a RemoveEffects effect: when that removed something (m_EffectRemoved, set by
/// RemoveEffectsEffect) the chain goes on with sequenceID, otherwise with elseSequenceID. It does
/// nothing itself.
/// </summary>
public class IfEffectRemovedEffect : Effect
{
	public bool m_EffectRemoved;

	public IfEffectRemovedEffect()
	{
	}

	public override bool hasNoDirectEffect
	{
		get { return true; }
	}

	public override void Apply(int hitNumber = -1)
	{
	}

	public override Effect sequenceEffect
	{
		get
		{
			if (m_EffectRemoved)
			{
				return base.sequenceEffect;
			}
			if (_sequenceEffect == null && !Str.IsEmpty(elseSequenceID) && GSEffect.IDExists(elseSequenceID))
			{
				_sequenceEffect = FromStaticEffect(GSEffect.ByID(elseSequenceID), sourceSkill, caster, target, 1f);
				_sequenceEffect.previousAmount = previousAmount;
			}
			return _sequenceEffect;
		}
	}
}
