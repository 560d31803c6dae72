/*
 * Shows one tooltip panel near the mouse, reached through a static instance set in Awake. Open
 * only stores the texts and sprite name. The next Update fills the text fields, briefly activates
 * the panel to rebuild its layout and read its size, and places it by the pointer within the
 * screen. It then plays the show animation and discards the request. Any mouse press or released
 * Escape plays the hide animation, and that check runs before a pending request is shown.
 */
using Core;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component that handles the event point multiplier details tooltip
/// </summary>
public class EventPointRuleTooltip : MonoBehaviour
{
    private const string DEFAULT_TITLE = "TXT_UI_TrophyMultiplier";
    private const string DEFAULT_YOUR_TROPHIES = "TXT_UI_Tournament_YourTrophies";
    private const string DEFAULT_TROPHY_SPRITE = "Ico_Trophy02";
    
    [SerializeField] private ZoopAnimation m_MainPanel;
    [SerializeField] private Text m_TitleText;
    [SerializeField] private Text m_YourItemsText;
    [SerializeField] private SpriteSwapper m_ItemIcon;
    [SerializeField] private Text m_DetailsText;

    private RectTransform m_RectTransform;

    private TooltipData m_TooltipData;
    private string m_Title;
    private string m_YourItems;
    private string m_Details;
    private string m_ItemSprite;

    /// <summary>
    /// The last instance to run Awake is the one stored; OnDestroy sets it back to null, so Get can
    /// return null.
    /// </summary>
    private static EventPointRuleTooltip s_Singleton = null;

    #region Public

    /// <summary>
    /// Get the tooltip's singleton
    /// </summary>
    public static EventPointRuleTooltip Get()
    {
        return s_Singleton;
    }

    /// <summary>
    /// Open up the panel for the rule multiplier info
    /// </summary>
    public void Open(string localizedTitle, string localizedYourItems, string localizedDetails, string itemSprite)
    {
        // Replaces any request not yet shown; nothing is drawn until Update.
        m_TooltipData = new TooltipData(localizedTitle, localizedYourItems, localizedDetails, itemSprite);
    }

    #endregion

    #region Mono Behaviour

    private void Awake()
    {
        s_Singleton = this;

        // The panel starts hidden until the first request is displayed.
        m_MainPanel.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        s_Singleton = null;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
        {
            m_MainPanel.ZoopEvent(false);
        }

        if (m_TooltipData != null)
        {
            DisplayTooltip();
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Will display the tooltip with updated information
    /// </summary>
    private void DisplayTooltip()
    {
        //Update Info
        m_TitleText.text = m_TooltipData.Title;
        m_YourItemsText.text = m_TooltipData.YourItems;
        m_DetailsText.text = m_TooltipData.Details;

        if (!string.IsNullOrEmpty(m_TooltipData.ItemSprite))
        {
            m_ItemIcon.gameObject.SetActive(true);
            m_ItemIcon.SetSprite(m_TooltipData.ItemSprite);
        }
        else
        {
            m_ItemIcon.gameObject.SetActive(false);
        }

        if (m_RectTransform == null)
        {
            m_RectTransform = GetComponent<RectTransform>();
        }

        float canvasScale = Util.GetCanvasScale(m_RectTransform);

        //Show the panel so we can calculate it's width
        m_MainPanel.gameObject.SetActive(true);

        //Refresh Text values in order to update the text objects to their new shape
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
        // The layout is rebuilt while the panel is active so the rect sizes read below match the
        // new text.
        Canvas.ForceUpdateCanvases();

        //Hide it again
        m_MainPanel.gameObject.SetActive(false);

        RectTransform detailsPanelRect = m_MainPanel.GetComponent<RectTransform>();
        // Position is in canvas units: x stays between panel width + 2 and screen width - 2, and y
        // between 2 and screen height - panel height - 2. e.g. at scale 2, screen 1920 and mouse x
        // 1900, x becomes 945, inside the upper bound of 958.
        float xPos = Mathf.Clamp(Input.mousePosition.x / canvasScale - 5, detailsPanelRect.rect.width + 2, Screen.width / canvasScale - 2);
        float yPos = Mathf.Clamp(Input.mousePosition.y / canvasScale + 5, 2, Screen.height / canvasScale - detailsPanelRect.rect.height - 2);

        //Update position and size
        m_RectTransform.anchoredPosition = new Vector2(xPos, yPos);
        m_MainPanel.ZoopEvent(true);

        // Clearing the request makes each Open display only once.
        m_TooltipData = null;
    }

    /// <summary>
    /// Generates a string for multiplier values 
    /// </summary>
    /// <param name="rule">Rule to create the string for</param>
    /// <returns>Multiplier item string</returns>
    private string GetDetailsString(GSEventPointRules rule)
    {
        string ruleValuesString = GSProperties.ByIdAsString("trophy rule values");
        // The property holds a JSON integer array, and each entry yields one line.
        int[] ruleValues = JsonConvert.DeserializeObject<int[]>(ruleValuesString);
        string ruleFormat = LocUtil.Localize("TXT_UI_TrophyRuleFormat");

        for (int index = 0; index < ruleValues.Length; index++)
        {
            float rawValue = Mathf.Pow(ruleValues[index], rule.Value);
            // e.g. entry 3 with rule.Value 1.5: 3^1.5 = 5.196, rounded to 5.2 and formatted
            // together with 3 through the localized format.
            double rount = Math.Round(rawValue, 1);

            Str.AddLine(string.Format(ruleFormat, ruleValues[index], rount));
        }

        // Lines accumulated by Str.AddLine are returned by Str.Finish.
        return Str.Finish();
    }
    
#endregion

    #region Internal Data

    /// <summary>
    /// Holds one pending Open request; the private setters keep it fixed once built.
    /// </summary>
    private class TooltipData
    {
        public TooltipData(string title, string yourItems, string details, string itemSprite)
        {
            Title = title;
            YourItems = yourItems;
            Details = details;
            ItemSprite = itemSprite;
        }

        public string Title { get; private set; }
        public string YourItems { get; private set; }
        public string Details { get; private set; }
        public string ItemSprite { get; private set; }
    }

    #endregion
}
