using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The hero collection's pet list: every pet the player owns (the ones that can be equipped to
/// the hero shown first); tapping one selects it and opens its info panel. While the player picks
/// pets to sell, a tap marks or unmarks the pet instead (its mass-sell state).
/// </summary>
public class submenu_Pets : MonoBehaviour
{
    [SerializeField] ScrollBox2 m_ScrollBox;
    public submenu_PetInfo petInfo;
    bool m_MassSelling;

    public Character character { get; private set; }

    public void Setup(Character selected)
    {
        character = selected;
        m_ScrollBox.Clear();
        List<PetItemData> pets = BlitzHelper.currentUser.pets.Values
            .OrderBy(p => p.level > selected.level)
            .ThenByDescending(p => p.level)
            .Select(p => new PetItemData(p, this, OnPetTapped))
            .ToList();
        m_ScrollBox.AddItems(pets, Resources.Load<GameObject>(ResourcePaths.LISTITEM_COLLECTIONPET_RESOURCES_PATH));
    }

    void OnPetTapped(Pet pet)
    {
        if (m_MassSelling)
        {
            PetItemData data = (PetItemData)m_ScrollBox.FindAll(d => d is PetItemData && ((PetItemData)d).Pet == pet)[0];
            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(data, item => item.SetMassSellState(!data.MassSellState));
            return;
        }
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
        DeselectSelectedPet();
        petInfo.Setup(pet, character);
    }

    /// <summary>
    /// The sell button: the first press starts picking pets to sell; the next sells the pets
    /// picked (their mass-sell state) and ends the picking.
    /// </summary>
    public void ButtonMassSell()
    {
        m_MassSelling = !m_MassSelling;
        if (m_MassSelling)
            return;
        List<int> petIDs = m_ScrollBox.FindAll(d => d is PetItemData && ((PetItemData)d).MassSellState).Select(d => ((PetItemData)d).Pet.petID).ToList();
        if (petIDs.Count > 0)
            ServerManager.Instance.SendMSG_villageSellPet(petIDs, resp => Setup(character));
    }

    /// <summary>Clears the selection glow of every row.</summary>
    public void DeselectSelectedPet()
    {
        foreach (ScrollBox2DataSource data in m_ScrollBox.FindAll(d => d is PetItemData))
            ((PetItemData)data).GlowState = false;
        m_ScrollBox.PerformActionOnEachVisibleData<listItem_CollectionPet>(item => item.SetGlowActive(false));
    }
}
