// Stand-in for Unity's UnityEngine.UI.Text (UI module). There is no font rasteriser: every character
// is a box fontSize * 0.5 wide on a line fontSize * 1.2 high (rich-text tags take no room when
// supportRichText is on). preferredWidth is the longest line unwrapped; preferredHeight counts the
// lines after wrapping at the rectangle's width (an empty text is one line); the mesh is one quad
// per visible character, laid out the same way and placed by alignment.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        const float CharWidthFactor = 0.5f;
        const float LineHeightFactor = 1.2f;
        static readonly Regex s_RichTextTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");

        string m_Text = string.Empty;
        TextAnchor m_Alignment = TextAnchor.UpperLeft;
        int m_FontSize = 14;
        bool m_SupportRichText = true;

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? string.Empty;
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set
            {
                if (m_Alignment == value)
                {
                    return;
                }
                m_Alignment = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value)
                {
                    return;
                }
                m_FontSize = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public bool supportRichText
        {
            get { return m_SupportRichText; }
            set
            {
                if (m_SupportRichText == value)
                {
                    return;
                }
                m_SupportRichText = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in LayoutLines(0f))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * CharWidth;
            }
        }

        public float preferredHeight
        {
            get { return LayoutLines(rectTransform.rect.width).Count * LineHeight; }
        }

        float CharWidth
        {
            get { return m_FontSize * CharWidthFactor; }
        }

        float LineHeight
        {
            get { return m_FontSize * LineHeightFactor; }
        }

        // The shown characters split into lines at '\n' and, when maxWidth > 0, cut so that no
        // line is wider than maxWidth (at least one character a line).
        List<string> LayoutLines(float maxWidth)
        {
            string shown = m_SupportRichText ? s_RichTextTag.Replace(m_Text, string.Empty) : m_Text;
            int perLine = maxWidth > 0f ? Mathf.Max(1, Mathf.FloorToInt(maxWidth / CharWidth)) : int.MaxValue;
            List<string> lines = new List<string>();
            foreach (string line in shown.Split('\n'))
            {
                string rest = line;
                // The cut falls at a fixed character count, even in the middle of a word, unlike
                // Unity's Text, which wraps at word boundaries.
                while (rest.Length > perLine)
                {
                    lines.Add(rest.Substring(0, perLine));
                    rest = rest.Substring(perLine);
                }
                lines.Add(rest);
            }
            return lines;
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
            Rect r = rectTransform.rect;
            List<string> lines = LayoutLines(r.width);
            int column = (int)m_Alignment % 3;
            int row = (int)m_Alignment / 3;
            float blockHeight = lines.Count * LineHeight;
            float top = row == 0 ? r.yMax : row == 1 ? r.center.y + blockHeight / 2f : r.yMin + blockHeight;
            Color32 color32 = color;
            // Every line is drawn, even below the rectangle's bottom edge, unlike Unity's Text,
            // whose default vertical overflow drops lines that do not fit.
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                float width = line.Length * CharWidth;
                float left = column == 0 ? r.xMin : column == 1 ? r.center.x - width / 2f : r.xMax - width;
                float yMax = top - i * LineHeight;
                float yMin = yMax - LineHeight;
                for (int j = 0; j < line.Length; j++)
                {
                    if (char.IsWhiteSpace(line[j]))
                    {
                        continue;
                    }
                    float xMin = left + j * CharWidth;
                    float xMax = xMin + CharWidth;
                    int start = toFill.currentVertCount;
                    toFill.AddVert(new Vector3(xMin, yMin), color32, new Vector2(0f, 0f));
                    toFill.AddVert(new Vector3(xMin, yMax), color32, new Vector2(0f, 1f));
                    toFill.AddVert(new Vector3(xMax, yMax), color32, new Vector2(1f, 1f));
                    toFill.AddVert(new Vector3(xMax, yMin), color32, new Vector2(1f, 0f));
                    toFill.AddTriangle(start, start + 1, start + 2);
                    toFill.AddTriangle(start + 2, start + 3, start);
                }
            }
        }
    }
}
