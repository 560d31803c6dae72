/*
 * Builds one reward tile from a prefab and fills it according to the reward's item category: a
 * hero portrait, a hero-piece image, a pet sprite, or a generic sprite, each with a quantity
 * label. The quantity reads "xN" for a fixed amount or "min-max" for a range. Each static
 * InstantiateAs* factory clones the prefab through the private Instantiate, records
 * m_RewardCategory, and then calls the matching SetupAs* method. The generic factories also record
 * m_Item first, because the generic setups read it to build their tooltip. Hero and hero-piece
 * setups cache a Character and make the tile's own Button open the hero info menu; if there is no
 * Button, a hero-card tooltip is shown instead.
 */
using System.Linq;
using DB;

using UnityEngine;
using UnityEngine.UI;


public class listItem_PvpMainHorizontalReward : MonoBehaviour
{
	public GameObject heroPieceParent;
	public SpriteSwapper heroPieceImage;
	public SpriteSwapper rewardImage;
	public SimpleCharacterPortrait heroPortrait;
	public Text quantityText;
	public TooltipButton m_Tooltip;
	/// <summary>
	/// Only the generic factories set this. The hero and pet paths leave it null, so a generic
	/// setup called on such a tile builds no tooltip.
	/// </summary>
	protected GSItem m_Item;

	private Button m_HeroButton;
	/// <summary>
	/// Written by SetupHeroButton and SetupTokenButton, then read later inside the click lambdas
	/// when the menu has opened.
	/// </summary>
	private Character m_CachedHero;

    public GameObject m_BonusRewardsBanner;

	/// <summary>
	/// Holds an ItemCategory as an int. The generic factories copy it from item.category, while the
	/// hero, piece and pet factories assign a fixed category.
	/// </summary>
	public int m_RewardCategory;

	/// <summary>
	/// Chooses the tile type from the item's category. For Unit items, val1 of the first item
	/// attribute is used as the hero's class ID. For UnitPiece items, the item ID is used as the
	/// hero's token ID. Experience items use the fixed sprite "xp_v1". Any other category uses
	/// item.img, or an empty string when img is null.
	/// </summary>
	public static listItem_PvpMainHorizontalReward InstantiateAsItem(GSItem item, int quantity = 1)
	{
		switch((ItemCategory)item.category)
		{
			case ItemCategory.Unit:
				var heroitemlist = DB.ItemDB.GetItemAttributes(item.ID);
				return InstantiateAsHero(GSCharacter.ByClassID(heroitemlist.FirstOrDefault().val1), quantity);
			case ItemCategory.UnitPiece:
				return InstantiateAsHeroPiece(GSCharacter.ByTokenID(item.ID), quantity);
			case ItemCategory.PremiumCurrency:
				// The quantity argument is ignored here; the shown amount comes from
				// ItemDB.CurrencyAmount.
				return InstantiateAsGeneric(DB.ItemDB.CurrencySpritePath(item.ID, false), DB.ItemDB.CurrencyAmount(item.ID), item);
			case ItemCategory.SpiritPet:
				GSPet pet = GSPet.ByItemID(item.ID);
				// Pets always show "x1", whatever quantity was passed in.
				return InstantiateAsPet(pet, 1);
			case ItemCategory.Experience:
				return InstantiateAsGeneric("xp_v1", quantity, item);
			default:
				return InstantiateAsGeneric((item.img != null ? item.img : string.Empty), quantity, item);
		}
	}

