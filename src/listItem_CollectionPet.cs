/*
 * Supplies the data object and the list item that show one pet in a scrolling pet collection.
 * PetItemData carries the pet, its parent menu, a tap callback and the glow and mass-sell flags.
 * listItem_CollectionPet reads these in Setup, and SetGlowActive and SetMassSellState write the
 * flags back so a reused item can restore them. UpdateDisplay picks greyscale, gradient and level
 * colour from the pet's level and equip state. A click invokes the callback, lights the glow and
 * clears new notifications.
 */
using UnityEngine;
using UnityEngine.UI;

public class PetItemData : ScrollBox2DataSource
{
    public Pet Pet { get; private set; }
    public submenu_Pets ParentMenu { get; private set; }
    public System.Action<Pet> OnTap { get; private set; }
    /// <summary>
    /// These flags are settable so the list item can record its visual state here; Setup reapplies
    /// them whenever this data is bound again.
    /// </summary>
    public bool GlowState { get; set; }
    public bool MassSellState { get; set; }

    public PetItemData(Pet pet, submenu_Pets parentMenu, System.Action<Pet> onTap)
    {
        Pet = pet;
        ParentMenu = parentMenu;
        OnTap = onTap;
    }

    /// <summary>
    /// Returns the list item type that displays this data.
    /// </summary>
    public System.Type ListItemType()
    {
        return typeof(listItem_CollectionPet);
    }
}

// Used by submenu_Pets to display a collectable pet
public class listItem_CollectionPet : MonoBehaviour, ScrollBox2ListItem<PetItemData>
{
    // Inspector Variables
    [SerializeField]
    Button m_Button = null;
    [SerializeField]
    SpriteSwapper m_PetImage = null;
    [SerializeField]
    SpriteSwapper m_RarityIcon = null;
    [SerializeField]
    GameObject m_SelectGlow = null;
    [SerializeField]
    Text m_LevelText = null;
    [SerializeField]
    GameObject m_EquippedIcon = null;
    [SerializeField]
    GameObject m_EquippedGradient = null;
    [SerializeField]
    UIDesaturater m_Desaturator = null;
    [SerializeField]
    Image[] m_MassSellDarkenImages = null;
    [SerializeField]
    CanvasGroup m_MassSellCanvasGroup = null;
    [SerializeField]
    GameObject m_MassSellCheckmark = null;
    [SerializeField]
    Color m_MassSellColor = Color.grey;
    [SerializeField]
    float m_MassSellAlpha = 0.5f;

    // Member Variables
    RectTransform m_RectTransform = null;
    NotificationHandler m_NotificationHandler = null;

    // Extra Stuff
    PetItemData m_PetItemData = null;
    submenu_Pets m_ParentMenu = null;
    System.Action<Pet> m_OnTap = null;

    public Pet pet
    {
        get
        {
            return m_PetItemData.Pet;
        }
    }

    /// <summary>
    /// The click listener is added once per instance here, so rebinding different data through
    /// Setup does not stack handlers.
    /// </summary>
    void Awake()
    {
        m_RectTransform = transform as RectTransform;
        m_NotificationHandler = GetComponentInChildren<NotificationHandler>();

        // Setup button call back
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(PetItemData petItemData)
    {
        // The GameObject is renamed with the pet's id so each item is identifiable in the
        // hierarchy.
        name = Core.Str.Build("listItem_CollectionPet ", petItemData.Pet.id);

        m_PetItemData = petItemData;
        m_ParentMenu = m_PetItemData.ParentMenu;
        m_OnTap = m_PetItemData.OnTap;

        m_PetImage.SetSprite(m_PetItemData.Pet.image);
        m_RarityIcon.SetSprite(m_PetItemData.Pet.rarityIcon);

        SetGlowActive(m_PetItemData.GlowState);
        SetMassSellState(m_PetItemData.MassSellState);

        UpdateDisplay();

        NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Pet, m_PetItemData.Pet.petID);
    }

    public void UpdateDisplay()
    {
        m_LevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_PetItemData.Pet.level;

        m_EquippedIcon.SetActive(m_PetItemData.Pet.equippedTo != null);
        m_MassSellCheckmark.SetActive(m_PetItemData.MassSellState);

        // Order matters: a pet above the menu character's level is greyed with red text even if
        // equipped, e.g. pet level 12 against character level 10. Otherwise an equipped pet is
        // greyed with the gradient and grey text, and an unequipped pet is in colour with white
        // text. With no character the level check is skipped.
        if (m_ParentMenu.character != null && m_PetItemData.Pet.level > m_ParentMenu.character.level)
        {
            m_Desaturator.SetGreyscaled(true);
            m_EquippedGradient.SetActive(false);
            m_LevelText.color = ColorConstants.invalidRed; // Not equipable color from ExclusiveToggleBtn.cs
        }
        else if (m_PetItemData.Pet.equippedTo != null)
        {
            m_Desaturator.SetGreyscaled(true);
            m_EquippedGradient.SetActive(true);
            m_LevelText.color = ColorConstants.textGrey; // Equipped to char color from ExclusiveToggleBtn.cs
        }
        else if (m_ParentMenu.character != null && m_PetItemData.Pet.level > m_ParentMenu.character.level)
        {
            m_Desaturator.SetGreyscaled(true);
            m_EquippedGradient.SetActive(false);
            m_LevelText.color = ColorConstants.invalidRed; // Not equipable color from ExclusiveToggleBtn.cs
        }
        else if (m_PetItemData.Pet.equippedTo == null)
        {
            m_Desaturator.SetGreyscaled(false);
            m_EquippedGradient.SetActive(false);
            m_LevelText.color = Color.white; 
        }
    }

    public void SetMassSellState(bool active)
    {
        m_PetItemData.MassSellState = active;

        // Active mass-sell tints every darken image with m_MassSellColor and fades the group to
        // m_MassSellAlpha; inactive restores white and alpha 1.
        foreach (Image img in m_MassSellDarkenImages)
            img.color = active ? m_MassSellColor : Color.white;

        m_MassSellCanvasGroup.alpha = active ? m_MassSellAlpha : 1f;

        m_MassSellCheckmark.SetActive(active);
    }

    public void SetGlowActive(bool active)
    {
        m_PetItemData.GlowState = active;
        m_SelectGlow.SetActive(active);
    }

    /// <summary>
    /// The tap callback runs first, then this item records and shows its glow and clears its
    /// new-item notifications.
    /// </summary>
    void OnButtonClicked()
    {
        if (m_OnTap != null)
        {
            m_OnTap(m_PetItemData.Pet);
        }

        SetGlowActive(true);
        m_NotificationHandler.ButtonClearNewNotifications();
    }
}
