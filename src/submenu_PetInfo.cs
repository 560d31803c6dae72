/*
 * Fills a pet detail panel for one pet and the hero it is viewed against, and sends equip or
 * unequip requests for that pair to the server. Setup stores both, fills the panel and shows it,
 * or hides it when there is no pet. The button handlers reuse the stored pair, so Setup must run
 * first. On a successful reply they tell the parent hero collection menu and rerun Setup so the
 * buttons match the new state.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hero collection panel describing one pet (picture, name, level, power) with equipping it to
/// the hero shown, or taking it off that hero.
/// </summary>
public class submenu_PetInfo : MonoBehaviour
{
    [SerializeField] SpriteSwapper m_PetImage;
    [SerializeField] Text m_TxtName;
    [SerializeField] Text m_TxtLevel;
    [SerializeField] Text m_TxtPower;
    [SerializeField] Button m_ButtonEquip;
    [SerializeField] Button m_ButtonUnequip;

    /// <summary>
    /// Set by Setup and read by the button handlers; it becomes null after Setup is given no pet.
    /// </summary>
    Pet m_Pet;
    Character m_Character;

    public void Setup(Pet pet, Character character)
    {
        m_Pet = pet;
        m_Character = character;
        if (pet == null)
        {
            HidePanel();
            return;
        }
        m_PetImage.SetSprite(pet.image);
        m_TxtName.text = pet.localizedName.ToUpper();
        m_TxtLevel.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + pet.level;
        m_TxtPower.text = Mathf.RoundToInt(pet.displayPower).ToString();

        // Counts as equipped here only when the holder has the shown hero's unitID, so a pet worn
        // by another hero still offers Equip.
        bool equippedHere = pet.equippedTo != null && pet.equippedTo.unitID == character.unitID;
        m_ButtonUnequip.gameObject.SetActive(equippedHere);
        m_ButtonEquip.gameObject.SetActive(!equippedHere);
        // Equip is enabled only when the pet's level does not exceed the hero's, e.g. a level 12
        // pet on a level 10 hero stays disabled.
        m_ButtonEquip.interactable = pet.level <= character.level;
        ZoopAnimation.StartZoop(gameObject, true);
    }

    public void HidePanel()
    {
        if (gameObject.activeSelf)
            ZoopAnimation.StartZoop(gameObject, false);
    }

    public void ButtonEquip()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // Copied to a local so the reply acts on the pet that was sent, even if the panel is set
        // up for another pet before the answer arrives.
        Pet pet = m_Pet;
        ServerManager.Instance.SendMSG_villageEquipPet(pet.petID, m_Character.unitID, resp =>
        {
            // A missing or failed reply leaves the panel and menu unchanged.
            if (resp == null || !resp.success)
                return;
            menu_HeroCollections heroMenu = GetComponentInParent<menu_HeroCollections>();
            if (heroMenu != null)
                heroMenu.OnPetEquipped(pet);
            Setup(pet, m_Character);
        });
    }

    public void ButtonUnequip()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Pet pet = m_Pet;
        ServerManager.Instance.SendMSG_villageUnequipPet(pet.petID, m_Character.unitID, resp =>
        {
            if (resp == null || !resp.success)
                return;
            menu_HeroCollections heroMenu = GetComponentInParent<menu_HeroCollections>();
            if (heroMenu != null)
                heroMenu.OnPetUnequipped(pet);
            Setup(pet, m_Character);
        });
    }
}
