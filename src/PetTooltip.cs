/*
 * Shows one pet's tooltip through a shared instance: Awake registers the component and hides the
 * panel. OpenTooltip fills in the image, the name with the level, and one line per stat line, then
 * animates the panel in. CloseTooltip animates it out.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip for a pet: its image, name, level and the stats it gives.
/// </summary>
public class PetTooltip : MonoBehaviour
{
    private static PetTooltip s_Instance;

    [SerializeField] private GameObject m_Panel;
    [SerializeField] private SpriteSwapper m_Image;
    [SerializeField] private Text m_NameText;
    [SerializeField] private Text m_StatsText;

    public static PetTooltip Get()
    {
        // Returns whichever instance ran Awake last, or null before any has.
        return s_Instance;
    }

    private void Awake()
    {
        s_Instance = this;
        m_Panel.SetActive(false);
    }

    public void OpenTooltip(Pet pet)
    {
        if (pet == null)
        {
            return;
        }
        m_Image.SetSprite(pet.image, false);
        m_NameText.text = pet.localizedName + " " + LocUtil.Localize("TXT_UI_Generic_Level") + " " + pet.level;
        StringBuilder stats = new StringBuilder();
        foreach (Pet.Stat stat in pet.stats)
        {
            // Each line reads as the localized stat name, a plus sign and the amount rounded to a
            // whole number.
            stats.Append(LocUtil.LocalizeEnum(stat.type)).Append(" +").Append(Mathf.RoundToInt(stat.amount)).Append('\n');
        }
        // Trimming drops the newline after the last line, so a pet with no stat lines shows empty
        // text.
        m_StatsText.text = stats.ToString().TrimEnd('\n');
        ZoopAnimation.StartZoop(m_Panel, true);
    }

    public void CloseTooltip()
    {
        ZoopAnimation.StartZoop(m_Panel, false);
    }
}
