/*
 * Runs the village summoning screen. Opening it saves the village camera pose, readies the portal
 * and builds the key list; closing it hides the portal, shows the stone again and puts the camera
 * back. Picking an owned key starts the portal sequence and the server summon together. The reply
 * becomes a Character (a new unit, or the hero whose pieces came back), which the portal shows
 * before it calls ShowResults. m_WaitingOnServer and the portal's summoning state block further
 * picks until ResultMenuClosed clears the hero and shows the list again.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The summoning stone: lists the player's summon keys; a key that is owned summons through the
/// server and plays the portal, a missing one offers to buy it.
/// </summary>
public class menu_HeroSummoner : GameMenu, IGameMenu
{
    [SerializeField] Transform m_KeyListParent;
    [SerializeField] SummonPortalBehaviour m_SummonPortal;
    [SerializeField] subMenu_SummonResult m_ResultMenu;
    [SerializeField] submenu_SummonOutOfKeys m_OutOfKeysMenu;
    [SerializeField] submenu_ShopPotentialSummons m_PotentialSummons;
    [SerializeField] GameObject m_UIHeroResult;
    [SerializeField] GameObject m_UIHeroPiecesResult;
    public ZoopAnimation m_LoadingSpinner;

    List<expandListItem_SummonKey> m_KeyItems = new List<expandListItem_SummonKey>();
    Character m_SummonedCharacter;
    bool m_WaitingOnServer;
    Vector3 m_CameraPos;
    Vector3 m_CameraEulers;

    public override void OpenMenu()
    {
        // Setup runs only on the first open, so a repeat open while shown does not overwrite the
        // camera pose that OnMenuClose restores.
        bool wasOpen = gameObject.activeSelf;
        base.OpenMenu();
        if (wasOpen)
            return;
        Transform cam = VillageManager.Instance.villageCamera.transform;
        m_CameraPos = cam.position;
        m_CameraEulers = cam.eulerAngles;
        // The result and out-of-keys submenus get their portal and summoner references here,
        // before either can be shown.
        m_ResultMenu.m_SummonPortal = m_SummonPortal;
        m_OutOfKeysMenu.m_Summoner = this;
        m_ResultMenu.gameObject.SetActive(false);
        m_OutOfKeysMenu.gameObject.SetActive(false);
        m_PotentialSummons.gameObject.SetActive(false);
        m_SummonPortal.Activate();
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        KeysUpdated();
    }

    public override void OnMenuClose()
    {
        m_SummonPortal.HideModels();
        m_SummonPortal.gameObject.SetActive(false);
        VillageManager village = VillageManager.Instance;
        village.m_DarkSummonBG.SetActive(false);
        if (village.m_assetHandler.m_EnvironmentManager != null)
            village.m_assetHandler.m_EnvironmentManager.m_SummoningStone.SetActive(true);
        // Tweens still running on the camera are killed first; otherwise they would keep moving it
        // after the saved pose is set.
        DOTween.Kill(village.villageCamera.transform);
        village.villageCamera.transform.position = m_CameraPos;
        village.villageCamera.transform.eulerAngles = m_CameraEulers;
        if (village.m_SummonAlertKey != null)
            village.m_SummonAlertKey.SetShowable(true);
    }

    /// <summary>
    /// Rebuilds the key list from the items the player holds: one entry per listed summon key, in
    /// sort order.
    /// </summary>
    public void KeysUpdated()
    {
        foreach (expandListItem_SummonKey item in m_KeyItems)
            Destroy(item.gameObject);
        m_KeyItems.Clear();

        // Keys with hidden of 1 or more are left out. A key the player lacks still gets an entry,
        // since TryGetValue leaves quantity at 0.
        foreach (GSSummonKey key in GSStaticData<GSSummonKey>.data.Values.Where(k => k.hidden < 1).OrderBy(k => k.sortOrder))
        {
            int quantity;
            BlitzHelper.currentUser.items.TryGetValue(key.itemID, out quantity);
            expandListItem_SummonKey item = expandListItem_SummonKey.Instantiate(new Dictionary<int, int> { { key.itemID, quantity } }, OnKeySelected);
            item.transform.SetParent(m_KeyListParent, false);
            m_KeyItems.Add(item);
        }
        // The list stays hidden while the portal is summoning, so a rebuild during the sequence
        // does not bring it back early.
        m_KeyListParent.gameObject.SetActive(!m_SummonPortal.IsSummoning());
    }

    public void ForceCheckKeys()
    {
        KeysUpdated();
    }

    public void KeyInfoSelected(GSItem keyItem)
    {
        if (keyItem != null)
            m_PotentialSummons.Setup(keyItem);
    }

    void OnKeySelected(expandListItem_SummonKey keyItem)
    {
        // Ignores picks while a request or portal sequence is under way, so a double tap sends
        // only one summon.
        if (m_WaitingOnServer || m_SummonPortal.IsSummoning())
            return;

        // A null here means the player holds none of this key, so the out-of-keys offer opens
        // instead.
        GSItem owned = keyItem.GetItemWithQuantity();
        if (owned == null)
        {
            m_OutOfKeysMenu.gameObject.SetActive(true);
            m_OutOfKeysMenu.Setup(keyItem.GetFirstItem());
            return;
        }

        GSSummonKey summonKey = GSSummonKey.ByItemID(owned.ID);
        // Set before the request is sent, so picks made while the reply is pending are dropped.
        // The portal sequence then plays during the wait.
        m_WaitingOnServer = true;
        m_SummonedCharacter = null;
        m_KeyListParent.gameObject.SetActive(false);
        m_SummonPortal.StartSummonSequence(summonKey);
        ServerManager.Instance.SendMSG_villageSummon(summonKey.id, 1, OnSummoned);
    }

    /// <summary>
    /// A new hero comes back in unitsAdded; a hero already owned comes back as its hero pieces.
    /// </summary>
    void OnSummoned(ServerObj_Response resp)
    {
        // Cleared on every reply, failed or not, so a failure does not lock the menu.
        m_WaitingOnServer = false;
        int pieces = 0;
        if (resp != null && resp.success)
        {
            if (resp.unitsAdded != null && resp.unitsAdded.Count > 0)
            {
                // Only the first added unit is used. An existing Character with the same unitID is
                // reused; otherwise one is built from the class.
                Unit unit = resp.unitsAdded.Values.First();
                Character owned;
                m_SummonedCharacter = BlitzHelper.currentUser.units.TryGetValue(unit.unitID, out owned) ? owned
                    : Character.FromCharacter(GSCharacter.ByClassID(unit.classID), unit.exp, unit.rank, unit.unitID);
            }
            else if (resp.itemsAdded != null)
            {
                // The first added item that is a hero token gives the hero; its quantity is the
                // piece count.
                foreach (itemsAddedObj added in resp.itemsAdded)
                {
                    GSCharacter hero = GSCharacter.ByTokenID(added.itemID);
                    if (hero != null)
                    {
                        m_SummonedCharacter = Character.FromCharacter(hero, 0, 1);
                        pieces = added.quantity;
                        break;
                    }
                }
            }
        }

        // A null reply, a failed reply or one with no unit or hero token all reach this branch,
        // which skips the portal sequence.
        if (m_SummonedCharacter == null)
        {
            Debug.LogError("menu_HeroSummoner.OnSummoned() Summon failed");
            m_SummonPortal.SkipSequence(true);
            KeysUpdated();
            return;
        }

        // A piece count above zero selects the pieces result.
        m_ResultMenu.Setup(m_SummonedCharacter, pieces > 0, pieces);
        m_SummonPortal.SpawnHero(m_SummonedCharacter, m_UIHeroResult, m_UIHeroPiecesResult, m_ResultMenu, pieces, this);
        KeysUpdated();
    }

    /// <summary>
    /// Called by the portal once the summoned hero (or its pieces) is on show.
    /// </summary>
    public void ShowResults(bool skip, bool heroPieces)
    {
        // Does nothing once ResultMenuClosed has cleared the hero or a summon failed.
        if (m_SummonedCharacter == null)
            return;
        m_ResultMenu.gameObject.SetActive(true);
        m_ResultMenu.Show();
    }

    public void ResultMenuClosed()
    {
        m_SummonedCharacter = null;
        m_KeyListParent.gameObject.SetActive(true);
        KeysUpdated();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
        }
    }
}
