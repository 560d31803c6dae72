// Stand-in for Unity's UnityEngine.UI.Text: the text and its settings; preferred size worked out simply from the text's length and lines.
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        static readonly Regex RichTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] float m_LineSpacing = 1f;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        /// <summary>
        /// Readable only inside this assembly and with no setter, so only serialized data can set
        /// the overflow modes; Unity exposes both with a public get and set.
        /// </summary>
        internal HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } }
        internal VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } }

        // A character is taken as half the font size wide, a line as the font size times the line spacing high.
        internal float CharWidth { get { return m_FontSize * 0.5f; } }
        internal float LineHeight { get { return m_FontSize * m_LineSpacing; } }
        internal string[] Lines { get { return (m_RichText ? RichTag.Replace(m_Text, "") : m_Text).Split('\n'); } }

        /// <summary>
        /// Gives a new generator on each read, which measures the current text and rectangle.
        /// Unity's cachedTextGenerator instead holds the layout from the text's last mesh rebuild.
        /// </summary>
        public TextGenerator cachedTextGenerator { get { return new TextGenerator(this); } }

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string l in Lines) if (l.Length > longest) longest = l.Length;
                return longest * CharWidth;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                int lines = 0;
                foreach (string l in Lines)
                    lines += m_HorizontalOverflow == HorizontalWrapMode.Wrap && width > 0f ? Mathf.Max(1, Mathf.CeilToInt(l.Length * CharWidth / width)) : 1;
                return lines * LineHeight;
            }
        }
    }
}

namespace UnityEngine
{
    // Stand-in for Unity's TextGenerator, as a Text's cachedTextGenerator: how much of the text fits its rectangle.
    public class TextGenerator
    {
        readonly UI.Text text;
        internal TextGenerator(UI.Text text) { this.text = text; }

        public int characterCountVisible
        {
            get
            {
                Rect r = text.rectTransform != null ? text.rectTransform.rect : new Rect();
                bool wrap = text.horizontalOverflow == HorizontalWrapMode.Wrap;
                int perLine = wrap ? Mathf.Max(1, Mathf.FloorToInt(r.width / text.CharWidth)) : int.MaxValue;
                int maxLines = text.verticalOverflow == VerticalWrapMode.Truncate ? Mathf.FloorToInt(r.height / text.LineHeight) : int.MaxValue;
                int count = 0, used = 0;
                foreach (string line in text.Lines)
                {
                    int need = wrap ? Mathf.Max(1, (line.Length + perLine - 1) / perLine) : 1;
                    if (used + need > maxLines) return count + (wrap ? System.Math.Min(line.Length, Mathf.Max(0, maxLines - used) * perLine) : 0);
                    used += need;
                    count += line.Length;
                }
                return count;
            }
        }
    }
}