    /// <summary>
    /// Range version of InstantiateAsItem. When min equals max, it delegates to InstantiateAsItem,
    /// so min 3 and max 3 gives "x3", while min 2 and max 5 gives "2-5". The delegation also means
    /// that in the equal case, currency falls back to CurrencyAmount and pets fall back to 1.
    /// </summary>
    public static listItem_PvpMainHorizontalReward InstantiateAsQCItem(GSItem item, int minquantity, int maxquantity)
    {
		if(item == null)
        {
			Debug.Log("well shit");
        }
        if(minquantity == maxquantity)
        {
			return InstantiateAsItem(item, minquantity);
        }
		switch((ItemCategory)item.category)
		{
			case ItemCategory.Unit:
				var heroitemlist = DB.ItemDB.GetItemAttributes(item.ID);
				return InstantiateAsQCHero(GSCharacter.ByClassID(heroitemlist.FirstOrDefault().val1), minquantity, maxquantity);
			case ItemCategory.UnitPiece:
				return InstantiateAsQCHeroPiece(GSCharacter.ByTokenID(item.ID), minquantity, maxquantity);
			case ItemCategory.PremiumCurrency:
				// Unlike the fixed-amount path, currency here shows the passed range and does not
				// use CurrencyAmount.
				return InstantiateAsQCGeneric(DB.ItemDB.CurrencySpritePath(item.ID, false), minquantity, maxquantity, item);
			case ItemCategory.SpiritPet:
				GSPet pet = GSPet.ByItemID(item.ID);
				return InstantiateAsQCPet(pet, minquantity, maxquantity);
			case ItemCategory.Experience:
				return InstantiateAsQCGeneric("xp_v1", minquantity, maxquantity, item);
			default:
				return InstantiateAsQCGeneric((item.img != null ? item.img : string.Empty), minquantity, maxquantity, item);
		}
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsGeneric(string spriteName, int quantity, GSItem item)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		// Must be assigned before SetupAsGeneric, which checks m_Item to decide whether to build
		// the tooltip.
		newPiece.m_Item = item;
		newPiece.m_RewardCategory = item.category;
		newPiece.SetupAsGeneric(spriteName, quantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsHeroPiece(GSCharacter staticCharacter, int quantity)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.UnitPiece;
		newPiece.SetupAsHeroPiece(staticCharacter, quantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsHero(GSCharacter staticCharacter, int quantity, GSItem aItem = null)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.Unit;
		newPiece.SetupAsHero(staticCharacter, quantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsPet(GSPet pet, int quantity)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.SpiritPet;
		newPiece.SetupAsGSPet(pet, quantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsPet(Pet pet, int quantity)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.SpiritPet;
		newPiece.SetupAsPet(pet, quantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsQCGeneric(string spriteName, int minquantity, int maxquantity, GSItem item)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_Item = item;
		newPiece.m_RewardCategory = item.category;
		newPiece.SetupAsQCGeneric(spriteName, minquantity, maxquantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsQCHeroPiece(GSCharacter staticCharacter, int minquantity, int maxquantity)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.UnitPiece;
		newPiece.SetupAsQCHeroPiece(staticCharacter, minquantity, maxquantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsQCHero(GSCharacter staticCharacter, int minquantity, int maxquantity, GSItem aItem = null)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.Unit;
		newPiece.SetupAsQCHero(staticCharacter, minquantity, maxquantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsQCPet(GSPet pet, int minquantity, int maxquantity)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.SpiritPet;
		newPiece.SetupAsQCGSPet(pet, minquantity, maxquantity);
		return newPiece;
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsQCPet(Pet pet, int minquantity, int maxquantity)
	{
		listItem_PvpMainHorizontalReward newPiece = Instantiate();
		newPiece.m_RewardCategory = (int)ItemCategory.SpiritPet;
		newPiece.SetupAsQCPet(pet, minquantity, maxquantity);
		return newPiece;
	}

	/// <summary>
	/// Loads the prefab from Resources on every call and clones it with no parent, so the caller is
	/// responsible for parenting the returned tile.
	/// </summary>
	private static listItem_PvpMainHorizontalReward Instantiate()
	{
		listItem_PvpMainHorizontalReward prefab = Resources.Load<listItem_PvpMainHorizontalReward>(ResourcePaths.LISTITEM_PVPMAINHORIZONTALREWARD_RESOURCES_PATH);
		return GameObject.Instantiate (prefab);
	}

	/// <summary>
	/// The tooltip is built only when both m_Tooltip and m_Item are present. It uses m_Item.img
	/// rather than spriteName, so the tile sprite and the tooltip image can differ, as with
	/// currency sprites taken from CurrencySpritePath.
	/// </summary>
	public void SetupAsGeneric(string spriteName, int quantity)
	{
		rewardImage.gameObject.SetActive (true);
		rewardImage.SetSprite(spriteName);
		// For example, a quantity of 5 is shown as "x5".
		quantityText.text = "x" + quantity.ToString ();
		if(m_Tooltip != null && m_Item != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img, null);
		}
	}

    public void SetupAsHeroPiece(GSCharacter staticCharacter, int quantity)
    {
        heroPieceParent.SetActive( true );
        heroPieceImage.SetSprite(staticCharacter.image);
        quantityText.text = "x" + quantity.ToString();
		SetupTokenButton(staticCharacter);
    }

	public void SetupAsHero(GSCharacter staticCharacter, int quantity)
    {
        heroPortrait.gameObject.SetActive (true);
        heroPortrait.InitializeStaticCharacter(staticCharacter);
        quantityText.text = "x" + quantity.ToString ();
		SetupHeroButton(staticCharacter);
	}

	/// <summary>
	/// Same as SetupAsGSPet except that the quantity text keeps its existing color. A space is
	/// appended to the pet name in the tooltip title.
	/// </summary>
	public void SetupAsPet(Pet pet, int quantity)
	{
		rewardImage.gameObject.SetActive (true);
		rewardImage.SetSprite(pet.image);
		quantityText.text = "x" + quantity.ToString();
		if(m_Tooltip != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image);
		}
	}

	public void SetupAsGSPet(GSPet pet, int quantity)
	{
		rewardImage.gameObject.SetActive (true);
		rewardImage.SetSprite(pet.image);
		quantityText.text = "x" + quantity.ToString();
		// Only the GSPet variants tint the quantity text with the pet's rarity color.
		quantityText.color = pet.rarityColor;
		if(m_Tooltip != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image);
		}
	}

	/// <summary>
	/// Range text carries no "x" prefix: min 2 and max 5 gives "2-5".
	/// </summary>
	public void SetupAsQCGeneric(string spriteName, int minquantity, int maxquantity)
	{
		rewardImage.gameObject.SetActive (true);
		rewardImage.SetSprite(spriteName);
		quantityText.text = minquantity + "-" + maxquantity;
		if(m_Tooltip != null && m_Item != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(m_Item.localizedDisplayName, m_Item.localizedDisplayDescription, m_Item.img, null);
		}
	}

	public void SetupAsQCHeroPiece(GSCharacter staticCharacter, int minquantity, int maxquantity)
	{
		heroPieceParent.SetActive(true);
		heroPieceImage.SetSprite(staticCharacter.image);
		quantityText.text = minquantity + "-" + maxquantity;
		SetupTokenButton(staticCharacter);
	}

	public void SetupAsQCHero(GSCharacter staticCharacter, int minquantity, int maxquantity)
	{
		heroPortrait.gameObject.SetActive (true);
		heroPortrait.InitializeStaticCharacter(staticCharacter);
		quantityText.text = minquantity + "-" + maxquantity;
		SetupHeroButton(staticCharacter);
	}

	public void SetupAsQCPet(Pet pet, int minquantity, int maxquantity)
	{
		rewardImage.gameObject.SetActive (true);
		rewardImage.SetSprite(pet.image);
		quantityText.text = minquantity + "-" + maxquantity;
		if(m_Tooltip != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image);
		}
	}

	public void SetupAsQCGSPet(GSPet pet, int minquantity, int maxquantity)
	{
		rewardImage.gameObject.SetActive (true);
		rewardImage.SetSprite(pet.image);
		quantityText.text = minquantity + "-" + maxquantity;
		quantityText.color = pet.rarityColor;
		if(m_Tooltip != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(pet.localizedName + " ", pet.localizedRarity, pet.image);
		}
	}

	/// <summary>
	/// Looks for a Button on this same GameObject. If one exists, clicks open the hero info menu
	/// and the tooltip component is disabled. If not, the tooltip shows a hero card whose title is
	/// the display name and name joined by a space. Each call adds one more click listener, so a
	/// tile should be set up only once.
	/// </summary>
	private void SetupHeroButton(GSCharacter character)
	{
		// Cache the Character object, as it's the only thing
		// Menu_HeroInfo currently expects
		m_CachedHero = Character.FromCharacter(character);

		// Enable the button component
		m_HeroButton = GetComponent<Button>();
		if(m_HeroButton != null)
		{
			m_HeroButton.onClick.AddListener(OnHeroButtonClicked);
			if(m_Tooltip != null)
				m_Tooltip.enabled = false;
		}
		else if (m_Tooltip != null)
		{
			// If it couldn't be added, fall back to tooltips
			m_Tooltip.SetCustomTooltipWithHeroCard(character.localizedDisplayName + " " + character.localizedName, character.localizedStory, character.id);
		}
	}

	/// <summary>
	/// Identical to SetupHeroButton except that it wires OnHeroTokenClicked, which passes an extra
	/// true argument to the menu.
	/// </summary>
	private void SetupTokenButton(GSCharacter character)
	{
		// Cache the Character object, as it's the only thing
		// Menu_HeroInfo currently expects
		m_CachedHero = Character.FromCharacter(character);
		// Enable the button component
		m_HeroButton = GetComponent<Button>();
		if(m_HeroButton != null)
		{
			m_HeroButton.onClick.AddListener(OnHeroTokenClicked);
			if(m_Tooltip != null)
				m_Tooltip.enabled = false;
		}
		else if (m_Tooltip != null)
		{
			// If it couldn't be added, fall back to tooltips
			m_Tooltip.SetCustomTooltipWithHeroCard(character.localizedDisplayName + " " + character.localizedName, character.localizedStory, character.id);
		}
	}

	/// <summary>
	/// Does nothing when VillageManager.Instance is null. Otherwise the lambda runs with the opened
	/// menu and passes the cached hero plus true.
	/// </summary>
	private void OnHeroTokenClicked()
	{
		// Open the hero info menu
		if (VillageManager.Instance != null)
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
				{
					menu.Setup(m_CachedHero, true);
				});
	}

	/// <summary>
	/// Same as OnHeroTokenClicked, but calls menu.Setup with only the cached hero.
	/// </summary>
	private void OnHeroButtonClicked()
	{
		// Open the hero info menu
		if (VillageManager.Instance != null)
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
				{
					menu.Setup(m_CachedHero);
				});
	}
}
