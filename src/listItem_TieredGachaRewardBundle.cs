/*
 * Shows one tier of a gacha reward: its pack icon, its cost icon and amount, and a horizontal list
 * of every reward the linked gacha box can yield. On the first Init the box's entries are
 * flattened into quantity-and-chance items, merged, sorted by category and cloned from a template
 * row into the container. Later Init calls refresh the icons, cost, tooltip and edge gradients but
 * keep the rows already built. Scrolled repeats the gradient check so the fades follow the scroll
 * position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DB;

public class listItem_TieredGachaRewardBundle : MonoBehaviour 
{
    [SerializeField] private SpriteSwapper m_PackIcon  = null;
    [SerializeField] private SpriteSwapper m_ResourceIcon  = null;
    [SerializeField] private Text m_ResourceCost = null;
    [SerializeField] private GameObject m_Container  = null;
    [SerializeField] private GameObject m_ItemEntry  = null;
    [SerializeField] private GameObject m_LeftGradient = null;
    [SerializeField] private GameObject m_RightGradient = null;
    [SerializeField] private ScrollRect m_Rect = null;
    [SerializeField] private TooltipButton m_TT;
    /// <summary>
    /// Keyed by the strings GroupLikeItems produces, and replaced whole when the rows are built.
    /// </summary>
    private Dictionary<string, CraftingDB.QuantityChanceItem> m_UniqueItems = new Dictionary<string, CraftingDB.QuantityChanceItem>();
    /// <summary>
    /// While this is empty the rows are built, and after that never again. This keeps a repeated
    /// Init from adding duplicate rows, but it also means rows from a first tieredBox stay in place
    /// if a different one is passed later.
    /// </summary>
    private List<listItem_GauntletRewardInfo> m_Entries = new List<listItem_GauntletRewardInfo>();

	public void Init(GSTieredGachaItems tieredBox)
    {
        GSGachaBox gacha = GSStaticData<GSGachaBox>.ByID(tieredBox.gacha_id);


        m_PackIcon.SetSprite(tieredBox.object_image);
        m_ResourceIcon.SetSprite(tieredBox.GetIcon());
        m_ResourceCost.text = tieredBox.GetAmountRequired().ToString();

        List<CraftingDB.QuantityChanceItem> rewards = new List<CraftingDB.QuantityChanceItem>();
        if (m_Entries.Count <= 0)
        {
            List<GSGachaList> gachaItems = GSGachaList.ByGachaBoxID(gacha.id);
            for (int i = 0; i < gachaItems.Count; ++i)
            {
                // Each gacha entry is tried as a pack, then as a craft, then as a plain item. The
                // first of these that returns any results supplies this entry's rewards.
                List<CraftingDB.QuantityChanceItem> items = CraftingDB.FlattenPackQC(gachaItems[i].ItemID);
                if (items.Count <= 0)
                {
                    items = CraftingDB.FlattenCraftQC(gachaItems[i].ItemID);
                }
                if (items.Count <= 0)
                {
                    items = CraftingDB.FlattenItemQC(gachaItems[i].ItemID);
                }
                for (int j = 0; j < items.Count; ++j)
                {
                    rewards.Add(items[j]);
                }

            }

            // Merges the rewards from every entry into one value per key, so the same item reached
            // through several entries shows as a single row.
            m_UniqueItems = CraftingDB.GroupLikeItems(rewards, false);
            List<CraftingDB.QuantityChanceItem> itemValues = new List<CraftingDB.QuantityChanceItem>(m_UniqueItems.Values);
            itemValues = CraftingDB.SortItemsByCategory(itemValues);
            foreach (CraftingDB.QuantityChanceItem kvp in itemValues)
            {
                // Each row is a copy of the template. Scale and local position are reset after
                // SetParent because parenting keeps world position by default, which can leave the
                // copy scaled or offset under the container.
                GameObject go = GameObject.Instantiate(m_ItemEntry);
                go.transform.SetParent(m_Container.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                listItem_GauntletRewardInfo reward = go.GetComponent< listItem_GauntletRewardInfo>();
                reward.Initialize(kvp.item, kvp.minQuantity, kvp.maxQuantity, 1, true);
                m_Entries.Add(reward);
            }
        }

        if (m_TT != null)
        {
            tieredBox.SetTooltip(m_TT);
        }

        // The template is hidden only after it has been cloned, so the clones keep the active
        // state it had at that moment.
        m_ItemEntry.SetActive(false);
        // Example: normalizedPosition.x 0 shows only the right fade, 0.5 shows both, and 1 shows
        // only the left one.
        m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
        m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
    }

    public void Scrolled()
    {
        m_RightGradient.SetActive(m_Rect.normalizedPosition.x <= 0.99f);
        m_LeftGradient.SetActive(m_Rect.normalizedPosition.x >= 0.01f);
    }
}
