using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The hero collection's pet list: every pet the player owns (the ones that can be equipped to
/// the hero shown first); tapping one selects it and opens its info panel.
/// </summary>
public class submenu_Pets : MonoBehaviour
{
    [SerializeField] ScrollBox2 m_ScrollBox;
    [SerializeField] GameObject m_ListItemPrefab;
    public submenu_PetInfo petInfo;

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
        m_ScrollBox.AddItems(pets, m_ListItemPrefab);
    }

    void OnPetTapped(Pet pet)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
        DeselectSelectedPet();
        petInfo.Setup(pet, character);
    }

    /// <summary>Clears the selection glow of every row.</summary>
    public void DeselectSelectedPet()
    {
        foreach (ScrollBox2DataSource data in m_ScrollBox.FindAll(d => d is PetItemData))
            ((PetItemData)data).GlowState = false;
        m_ScrollBox.PerformActionOnEachVisibleData<listItem_CollectionPet>(item => item.SetGlowActive(false));
    }
}
