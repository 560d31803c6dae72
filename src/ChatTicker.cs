using System;
using UnityEngine;
using UnityEngine.UI;


public class ChatTicker : MonoBehaviour
{
    #region Setup
    private void Start()
    {
        m_ChatObject1.m_Name.text = string.Empty;
        m_ChatObject2.m_Name.text = string.Empty;
    }

    private void OnEnable()
    {
        // The container height is read on every enable, so the scroll distances follow layout
        // changes.
        m_MainChatObjEnd = new Vector2(0, m_Container.rect.height);
        m_SecondChatObjStart = new Vector2(0, m_Container.rect.height * -1);
        m_UpdateBenchmark = GSProperties.ByIdAsInt("chat refresh time");
        ResetScroll(false);
    }
    #endregion

    #region Updates
    private void Update()
    {
        // Ellipsis visibility is checked one frame after the text changes, once the UI layout has
        // updated the text widths.
        if (m_FrameDeffered)
        {
            m_ChatObject2.m_Elipse.SetActive(m_ChatObject2.m_MessageContainer.rect.width <= m_ChatObject2.m_Message.rectTransform.rect.width);
            m_ChatObject1.m_Elipse.SetActive(m_ChatObject1.m_MessageContainer.rect.width <= m_ChatObject1.m_Message.rectTransform.rect.width);
            m_FrameDeffered = false;
        }
        // A restart drops the user in the frame before the village goes; the ticker waits for it.
        if (BlitzHelper.currentUser == null)
        {
            return;
        }
        // A change in guild membership or a chat refresh clears the top line, so the next message
        // or the guildless notice is shown.
        if (m_GuildState != !(BlitzHelper.currentUser.guild == null) || Singleton<GuildManager>.Instance.ChatRefreshed())
        {
            if (m_Started)
            {
                m_ScrollChat = true;
                m_ChatObject1.m_Name.text = string.Empty;
                m_ChatObject1.m_Rank.text = string.Empty;
                m_ChatObject1.m_Message.text = string.Empty;
                m_ChatObject1.m_Elipse.SetActive(false);
            }
            m_Started = false;
        }
        // Players without a guild see a fixed notice. Its wording depends on whether they already
        // hold the join-guild quest key.
        if (!m_Started && BlitzHelper.currentUser.guild == null)
        {
            m_ChatObject1.m_Name.text = LocUtil.Localize("TXT_Ticker_Sender");
			m_ChatObject1.m_Rank.gameObject.SetActive(false);
			int key = GSProperties.ByIdAsInt("joinGuildQuestKey");
			if (!BlitzHelper.currentUser.HasKey(key))
			{
				m_ChatObject1.m_Message.text = LocUtil.Localize("TXT_Ticker_Guildless_Achievment");
			}
			else
			{
				m_ChatObject1.m_Message.text = LocUtil.Localize("TXT_Ticker_Guildless");
			}
            m_ChatObject1.m_Elipse.gameObject.SetActive(false);
            m_Started = true;
            m_GuildState = false;
            return;
        }
        else if (!m_Started && Singleton<GuildManager>.Instance.GotMessages && !m_WaitForMessage && string.IsNullOrEmpty(m_ChatObject1.m_Name.text))
        {
            this.ChangeScrollState(Singleton<GuildManager>.Instance.GetNextTickerMessage(m_ChatObject1.m_Name, m_ChatObject1.m_Rank, m_ChatObject1.m_Message, false), true);
            m_FrameDeffered = true;
            m_Started = true;
            m_GuildState = true;
        }
        if (m_ScrollChat && BlitzHelper.currentUser.guild != null)
        {
            m_GuildState = true;
            m_UpdateTimer += Time.deltaTime;
            // After m_UpdateBenchmark seconds, the next message is loaded into the lower line,
            // which then scrolls up. m_WaitForMessage blocks a second fetch until the scroll
            // resets.
            if (m_UpdateTimer > (float)m_UpdateBenchmark && !m_WaitForMessage)
            {
                this.ChangeScrollState(Singleton<GuildManager>.Instance.GetNextTickerMessage(m_ChatObject2.m_Name, m_ChatObject2.m_Rank, m_ChatObject2.m_Message, false), true);
                m_FrameDeffered = true;
                m_WaitForMessage = true;
                m_FinishedScrolling = false;
            }
        }
        if (!m_FinishedScrolling)
        {
            ScrollMessage();
        }
    }

    private void ChangeScrollState(bool state, bool skipReset = false)
    {
        if (state != this.m_ScrollChat && !skipReset)
        {
            this.ResetScroll(true);
        }
        this.m_ScrollChat = state;
    }

    private void ScrollMessage()
    {
        m_TransitionTimer += Time.deltaTime;
        // speed is the scroll length in seconds, not a rate. With speed 2, the scroll is halfway
        // after 1s.
        float t = m_TransitionTimer / speed;
        m_ChatObject1.m_Object.anchoredPosition = Vector2.Lerp(Vector2.zero, m_MainChatObjEnd, t);
        m_ChatObject2.m_Object.anchoredPosition = Vector2.Lerp(m_SecondChatObjStart, Vector2.zero, t);
        m_ChatObject1.m_Fader.alpha = 1f - t;
        m_ChatObject2.m_Fader.alpha = t;
        if (t >= 1f)
        {
            this.ResetScroll(true);
        }
    }

    /// <summary>
    /// When copyText is true, the lower line's text moves into the top slot. Both lines then jump
    /// back to their start positions, so the swap is invisible.
    /// </summary>
    private void ResetScroll(bool copyText = true)
    {
        m_FinishedScrolling = true;
        if (copyText)
        {
            m_ChatObject1.m_Name.text = m_ChatObject2.m_Name.text;
            m_ChatObject1.m_Rank.text = m_ChatObject2.m_Rank.text;
            m_ChatObject1.m_Rank.gameObject.SetActive(m_ChatObject2.m_Rank.gameObject.activeSelf);
            m_ChatObject1.m_Message.text = m_ChatObject2.m_Message.text;
            m_ChatObject1.m_Elipse.SetActive(m_ChatObject2.m_Elipse.activeSelf);
            m_Started = true;
        }
        m_UpdateTimer = 0f;
        m_TransitionTimer = 0f;
        m_ChatObject1.m_Object.anchoredPosition = Vector2.zero;
        m_ChatObject2.m_Object.anchoredPosition = m_SecondChatObjStart;
        m_ChatObject1.m_Fader.alpha = 1f;
        m_ChatObject2.m_Fader.alpha = 1f;
        m_WaitForMessage = false;
    }
    #endregion

    #region Instance variables
    [SerializeField]
    private ChatObject m_ChatObject1;
    [SerializeField]
    private ChatObject m_ChatObject2;
    [SerializeField]
    private RectTransform m_Container;
    private float m_UpdateTimer;
    [SerializeField]
    private float speed = 1f;
    private int m_UpdateBenchmark;
    private Vector2 m_MainChatObjEnd = Vector2.zero;
    private Vector2 m_SecondChatObjStart = Vector2.zero;
    private float m_TransitionTimer;
    private bool m_FinishedScrolling = true;
    private bool m_ScrollChat;
    private bool m_WaitForMessage;
    private bool m_Started;
    private bool m_GuildState;
    private bool m_FrameDeffered;
    #endregion
}

[Serializable]
public class ChatObject
{
    public Text m_Name;
    public Text m_Rank;
    public Text m_Message;
    public RectTransform m_Object;
    public RectTransform m_MessageContainer;
    public CanvasGroup m_Fader;
    public GameObject m_Elipse;
}
