using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A popup with a title, a message and one or two buttons, each calling what PopupManager gave it.
/// </summary>
public class GenericPopup : MonoBehaviour
{
    public Text m_TitleText;
    public Text m_MessageText;
    public Button m_LeftButton;
    public Text m_LeftButtonText;
    public Image m_LeftButtonImage;
    public Button m_RightButton;
    public Text m_RightButtonText;
    public Image m_RightButtonImage;

    public void Setup(string title, string message)
    {
        m_TitleText.text = title;
        m_MessageText.text = message;
    }

    public void SetLeftButton(string label, UnityAction onPressed, Color color = default(Color))
    {
        SetButton(m_LeftButton, m_LeftButtonText, m_LeftButtonImage, label, onPressed, color);
    }

    public void SetRightButton(string label, UnityAction onPressed, Color color = default(Color))
    {
        SetButton(m_RightButton, m_RightButtonText, m_RightButtonImage, label, onPressed, color);
    }

    public void HideLeftButton()
    {
        m_LeftButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// A clear color (the default) keeps the prefab's button color.
    /// </summary>
    static void SetButton(Button button, Text text, Image image, string label, UnityAction onPressed, Color color)
    {
        button.gameObject.SetActive(true);
        text.text = label;
        if (color != default(Color))
        {
            image.color = color;
        }
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onPressed);
    }
}
