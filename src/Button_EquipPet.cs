/*
 * Holds one pet slot in an equip list: Setup stores a pet and shows its image, ClearInfo empties
 * the slot and shows a generic sprite, and the selection state lives entirely in whether the
 * highlight image is active.
 */
using UnityEngine;
using UnityEngine.UI;

public class Button_EquipPet : MonoBehaviour {
  private Pet m_Pet;
  public GameObject m_SelectedImg;
  public SpriteSwapper m_petImg;

  public void Setup(Pet pet)
  {
    m_Pet = pet;
    m_petImg.SetSprite(pet.image);
  }

  public void ClearInfo()
  {
    m_Pet = null;
      m_petImg.SetSprite("Button_Pet_Generic");
    }

  /// <summary>
  /// A slot counts as filled exactly when Setup has stored a pet that ClearInfo has not cleared.
  /// </summary>
  public bool IsFilled()
  {
    if (m_Pet == null)
    {
      return false;
    }
    return true;
  }

  public Pet GetPetInfo()
  {
    return m_Pet;
  }

  /// <summary>
  /// This uses activeInHierarchy, so it reports false while any parent is inactive, even after
  /// SetSelected(true).
  /// </summary>
  public bool IsSelected()
  {
    return m_SelectedImg.activeInHierarchy;
  }

  public void SetSelected(bool b)
  {
    m_SelectedImg.SetActive(b);
  }

}
