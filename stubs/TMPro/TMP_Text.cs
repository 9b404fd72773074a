// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro: text and style held; lines counted, nothing rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = string.Empty;
        private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public int maxVisibleCharacters { get; set; } = 99999;

        public TMP_TextInfo textInfo
        {
            get { return m_textInfo; }
        }

        // No glyph metrics: a rough size from the line count, the longest line and the font size.
        public float preferredHeight
        {
            get { return Lines().Length * fontSize; }
        }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in Lines())
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * fontSize * 0.5f;
            }
        }

        // Counts the lines that the text's newlines make (no word wrap).
        public void ForceMeshUpdate()
        {
            m_textInfo.lineCount = Lines().Length;
            m_textInfo.lineInfo = new TMP_LineInfo[m_textInfo.lineCount];
        }

        private string[] Lines()
        {
            if (string.IsNullOrEmpty(m_text))
            {
                return new string[0];
            }
            return m_text.Split('\n');
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public struct TMP_LineInfo
    {
    }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out, so no link is ever under the pointer.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
