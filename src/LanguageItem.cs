using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One language of the options' language picker: its flag and name; the one tapped (at first the
/// language in use) is the current selection.
/// </summary>
public class LanguageItem : MonoBehaviour
{
    public static LanguageItem currentLanguageSelected;

    public Text languageText;
    [SerializeField] SpriteSwapper m_Flag;
    [SerializeField] GameObject m_SelectedMarker;

    /// <summary>Index into VillageManager's language lists and I2's language list.</summary>
    public int ID { get; private set; }

    public void Initialize(int id)
    {
        ID = id;
        m_Flag.SetSprite(VillageManager.Instance.GetLanguageFlag(id));
        if (LocalizationManager.GetAllLanguages(true)[id] == LocalizationManager.CurrentLanguage)
            currentLanguageSelected = this;
    }

    public void ButtonSelect()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
        currentLanguageSelected = this;
    }

    void Update()
    {
        m_SelectedMarker.SetActive(currentLanguageSelected == this);
    }
}
