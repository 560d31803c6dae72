using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slot of the hero's pet bar: the equipped pet's picture and level (or an empty slot), a glow
/// while the pet is the active one, and a tap that reports back to the bar.
/// </summary>
public class submenu_PetPreview : MonoBehaviour
{
    [SerializeField] SpriteSwapper m_PetImage;
    [SerializeField] Text m_LevelText;
    [SerializeField] GameObject m_EmptyIcon;
    [SerializeField] GameObject m_Glow;
    [SerializeField] Button m_Button;

    public Pet pet { get; private set; }
    Action<submenu_PetPreview> m_OnClicked;

    void Awake()
    {
        m_Button.onClick.AddListener(() =>
        {
            if (m_OnClicked != null)
                m_OnClicked(this);
        });
    }

    public void Setup(Pet newPet, Action<submenu_PetPreview> onClicked)
    {
        pet = newPet;
        m_OnClicked = onClicked;
        m_EmptyIcon.SetActive(pet == null);
        m_PetImage.gameObject.SetActive(pet != null);
        m_LevelText.gameObject.SetActive(pet != null);
        if (pet != null)
        {
            m_PetImage.SetSprite(pet.image);
            m_LevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + pet.level;
        }
        UpdateActiveGlow();
    }

    public void SnapTo(Vector2 anchoredPosition, Vector3 scale)
    {
        RectTransform rt = (RectTransform)transform;
        DOTween.Kill(rt);
        rt.anchoredPosition = anchoredPosition;
        rt.localScale = scale;
    }

    public void TweenTo(Vector2 anchoredPosition, Vector3 scale, float duration)
    {
        RectTransform rt = (RectTransform)transform;
        DOTween.Kill(rt);
        rt.DOAnchorPos(anchoredPosition, duration);
        rt.DOScale(scale, duration);
    }

    public void SetGlowActive(bool active)
    {
        m_Glow.SetActive(active);
    }

    /// <summary>The glow shows while this slot's pet is the hero's active pet.</summary>
    public void UpdateActiveGlow()
    {
        SetGlowActive(pet != null && pet.active);
    }
}
