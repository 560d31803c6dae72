/*
 * Extends the hero window for daily rewards: after the base class loads the hero, it fills in the
 * upper-cased name, the rarity label in the rarity color, and a gem sprite chosen by rarity.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardsHeroWindow : HeroWindow 
{
    public CameraViewportFromRectTransform m_HeroWindow;
    public GameObject m_ResetPanel;
    public Image m_ProgressBar;
    public Text m_ResetTimeText;
    public Text m_ProgressText;
    public Text m_HeroNameText;
    public Text m_HeroRarityText;
    public SpriteSwapper m_HeroRarityGem;

    /// <summary>
    /// The rarity is put after a literal zero, so rarity 3 selects "Gem_Big_03"; a two-digit rarity
    /// such as 10 would give "Gem_Big_010".
    /// </summary>
    private const string c_RarityGemName= "Gem_Big_0{0}";

    public override void LoadHero(GSCharacter character)
    {
        // The base load runs first; the labels are set afterwards.
        base.LoadHero(character);
        LocUtil.AssignText(m_HeroNameText, character.localizedDisplayName.ToUpper() + " " + character.localizedName.ToUpper());
        m_HeroRarityText.color = character.rarityColor;
        m_HeroRarityText.text = character.localizedRarityName.ToUpper();
        m_HeroRarityGem.SetSprite(string.Format(c_RarityGemName, character.rarity));
    }
}
