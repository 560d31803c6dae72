/*
 * Fills a lifetime award badge from the award's GSLifetimeAward data: icon, background, an
 * optional effect prefab, the rank text, and a tooltip with the award's name and description.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class listItem_LifetimeAward : MonoBehaviour
{
    [SerializeField]
    private TooltipButton m_Tooltip;

    [SerializeField]
    private SpriteSwapper m_IconImage;

    [SerializeField]
    private SpriteSwapper m_BackgroundImage;

    [SerializeField]
    private RectTransform m_FxParent;

    [SerializeField]
    private Text m_Text;

    private LifetimeAward m_Award;
    private GSLifetimeAward m_AwardData;

    public void Setup(LifetimeAward award)
    {
        m_Award = award;
        m_AwardData = m_Award.GetAwardData();

        // If the data is missing, a warning is logged and the badge visuals and tooltip are left
        // unset.
        if (m_AwardData == null)
        {
            Debug.LogWarningFormat("Could not find GSLifetimeAward data for {0} at rank {1}", m_Award.LinkingID, m_Award.Rank);
            return;
        }

        m_IconImage.SetSprite(m_AwardData.IconImage);
        m_BackgroundImage.SetSprite(m_AwardData.BackgroundImage);

        var fxPrefab = m_AwardData.FxPrefab;
        if (fxPrefab != null)
        {
            // The effect is parented under m_FxParent and keeps its local placement from the
            // prefab.
            Instantiate(fxPrefab, m_FxParent, false);
        }

        m_Text.text = string.Format(m_AwardData.LocalizedShortText, m_AwardData.MinRank);
        m_Text.color = m_AwardData.RankTextColor;

        // The description is formatted with the rank as {0} and the award date as {1}. In
        // "MM/dd/yyyy", the slash becomes the current culture's date separator.
        var tooltip = new GSTooltip()
        {
            localizedHeaderText = m_AwardData.LocalizedName,
            localizedInfoText = string.Format(m_AwardData.LocalizedDescription, m_Award.Rank, m_Award.Timestamp.ToString("MM/dd/yyyy"))
        };

        m_Tooltip.SetCustomTooltip(tooltip);
    }
}
