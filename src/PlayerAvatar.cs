using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's avatar portrait with level and outline; tapping it runs the given action.
/// </summary>
public class PlayerAvatar : MonoBehaviour
{
    private const string RESOURCES_PATH = "UI/PlayerAvatar";

    [SerializeField] private SpriteSwapper m_Image;
    [SerializeField] private Text m_LevelText;
    [SerializeField] private GameObject m_Outline;
    [SerializeField] private Button m_Button;

    private Action m_OnClicked;

    /// <summary>
    /// A new avatar from its prefab, filling the parent.
    /// </summary>
    public static PlayerAvatar Instantiate(RectTransform parent)
    {
        PlayerAvatar avatar = Instantiate(Resources.Load<PlayerAvatar>(RESOURCES_PATH), parent, false);
        RectTransform rect = avatar.transform as RectTransform;
        if (rect != null)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
        return avatar;
    }

    private void Awake()
    {
        m_Button.onClick.AddListener(OnClicked);
    }

    /// <summary>
    /// As a child of a button, the avatar's image lets taps through to that button.
    /// </summary>
    public void SetupForLocalUser(bool isParentedToButton = false, Action onClickedAction = null)
    {
        UI.Util.SetPlayerAvatarSprite(m_Image);
        m_Image.myImg.raycastTarget = !isParentedToButton;
        Setup(BlitzHelper.currentUser.GetLevel(), onClickedAction);
    }

    public void SetupForRemoteUser(int avatarClassID, int? level = null, int fallbackClassID = UI.Util.FALLBACK_AVATAR_ID, Action onClickedAction = null)
    {
        UI.Util.SetAvatarSprite(m_Image, avatarClassID, fallbackClassID);
        Setup(level, onClickedAction);
    }

    public void SetOutlineActive(bool active)
    {
        m_Outline.SetActive(active);
    }

    private void Setup(int? level, Action onClickedAction)
    {
        m_LevelText.gameObject.SetActive(level.HasValue);
        if (level.HasValue)
        {
            m_LevelText.text = level.Value.ToString();
        }
        m_OnClicked = onClickedAction;
        m_Button.interactable = onClickedAction != null;
    }

    private void OnClicked()
    {
        if (m_OnClicked != null)
        {
            m_OnClicked();
        }
    }
}
