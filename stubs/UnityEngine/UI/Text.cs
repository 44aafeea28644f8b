// Stand-in for the Unity engine: UI Text (state only; preferred size estimated from the characters).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] Font m_Font;
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] bool m_RichText = true;

        // The editor gives a new Text the built-in font; so does the stand-in.
        public Font font { get { return m_Font ??= Font.builtin; } }
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }

        // Estimate: half an em per character of the longest line, 1.2 em per line (rich-text tags not counted when rich).
        public float preferredWidth
        {
            get {
                float w = 0;
                foreach (string line in Lines()) w = Math.Max(w, line.Length * m_FontSize * 0.5f);
                return w;
            }
        }

        public float preferredHeight { get { return Lines().Length * m_FontSize * 1.2f; } }

        string[] Lines() { return (m_RichText ? Regex.Replace(m_Text, "<[^>]*>", "") : m_Text).Split('\n'); }
    }
}
