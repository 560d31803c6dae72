using System.Collections.Generic;

/// <summary>
/// Adds, changes and removes the current user's pets (LocalUser.pets, by pet ID) and tells
/// listeners what changed.
/// </summary>
public static class PetManager
{
	public static event System.Action<List<Pet>, string> OnAnyUpdate;
	public static event System.Action<Pet, string> OnNewPetAdded;
	public static event System.Action<Pet, string> OnPetActivated;
	public static event System.Action<Pet, string> OnPetEquipped;
	public static event System.Action<Pet, string> OnPetUpgraded;
	public static event System.Action<Pet, string> OnPetSold;

	static Dictionary<int, Pet> Pets
	{
		get
		{
			LocalUser user = BlitzHelper.currentUser;
			if (user.pets == null)
				user.pets = new Dictionary<int, Pet>();
			return user.pets;
		}
	}

	/// <summary>
	/// The pets as the server sent them; each is completed from its static data (those with none are
	/// skipped) and also listed in BattleOverData.petsAdded for the rewards screens.
	/// </summary>
	public static void addPets(IEnumerable<Pet> serverPets, string source)
	{
		List<Pet> added = new List<Pet>();
		foreach (Pet serverPet in serverPets)
		{
			Pet pet = Pet.FromServer(serverPet);
			if (pet == null)
				continue;
			Pets[pet.petID] = pet;
			added.Add(pet);
			if (BattleOverData.petsAdded == null)
				BattleOverData.petsAdded = new List<Pet>();
			BattleOverData.petsAdded.Add(pet);
			if (OnNewPetAdded != null)
				OnNewPetAdded(pet, source);
		}
		AnyUpdate(added, source);
	}

	/// <summary>A pet leaves the user by being sold.</summary>
	public static void RemovePet(int petID, string source)
	{
		Pet pet;
		if (!Pets.TryGetValue(petID, out pet))
			return;
		Pets.Remove(petID);
		ClearHeroCache(pet);
		if (OnPetSold != null)
			OnPetSold(pet, source);
		AnyUpdate(new List<Pet> { pet }, source);
	}

	/// <summary>The server's new state of an upgraded pet replaces its level and stats.</summary>
	public static void UpgradePet(Pet upgraded, string source)
	{
		Pet pet;
		if (upgraded == null || !Pets.TryGetValue(upgraded.petID, out pet))
			return;
		pet.level = upgraded.level;
		pet.primaryStat = upgraded.primaryStat;
		pet.secondaryStat = upgraded.secondaryStat;
		pet.tertiaryStat = upgraded.tertiaryStat;
		pet.ClearCache();
		ClearHeroCache(pet);
		if (OnPetUpgraded != null)
			OnPetUpgraded(pet, source);
		AnyUpdate(new List<Pet> { pet }, source);
	}

	public static void EquipPet(Pet equipped, string source)
	{
		Pet pet;
		if (equipped == null || !Pets.TryGetValue(equipped.petID, out pet))
			return;
		ClearHeroCache(pet);
		pet.unitID = equipped.unitID;
		pet.active = equipped.active;
		pet.ClearCache();
		ClearHeroCache(pet);
		if (OnPetEquipped != null)
			OnPetEquipped(pet, source);
		AnyUpdate(new List<Pet> { pet }, source);
	}

	public static void UnequipPet(ServerObjects.PetUnequippedObj unequipped, string source)
	{
		Pet pet;
		if (unequipped == null || !Pets.TryGetValue(unequipped.petID, out pet))
			return;
		ClearHeroCache(pet);
		pet.unitID = 0;
		pet.active = false;
		pet.ClearCache();
		AnyUpdate(new List<Pet> { pet }, source);
	}

	/// <summary>
	/// Makes the pet its hero's active one; the hero's other pets stop being active.
	/// </summary>
	public static void ActivatePet(Pet pet, string source)
	{
		foreach (Pet other in Pets.Values)
		{
			if (other != pet && other.unitID == pet.unitID)
				other.active = false;
		}
		pet.active = true;
		ClearHeroCache(pet);
		if (OnPetActivated != null)
			OnPetActivated(pet, source);
	}

	public static void DeactivatePet(Pet pet, string source)
	{
		pet.active = false;
		ClearHeroCache(pet);
	}

	static void ClearHeroCache(Pet pet)
	{
		Character hero = pet.equippedTo;
		if (hero != null)
			hero.ClearCachedPet();
	}

	static void AnyUpdate(List<Pet> pets, string source)
	{
		if (OnAnyUpdate != null)
			OnAnyUpdate(pets, source);
	}
}
