/// <summary>
/// Wounds prevent the character from being healed.
/// </summary>
public class WoundEffect : Effect
{
	public WoundEffect() : base()
	{
	}

	/// <summary>
	/// Always blocks healing while present.
	/// </summary>
	public override bool preventsHealing
	{
		get
		{
			return true;
		}
	}
}
