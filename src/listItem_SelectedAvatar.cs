/*
 * Shows a highlighted copy of a character that floats over a listItem_Avatar. Setup records the
 * target and character, snaps to the target's position and zooms in. LateUpdate keeps the copy on
 * the target every frame and zooms it out on any left click outside its rectangle. Pressing its
 * button passes the character to the callback set through SetSelectedCallback, if any.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class listItem_SelectedAvatar : MonoBehaviour
{
    [SerializeField]
    SimpleCharacterPortrait m_CharacterPortrait;

    [SerializeField]
    Button m_SelectButton;

    RectTransform m_RectTransform;
    Transform m_TargetTransform;
    Action<Character> m_OnSelect;
    Character m_Character;

    void Awake()
    {
        // The cast gives null if the object has no RectTransform, so the prefab needs one for
        // LateUpdate's hit test.
        m_RectTransform = transform as RectTransform;
        m_SelectButton.onClick.AddListener(OnSelectButtonClicked);
    }

    void LateUpdate()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // If the click is outside our button, we should unselect
            Camera camera = GetComponentInParent<Canvas>().GetWorldCamera();
            // The hit test runs in screen space with the parent canvas's camera, so it also works
            // on camera-space canvases.
            if (!RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, Input.mousePosition, camera))
            {
                ZoopAnimation.StartZoop(this.gameObject, false);
            }
        }

        // m_TargetTransform is null until Setup runs, so Setup must come before the first
        // LateUpdate.
        if (m_RectTransform.position != m_TargetTransform.position)
        {
            m_RectTransform.position = m_TargetTransform.position;
        }
    }

    public void SetSelectedCallback(Action<Character> callback)
    {
        m_OnSelect = callback;
    }

    public void Setup(listItem_Avatar target, Character character)
    {
        m_TargetTransform = target.transform;
        m_Character = character;
        m_CharacterPortrait.InitializeStaticCharacter(m_Character, string.Empty);
        m_RectTransform.position = m_TargetTransform.position;

        ZoopAnimation.StartZoop(this.gameObject, true);
    }

    //-------------
    // Events
    //-------------
    void OnSelectButtonClicked()
    {
        if (m_OnSelect != null)
        {
            m_OnSelect(m_Character);
        }
    }
}
