// Stand-in for Unity's UnityEngine.UI.InputField: text within its limit and content type, onValueChanged, onEndEdit, focus and selection.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType { Standard = 0, Autocorrected = 1, IntegerNumber = 2, DecimalNumber = 3, Alphanumeric = 4, Name = 5, EmailAddress = 6, Password = 7, Pin = 8, Custom = 9 }
        public enum LineType { SingleLine = 0, MultiLineSubmit = 1, MultiLineNewline = 2 }
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_Focused;
        int m_CaretPosition, m_SelectAnchor;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        /// <summary>
        /// Here only the filter and label follow the content type; Unity also sets the line type,
        /// keyboard and input type to match it.
        /// </summary>
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; text = m_Text; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        // Checks each character that goes into the text; returning '\0' drops it.
        public OnValidateInput onValidateInput { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = Filter(value ?? string.Empty);
                if (m_Text == v) { UpdateLabel(); return; }
                m_Text = v;
                if (m_CaretPosition > v.Length) m_CaretPosition = m_SelectAnchor = v.Length;
                UpdateLabel();
                m_OnValueChanged.Invoke(v);
            }
        }

        // Keeps only what onValidateInput (or else the content type) lets through, cut to the character limit, as Unity's text setter does.
        string Filter(string s)
        {
            if (m_LineType == LineType.SingleLine) s = s.Replace("\r", "").Replace("\n", "");
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (m_CharacterLimit > 0 && sb.Length >= m_CharacterLimit) break;
                char r = onValidateInput != null ? onValidateInput(sb.ToString(), sb.Length, c) : Valid(c, sb) ? c : '\0';
                if (r != '\0') sb.Append(r);
            }
            return sb.ToString();
        }

        bool Valid(char c, StringBuilder sb)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber: return char.IsDigit(c) || (c == '-' && sb.Length == 0);
                case ContentType.DecimalNumber: return char.IsDigit(c) || (c == '-' && sb.Length == 0) || (c == '.' && sb.ToString().IndexOf('.') < 0);
                // Any Unicode letter or digit passes here; Unity's Alphanumeric takes only ASCII
                // letters and the digits 0 to 9.
                case ContentType.Alphanumeric: return char.IsLetterOrDigit(c);
                case ContentType.Pin: return char.IsDigit(c);
                // Name and EmailAddress pass every character here, unlike Unity, which applies its
                // own rules to them.
                default: return true;
            }
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected void SelectAll() { m_SelectAnchor = 0; m_CaretPosition = m_Text.Length; }

        public void ActivateInputField()
        {
            // Focus takes effect at once here; Unity waits for the next LateUpdate to activate the
            // field.
            if (m_Focused || !isActiveAndEnabled) return;
            m_Focused = true;
            SelectAll();
        }
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_SelectAnchor = m_CaretPosition;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
