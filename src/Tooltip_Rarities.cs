/*
 * Fills a rarity tooltip's rows when it is enabled and closes it with a zoop on a left click or
 * Escape. Static mode lists the rarity names from rarity 1 upward in their colours. Dynamic mode
 * reads the unit selected in the hero collection menu and lists its rarity's ranks leading to the
 * next rarity. It marks the unit's current rank in a heavier font and fades the rows before it.
 * m_isStaticTooltip chooses the mode each time the tooltip is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tooltip_Rarities : MonoBehaviour {

    public List<Text> m_TextRarities;
    public List<Sprite> m_SpriteRarities;
    public List<SpriteSwapper> m_IconRarities;
    public Text m_TextHeader;
    public Font m_KlintBlack;
    public Font m_KlintBold;
    public bool m_isStaticTooltip = true;

    void OnEnable () {
        if (m_isStaticTooltip)
            SetStaticRarities();
        else
            SetDynamicRarities();
	}

    /// <summary>
    /// Row i shows rarity i + 1, so localizeRarityIDSuffix needs keys 1 to Count.
    /// </summary>
    private void SetStaticRarities() {
        for (int i = 0; i < m_TextRarities.Count; ++i) {
            m_TextRarities[i].text = LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[i + 1]);
            m_TextRarities[i].color = ColorConstants.RarityColor(i + 1);
        }
    }

    /// <summary>
    /// The first icon shows the unit's rarity (sprite index rarity - 1) and the second shows the
    /// next one (index rarity). The header reads "current &gt; next".
    /// </summary>
    void SetDynamicRarities() {
        menu_HeroCollections heroCollection = VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection);

        if(m_IconRarities[0] != null) {
            m_IconRarities[0].SetSprite(m_SpriteRarities[heroCollection.m_SelectedUnit.rarity - 1].name);
        }
        if(m_IconRarities[1] != null) {
            m_IconRarities[1].SetSprite(m_SpriteRarities[heroCollection.m_SelectedUnit.rarity].name);
        }

        m_TextHeader.text = heroCollection.m_SelectedUnit.localizedDisplayRarity + " > " + GetDisplayRarity(heroCollection.m_SelectedUnit.rarity, 0, true);

        bool displayStroke = false;
        // Every row but the last shows "name rank" in the current rarity's colour, and the last
        // shows the next rarity's name in its colour. With 4 rows and rarity name X this gives "X
        // 1", "X 2", "X 3", then the next name.
        for (int i = 1; i <= m_TextRarities.Count; ++i) {
            if (i == m_TextRarities.Count) { // Last node
                m_TextRarities[i - 1].text = GetDisplayRarity(heroCollection.m_SelectedUnit.rarity, i, true);
                m_TextRarities[i - 1].color = ColorConstants.RarityColor( heroCollection.m_SelectedUnit.rarity + 1 );
            } else {
                m_TextRarities[i - 1].text = GetDisplayRarity(heroCollection.m_SelectedUnit.rarity, i, false);
                m_TextRarities[i - 1].color = ColorConstants.RarityColor( heroCollection.m_SelectedUnit.rarity );
            }

            // The row matching the unit's displayed rarity gets m_KlintBlack. From that row on no
            // row is faded, so only earlier rows drop to 0.4 alpha.
            if (heroCollection.m_SelectedUnit.localizedDisplayRarity == m_TextRarities[i - 1].text)
            {
                displayStroke = true;
                m_TextRarities[i - 1].font = m_KlintBlack;
            }
            else
            {
                m_TextRarities[i - 1].font = m_KlintBold;
            }

            if (!displayStroke)
            {
                m_TextRarities[i - 1].CrossFadeAlpha(0.4f, 0.0f, true);
            }
        }
    }

    /// <summary>
    /// With maxRank and a known next rarity, this returns the next rarity's name. Otherwise it
    /// returns "name rank" for this rarity. For an unknown rarity it logs an error and returns
    /// Core.Str.EMPTY.
    /// </summary>
    string GetDisplayRarity(int rarity, int rank, bool maxRank ) {
        if (maxRank && GSCharacter.localizeRarityIDSuffix.ContainsKey( rarity+1) )
            return LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity + 1]);

        if (GSCharacter.localizeRarityIDSuffix.ContainsKey( rarity ))
            return string.Format(
                "{0} {1}",
                LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity]),
                rank
                );

        Debug.LogError("GSCharacter.localizedDisplayRarity: Failed to localized rarity " + rarity + " of rank " + rank + ".");
        return Core.Str.EMPTY;
    }

	void Update () {
        // A left click anywhere, or releasing Escape, closes the tooltip.
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape) ) {
            ZoopAnimation.StartZoop(gameObject, false, null);
        }
	}
}
