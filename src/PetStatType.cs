/// <summary>
/// The stat a pet's stat line raises (Pet.Stat.type; the server sends it as a number).
/// </summary>
public enum PetStatType
{
	None = 0,
	Health,
	Attack,
	Defense,
	Speed,
	Crit,
	CritDamage,
	Skill
}
