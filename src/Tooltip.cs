/*
 * Keeps one shared tooltip panel, reachable through Get, which is filled from a GSTooltip record,
 * zooped in, and then zooped out by the next tap on a later frame. The ID overloads check the ID
 * before looking up the record. The record overload writes only the texts and image that are
 * assigned. When m_Panel is unset, the component's own object acts as the panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shared tooltip: its panel shows a header, an info text and an optional image, zooped in when
/// opened and out when closed by a tap anywhere. The component itself stays active so Get finds it.
/// </summary>
public class Tooltip : MonoBehaviour
{
    private static Tooltip s_Instance;

    [SerializeField] private Text m_HeaderText;
    [SerializeField] private Text m_InfoText;
    [SerializeField] private SpriteSwapper m_Image;
    [SerializeField] private RectTransform m_Panel;

    private int m_OpenedFrame;

    public static Tooltip Get()
    {
        return s_Instance;
    }

    private GameObject Panel { get { return m_Panel != null ? m_Panel.gameObject : gameObject; } }

    public bool IsOpen()
    {
        return Panel.activeSelf;
    }

    private void Awake()
    {
        // The first instance to awake keeps the slot and later ones don't replace it; OnDestroy
        // frees the slot only for the registered one.
        if (s_Instance == null)
        {
            s_Instance = this;
        }
        if (m_Panel != null)
        {
            m_Panel.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (s_Instance == this)
        {
            s_Instance = null;
        }
    }

    public void OpenTooltip(string tooltipID)
    {
        if (!GSTooltip.CanTooltipBeShown(tooltipID))
        {
            Debug.LogWarning("Tooltip.OpenTooltip() No tooltip with id " + tooltipID);
            return;
        }
        OpenTooltip(GSStaticData<GSTooltip>.ByID(tooltipID));
    }

    public void OpenTooltip(string tooltipID, Vector2 screenPosition)
    {
        OpenTooltip(tooltipID);
        if (m_Panel != null)
        {
            m_Panel.position = screenPosition;
        }
    }

    public void OpenTooltip(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }
        if (m_HeaderText != null)
        {
            m_HeaderText.text = tooltip.localizedHeaderText;
        }
        if (m_InfoText != null)
        {
            m_InfoText.text = tooltip.localizedInfoText;
        }
        if (m_Image != null)
        {
            bool hasImage = !string.IsNullOrEmpty(tooltip.image);
            // The image object is hidden when the record has no image, so a sprite from an earlier
            // tooltip doesn't stay visible.
            m_Image.gameObject.SetActive(hasImage);
            if (hasImage)
            {
                m_Image.SetSprite(tooltip.image);
            }
        }
        m_OpenedFrame = Time.frameCount;
        ZoopAnimation.StartZoop(Panel, true);
    }

    private void Update()
    {
        // The tap that opened the tooltip doesn't close it.
        if (Input.GetMouseButtonDown(0) && Time.frameCount != m_OpenedFrame && IsOpen())
        {
            CloseTooltip();
        }
    }

    public void CloseTooltip()
    {
        // Zooping out only an open panel avoids replaying the close animation on a hidden one.
        if (Panel.activeSelf)
        {
            ZoopAnimation.StartZoop(Panel, false);
        }
    }
}
