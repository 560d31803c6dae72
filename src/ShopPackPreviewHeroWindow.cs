/*
 * After the base hero load, shows the character's upper-cased localized name and rarity, tinting
 * the rarity text with its rarity color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopPackPreviewHeroWindow : HeroWindow
{	
	public Text m_HeroNameText;
	public Text m_HeroRarityText;

	public override void LoadHero(GSCharacter character)
	{
		base.LoadHero(character);
	 
		m_HeroNameText.text = character.localizedName.ToUpper();		
		m_HeroRarityText.color = character.rarityColor;
		m_HeroRarityText.text = character.localizedRarityName.ToUpper();
	}
}
