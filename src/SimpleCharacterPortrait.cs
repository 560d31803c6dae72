/*
 * Draws a character portrait from sprite swappers: the character image, an optional rarity icon,
 * general or legendary skin objects, and optional power and max-level panels. InitializeEmpty
 * shows an empty-slot image. InitializeStaticCharacter shows a character, or an affinity frame,
 * without stats. InitializeCharacter adds the power panel and max-level state on top of the static
 * setup. InitializeItemPortrait shows a dice image for the two dice item ids. The panels and power
 * text are null-checked before use.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class SimpleCharacterPortrait : MonoBehaviour
{
	public SpriteSwapper m_CharacterImage;
	public SpriteSwapper m_RarityImage;
	public SpriteSwapper m_iconPlus;

	public UIDesaturater m_desaturator;

	[SerializeField] private GameObject m_PowerPanel;
	[SerializeField] private GameObject m_MaxLevelPanel;
	[SerializeField] private Text m_PowerText;
	public SpriteSwapper m_TokenFrame;

	static readonly string EMPTY_SLOT = "PvP_Empty_Slot";

	// Skin Support
	[SerializeField] private GameObject[] m_GeneralSkin = new GameObject[0];
	/// <summary>
	/// For a shown character, exactly one skin set is active: the legendary set for legendary
	/// rarity, the general set otherwise.
	/// </summary>
	[SerializeField] private GameObject[] m_LegendarySkin = new GameObject[0];

	public RectTransform GetRectTransform()
	{
		return transform as RectTransform;
	}

	public void InitializeEmpty()
	{
		//Make portait a black hollow husk of a hero
		m_CharacterImage.SetSprite(EMPTY_SLOT);
		if (m_RarityImage != null)
		{
			m_RarityImage.gameObject.SetActive(false);
		}
		if (m_PowerPanel != null)
			m_PowerPanel.SetActive(false);
		if (m_MaxLevelPanel != null)
			m_MaxLevelPanel.SetActive(false);

		foreach(var skinObject in m_GeneralSkin)
		{
			skinObject.SetActive(false);
		}

		foreach(var skinObject in m_LegendarySkin)
		{
			skinObject.SetActive(false);
		}
	}

	public void InitializeCharacter(Character character)
	{
		InitializeStaticCharacter (character);
		if (m_PowerPanel != null)
			m_PowerPanel.SetActive(true);
		// The max-level panel appears only when the character's level has reached or passed its
		// max level.
		if (m_MaxLevelPanel != null)
			m_MaxLevelPanel.SetActive(character.level >= character.maxLevel);
		if (m_PowerText != null)
		{
			LocUtil.AssignText(m_PowerText, GameUtil.FormatNumber(character.displayPower));
		}
	}

	/// <summary>
	/// A non-empty affinity takes precedence over the character. The image becomes "Frame_" plus
	/// the affinity and the rarity icon component is disabled, even if a character is passed. The
	/// character may be null only in that case. Skin objects are left as they were on the affinity
	/// path.
	/// </summary>
	public void InitializeStaticCharacter(GSCharacter character, string affinity = "")
	{
		if (character == null && string.IsNullOrEmpty(affinity))
		{
			Debug.LogError("SimpleCharacterPortrait.Initialize: Character is null.");
			return;
		}
		if (m_PowerPanel != null)
			m_PowerPanel.SetActive(false);
		if (m_MaxLevelPanel != null)
			m_MaxLevelPanel.SetActive(false);

		// Allow us to set the portrait to an affinity for locked selectors
		if(!string.IsNullOrEmpty(affinity))
		{
			m_CharacterImage.SetSprite("Frame_" + affinity);
			if(m_RarityImage != null)
			{
				m_RarityImage.enabled = false;
			}
		}
		else
		{
			m_CharacterImage.SetSprite(character.image);
			if (m_RarityImage != null)
			{
				m_RarityImage.gameObject.SetActive(true);
				m_RarityImage.SetSprite(character.rarityIcon);
			}
			var isLegendary = character.rarity == GSRarity.Legendary;

			foreach(var skinObject in m_GeneralSkin)
			{
				skinObject.SetActive(!isLegendary);
			}

			foreach(var skinObject in m_LegendarySkin)
			{
				skinObject.SetActive(isLegendary);
			}
		}

		// Re-caches the desaturator from this object, replacing any reference assigned in the
		// inspector.
		m_desaturator = this.GetComponent<UIDesaturater>();
	}

	public void InitializeItemPortrait(int itemID)
	{
		m_RarityImage.gameObject.SetActive (false);

		foreach(var skinObject in m_GeneralSkin)
		{
			skinObject.SetActive(true);
		}

		foreach(var skinObject in m_LegendarySkin)
		{
			skinObject.SetActive(false);
		}

		// Item ids other than the two dice ids leave the character image unchanged.
		if (itemID == subMenu_HeroPicker.WHITE_DICE_ID) {
			m_CharacterImage.SetSprite ("3x_dice");
		} else if (itemID == subMenu_HeroPicker.GOLD_DICE_ID) {
			m_CharacterImage.SetSprite ("10x_dice");
		}
	}

	/// <summary>
	/// Looks up the desaturator lazily, so Desaturate works even before any initialize call.
	/// </summary>
	public void Desaturate(bool enable)
	{
		if (m_desaturator == null)
		{
			m_desaturator = this.GetComponent<UIDesaturater>();
		}
		m_desaturator.SetGreyscaled(enable);
	}
}
