/// <summary>
/// Survives death once: when its holder dies (BattleCharacter.TryReincarnate) it brings the holder
/// back with its amount of hp (at least 1) and is used up. It is kept through the removal of
/// effects on death.
/// </summary>
public class DeathlessEffect : Effect
{
	public DeathlessEffect()
	{
	}

	public override bool isHeal
	{
		get { return true; }
	}

	protected override float baseHeal
	{
		get { return statAffected == StatType.hp ? amount : 0f; }
	}

	public void OnDeath()
	{
		BattleCharacter holder = applyTo;
		float heal = UnityEngine.Mathf.Max(1f, baseHeal);
		holder.character.RemoveEffect(this);
		holder.ShowReviveTextTargetingThis();
		holder.Revive(heal);
	}
}
