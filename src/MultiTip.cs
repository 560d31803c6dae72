using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of several tooltips shown at once (ContextualTooltip stacks them): it shows a GSTooltip and
/// places itself above the tips before it.
/// </summary>
public class MultiTip : MonoBehaviour
{
    public RectTransform m_RectTransform;
    [SerializeField] private Text m_HeaderText;
    [SerializeField] private Text m_InfoText;

    /// <summary>
    /// Positions are from the bottom left: the tip sits at xOffset, and at yOffset plus the heights
    /// of the tips below it plus one spacing per tip below.
    /// </summary>
    public void OpenTooltip(string tooltipID, float xOffset, float yOffset, float spacing, float heightBelow, int index)
    {
        GSTooltip tooltip = GSTooltip.CanTooltipBeShown(tooltipID) ? GSStaticData<GSTooltip>.ByID(tooltipID) : null;
        m_HeaderText.text = tooltip != null ? tooltip.localizedHeaderText : string.Empty;
        m_InfoText.text = tooltip != null ? tooltip.localizedInfoText : string.Empty;
        m_RectTransform.anchoredPosition = new Vector2(xOffset, yOffset + heightBelow + spacing * index);
        gameObject.SetActive(true);
    }
}
