using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// An owned pet: its static GSPet data plus what the server keeps of it (ID, item, the hero it is
/// equipped to, level, whether it is the hero's active pet, and its three stat lines).
/// </summary>
public class Pet : GSPet
{
	/// <summary>One stat line: the stat it raises and by how much.</summary>
	public class Stat
	{
		public PetStatType type;
		public float amount;

		public Stat(PetStatType type, float amount)
		{
			this.type = type;
			this.amount = amount;
		}

		public StatType statTypeForPetStatType
		{
			get
			{
				switch (type)
				{
					case PetStatType.Health: return StatType.maxHp;
					case PetStatType.Attack: return StatType.attackPower;
					case PetStatType.Defense: return StatType.defense;
					case PetStatType.Speed: return StatType.speed;
					case PetStatType.Crit: return StatType.crit;
					case PetStatType.CritDamage: return StatType.critDamage;
					case PetStatType.Skill: return StatType.skillPower;
					default: return StatType.none;
				}
			}
		}
	}

	public int petID;
	public int unitID;
	public int level = 1;
	public bool active;
	public PetStatType primaryStat;
	public PetStatType secondaryStat;
	public PetStatType tertiaryStat;

	List<Stat> _stats;
	Skill _passiveSkill;

	/// <summary>
	/// Each stat line gives its stat's "pet stat per level" property times the pet's level.
	/// </summary>
	[JsonIgnore] public List<Stat> stats
	{
		get
		{
			if (_stats == null)
			{
				_stats = new List<Stat>();
				foreach (PetStatType t in new PetStatType[] { primaryStat, secondaryStat, tertiaryStat })
				{
					if (t != PetStatType.None)
						_stats.Add(new Stat(t, GSProperties.ByIdAsFloat("pet " + t.ToString().ToLowerInvariant() + " per level") * level));
				}
			}
			return _stats;
		}
	}

	[JsonIgnore] public float displayPower { get { return GSProperties.ByIdAsFloat("pet power per level") * level; } }
	[JsonIgnore] public int sellPrice { get { return GSProperties.ByIdAsInt("pet sell price per level") * level; } }

	/// <summary>The race ID is the pet item's property.</summary>
	[JsonIgnore] public int race
	{
		get
		{
			GSItem item = DB.ItemDB.GetItem(itemID);
			return item != null ? item.property : 0;
		}
	}

	[JsonIgnore] public string rarityIcon
	{
		get { return "Ico_Rarity_" + System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(rarity ?? string.Empty).Replace(" ", string.Empty); }
	}

	/// <summary>The owned hero this pet is equipped to, or null.</summary>
	[JsonIgnore] public Character equippedTo
	{
		get
		{
			Character c = null;
			if (unitID != 0 && BlitzHelper.currentUser != null && BlitzHelper.currentUser.units != null)
				BlitzHelper.currentUser.units.TryGetValue(unitID, out c);
			return c;
		}
	}

	/// <summary>
	/// The skill the pet gives its hero in battle: the one named by the pet item's first attribute.
	/// </summary>
	[JsonIgnore] public Skill passiveSkill
	{
		get
		{
			if (_passiveSkill == null)
			{
				List<GSItemAttributes> attributes = DB.ItemDB.GetItemAttributes(itemID);
				GSSkill skill = attributes.Count > 0 && !string.IsNullOrEmpty(attributes[0].stringValA) ? GSSkill.ByID(attributes[0].stringValA) : null;
				if (skill != null)
					_passiveSkill = Skill.FromStaticSkill(skill, equippedTo);
			}
			return _passiveSkill;
		}
	}

	public void ClearCache()
	{
		_stats = null;
		_passiveSkill = null;
	}

	/// <summary>
	/// Builds a pet from its static data and the given state; null when there is no static data.
	/// </summary>
	public static Pet FromStatic(GSPet staticPet, int itemID, int unitID, PetStatType primaryStat, PetStatType secondaryStat, PetStatType tertiaryStat, int level, int petID, bool active)
	{
		if (staticPet == null)
			return null;
		Pet pet = JsonConvert.DeserializeObject<Pet>(JsonConvert.SerializeObject(staticPet));
		pet.itemID = itemID;
		pet.unitID = unitID;
		pet.primaryStat = primaryStat;
		pet.secondaryStat = secondaryStat;
		pet.tertiaryStat = tertiaryStat;
		pet.level = level;
		pet.petID = petID;
		pet.active = active;
		return pet;
	}

	/// <summary>
	/// Completes a pet as the server sent it with its static data; null when its item is no pet.
	/// </summary>
	public static Pet FromServer(Pet serverPet)
	{
		if (serverPet == null)
			return null;
		return FromStatic(GSPet.ByItemID(serverPet.itemID), serverPet.itemID, serverPet.unitID, serverPet.primaryStat, serverPet.secondaryStat, serverPet.tertiaryStat, serverPet.level, serverPet.petID, serverPet.active);
	}
}
