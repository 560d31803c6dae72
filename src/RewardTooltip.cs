/*
 * Lists possible rewards in one shared panel. Awake registers the component as the instance Get
 * returns and hides the panel; OpenTooltip fills the text and pops the panel in, and CloseTooltip
 * pops it out, both through ZoopAnimation.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip listing possible rewards: each item with its quantity range and its chance.
/// </summary>
public class RewardTooltip : MonoBehaviour
{
    private static RewardTooltip s_Instance;

    [SerializeField] private RectTransform m_Panel;
    [SerializeField] private Text m_TitleText;
    [SerializeField] private Text m_ListText;

    public static RewardTooltip Get()
    {
        return s_Instance;
    }

    private void Awake()
    {
        // The last one to wake wins, and Get returns null until some RewardTooltip has woken.
        s_Instance = this;
        m_Panel.gameObject.SetActive(false);
    }

    /// <summary>
    /// The title is a term (none when null); a screen position, when given, places the panel.
    /// </summary>
    public void OpenTooltip(List<DB.CraftingDB.QuantityChanceItem> items, Vector2? screenPosition = null, string titleTerm = null)
    {
        m_TitleText.text = string.IsNullOrEmpty(titleTerm) ? string.Empty : LocUtil.Localize(titleTerm);
        StringBuilder list = new StringBuilder();
        foreach (DB.CraftingDB.QuantityChanceItem reward in items)
        {
            // For example, min 2 and max 5 show "2-5", while min 3 and max 3 show just "3".
            string quantity = reward.minQuantity == reward.maxQuantity ? reward.minQuantity.ToString() : reward.minQuantity + "-" + reward.maxQuantity;
            list.Append(reward.item.localizedDisplayName).Append(" x").Append(quantity);
            // A chance of 1 or more is a sure drop, so no percent is shown; 0.125 shows "12.5%",
            // because the format keeps at most one decimal.
            if (reward.chance < 1f)
            {
                list.Append(" (").Append((reward.chance * 100f).ToString("0.#")).Append("%)");
            }
            list.Append('\n');
        }
        // Trimming drops the newline after the last entry.
        m_ListText.text = list.ToString().TrimEnd('\n');
        if (screenPosition.HasValue)
        {
            m_Panel.position = screenPosition.Value;
        }
        ZoopAnimation.StartZoop(m_Panel.gameObject, true);
    }

    public void CloseTooltip()
    {
        ZoopAnimation.StartZoop(m_Panel.gameObject, false);
    }
}
