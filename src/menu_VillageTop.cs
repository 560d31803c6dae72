/*
 * Configures the village top bar from per-section flags and shows an extra item readout when
 * VillageManager has a readout override. Setup sets which sections are active and the override
 * item's tooltip. UpdateReadout refreshes that item's owned count and icon.
 */
using UnityEngine;

public class menu_VillageTop : MonoBehaviour
{
    [SerializeField]
    private GameObject usernameSection = null;
    [SerializeField]
    private GameObject currencySection = null;
    [SerializeField]
    private GameObject optionsSection = null;
    [SerializeField]
    private GameObject pveStamSection = null;
    [SerializeField]
    private GameObject chatSection = null;
    [SerializeField]
    private GameObject questList = null;
    [SerializeField]
    private GameObject quickLootSection = null;
    [SerializeField]
    private GameObject extraItems = null;
    [SerializeField]
    private TooltipButton m_TT = null;
    [SerializeField]
    private SpriteSwapper m_ExtraItemIcon = null;
    [SerializeField]
    private UnityEngine.UI.Text m_TxtExtra;
    [SerializeField]
    private GameObject[] m_ObjectsToFlicker = null;

    public void Setup(bool rootIsVisible, bool showUsername = true, bool showCurrency = true, bool showOptions = true, bool showPVEStam = true, bool showChat = true, bool showQuests = true, bool showQuickLoot = false, bool showExtraItems = false)
    {
        if (m_ObjectsToFlicker != null)
        {
            // Each object is switched off and back on, so its disable and enable callbacks run
            // again if it was active.
            for (int i = 0; i < m_ObjectsToFlicker.Length; i++)
            {
                m_ObjectsToFlicker[i].SetActive(false);
                m_ObjectsToFlicker[i].SetActive(true);
            }
        }

        gameObject.SetActive(rootIsVisible);
        usernameSection.SetActive(showUsername);
        currencySection.SetActive(showCurrency);

        //show options is never used and not setup at all, so for now need to have this here to clean them up
        if (optionsSection != null)
        {
            Destroy(optionsSection);
            optionsSection = null;
        }

        // The extra items section needs both the flag and an override to be shown.
        if (showExtraItems && VillageManager.Instance.ReadoutOverride != null)
        {
            extraItems.SetActive(true);
        }
        else
            extraItems.SetActive(false);


        // Stamina and chat sections are optional and skipped when not assigned.
        if (pveStamSection != null)
        {
            pveStamSection.SetActive(showPVEStam);
        }

        if (chatSection != null)
        {
            chatSection.SetActive(showChat);
        }

        questList.SetActive(showQuests);
        quickLootSection.SetActive(showQuickLoot);

        // Without an override, the tooltip keeps whatever item it had before.
        if(VillageManager.Instance.ReadoutOverride != null)
        m_TT.GenerateFromItem(DB.ItemDB.GetItem(VillageManager.Instance.ReadoutOverride.item_id));
    }

    public void UpdateReadout()
    {
        if (VillageManager.Instance != null)
            if(VillageManager.Instance.ReadoutOverride != null)
                if (BlitzHelper.currentUser != null)
                {
                    // Shows how many of the override item the user owns, or 0 if none. Nothing
                    // changes when the manager, override or user is missing.
                    m_TxtExtra.text = "" + (BlitzHelper.currentUser.items.ContainsKey(VillageManager.Instance.ReadoutOverride.item_id) ? BlitzHelper.currentUser.items[VillageManager.Instance.ReadoutOverride.item_id] : 0);
                m_ExtraItemIcon.SetSprite(DB.ItemDB.GetItem(VillageManager.Instance.ReadoutOverride.item_id).img);
                }
    }
}
