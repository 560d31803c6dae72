/// <summary>
/// GSItem.category values. Several names stand for the same category (Unit/Hero/character...).
/// </summary>
public enum ItemCategory
{
	None = 0,
	Pack = 2,
	/// <summary>
	/// Names that share one value are the same member at runtime, so comparisons and switches can't
	/// tell them apart, and ToString on such a value may return any of its names.
	/// </summary>
	Unit = 3, Hero = 3, character = 3,
	Summon = 4, Key = 4, SummoningKey = 4,
	UltraRare = 5,
	awakeGem = 6,
	ItemCollection = 7,
	GuildGift = 8,
	staminaItem = 9,
	GiveCurrency = 10, Currency = 10, CURRENCY = 10,
	UnitPiece = 11, HeroPiece = 11,
	SpiritPet = 12, Pet = 12, pet = 12,
	Xp = 13, Experience = 13,
	PetEgg = 14,
	Consumable = 15,
	Future = 16,
	AvatarPortrait = 17,
	AvatarFrame = 18,
	CraftingItem = 19,
	LOOT_TOKEN = 20,
	EXCHANGE_ITEM = 21,
	RECIPE_MATERIAL = 22,
	EVOLVING_MATERIAL = 23,
	CHEST = 24,
	BAG = 25,
	MultiPurposeItem = 26, MultipurposeItem = 26, Multipurpose = 26,
	PremiumCurrency = 27, GiveCrown = 27
}
