/*
 * Lists the reward bundles for one tiered gacha event and animates the list open. The entries are
 * built only on the first Init, in reverse order of the event's bundle data, and later calls reuse
 * them whatever event ID is passed. Scrolling is enabled only when there are more than three
 * entries.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_TieredGachaReward : GameMenu, IGameMenu {
    [SerializeField] private GameObject m_EntryPrefab;
    [SerializeField] private GameObject m_Container;
    [SerializeField] private ScrollRect m_ScrollRect;
    [SerializeField] private ZoopAnimation m_Zoop;

    private List<listItem_TieredGachaRewardBundle> m_Entries = new List<listItem_TieredGachaRewardBundle>();

    public void Init(string eventID) {
        if (m_Entries.Count <= 0) {
            List<GSTieredGachaItems> bundleData = GSTieredGachaItems.ByEventId(eventID);
            for (int i = bundleData.Count - 1; i >= 0; i--) {
                GameObject go = Instantiate(m_EntryPrefab);
                go.transform.SetParent(m_Container.transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;

                listItem_TieredGachaRewardBundle bundle = go.GetComponent<listItem_TieredGachaRewardBundle>();
                bundle.Init(bundleData[i]);
                m_Entries.Add(bundle);
            }

            m_ScrollRect.enabled = m_Entries.Count > 3;
        }

        m_Zoop.ZoopEvent(true);
    }
    public void ChangeTopConfig() {
        if (VillageManager.Instance != null) {
        }
    }
}
