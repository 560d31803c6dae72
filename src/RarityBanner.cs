using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Banner showing a hero's rarity: its name on the rarity's color.
/// </summary>
public class RarityBanner : MonoBehaviour
{
    [SerializeField] private Image m_Banner;
    [SerializeField] private Text m_RarityText;

    public void Initialize(GSCharacter character)
    {
        m_Banner.color = character.rarityColor;
        m_RarityText.text = LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[character.rarity]).ToUpper();
    }
}
