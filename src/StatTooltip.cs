/*
 * Fills a stat tooltip's header, info and footer texts and zoops its panel in or out. Awake hides
 * the panel and registers the instance, so Get returns the most recently awakened one, or null
 * before any has awakened.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip for a hero stat, with a footer line (the pet bonus to that stat).
/// </summary>
public class StatTooltip : MonoBehaviour
{
    private static StatTooltip s_Instance;

    [SerializeField] private GameObject m_Panel;
    [SerializeField] private Text m_HeaderText;
    [SerializeField] private Text m_InfoText;
    [SerializeField] private Text m_FooterText;

    public static StatTooltip Get()
    {
        return s_Instance;
    }

    private void Awake()
    {
        s_Instance = this;
        // Starts hidden so the first OpenTooltip zoops it in.
        m_Panel.SetActive(false);
    }

    public void OpenTooltip(GSTooltip tooltip, string footerText)
    {
        m_HeaderText.text = tooltip.localizedHeaderText;
        m_InfoText.text = tooltip.localizedInfoText;
        m_FooterText.text = footerText;
        ZoopAnimation.StartZoop(m_Panel, true);
    }

    public void CloseTooltip()
    {
        ZoopAnimation.StartZoop(m_Panel, false);
    }
}
