using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List item prefab for a Avatar.
/// </summary>
[RequireComponent(typeof(Button))]
public class listItem_Avatar : MonoBehaviour
{
    [SerializeField]
    private SimpleCharacterPortrait m_CharacterPortrait;

    [SerializeField]
    private Text m_PowerText;

    private Button m_Button;

    /// <summary>
    /// Set it in your Setup method.
    /// </summary>
    private Character m_Character;

    /// <summary>
    /// Called when a <see cref="listItem_Avatar"/> is selected.
    /// </summary>
    private Action<listItem_Avatar> m_OnSelect;

    private void Awake()
    {
        m_Button = GetComponent<Button>();
        // The listener is added once in Awake, so calling Setup again does not stack click
        // handlers.
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Character character, Action<listItem_Avatar> onSelect)
    {
        m_Character = character;
        m_OnSelect = onSelect;
        m_CharacterPortrait.InitializeStaticCharacter(m_Character);
        m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
    }

    private void OnButtonClicked()
    {
        // Clicks before Setup are ignored.
        if (m_OnSelect != null)
        {
            m_OnSelect(this);
        }
    }
}
