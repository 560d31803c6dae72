using UnityEngine;

/// <summary>
/// Wyld Shields store their amount, and count as an action controller hit while visible.
/// </summary>
public class WyldShieldEffect : Effect
{
	public WyldShieldEffect() : base()
	{
	}

	public override bool storesAmount
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Counts as a hit only while visible, so a hidden shield does not end a hit in the processor's
	/// queue loop.
	/// </summary>
	public override bool countsAsActionControllerHit
	{
		get
		{
			return isVisible;
		}
	}

	/// <summary>
	/// Fixed at 1 unless a subclass overrides it.
	/// </summary>
	public virtual float shieldPreview
	{
		get
		{
			return 1f;
		}
	}
}
