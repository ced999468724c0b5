// Stand-in for TMPro (TextMeshPro package): TMP_Text and its two components. Nothing is drawn; GetTextInfo lays the
// text out by the FIXED-WIDTH RULE in TextLayout.cs (glyph = fontSize*0.5 wide, line = fontSize high, width =
// rectTransform.rect.width, no wrap without a RectTransform). Every char of text is one character (no rich-text tags).
// It also holds the per-letter mesh state (offset, colour, scale per character index) that CharTween drives.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public partial struct TMP_LineInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;
        public float lineHeight;
    }

    public partial class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] List<Vector3> m_charOffsets = new List<Vector3>();
        [SerializeField] List<Vector3> m_charScales = new List<Vector3>();
        [SerializeField] List<Color> m_charColors = new List<Color>();
        [SerializeField] List<bool> m_charColorSet = new List<bool>();
        [NoClone] TMP_TextInfo m_textInfo;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        /// <summary>Layout of the current text (recomputed on each read).</summary>
        public TMP_TextInfo textInfo
        {
            get { ForceMeshUpdate(); return m_textInfo; }
        }

        public void ForceMeshUpdate()
        {
            m_textInfo ??= new TMP_TextInfo();
            var rt = rectTransform;
            var width = rt != null ? rt.rect.width : float.PositiveInfinity;
            var lines = FixedWidthLayout.Break(m_text, m_fontSize, width);
            m_textInfo.characterCount = m_text.Length;
            m_textInfo.lineCount = lines.Count;
            m_textInfo.lineInfo = new TMP_LineInfo[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                var (first, last) = lines[i];
                m_textInfo.lineInfo[i] = new TMP_LineInfo
                {
                    firstCharacterIndex = first,
                    lastCharacterIndex = last,
                    characterCount = last - first + 1,
                    lineHeight = m_fontSize,
                };
            }
        }

        /// <summary>Sets text, lays it out and returns the layout.</summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            this.text = text;
            ForceMeshUpdate();
            return m_textInfo;
        }

        // --- Stand-in extra: per-letter mesh state by character index (kept across text changes, as a tweener's). ---
        void Grow(int index)
        {
            while (m_charOffsets.Count <= index)
            {
                m_charOffsets.Add(Vector3.zero);
                m_charScales.Add(Vector3.one);
                m_charColors.Add(default);
                m_charColorSet.Add(false);
            }
        }

        public Vector3 GetCharOffset(int index) => index < m_charOffsets.Count ? m_charOffsets[index] : Vector3.zero;
        public void SetCharOffset(int index, Vector3 offset) { Grow(index); m_charOffsets[index] = offset; }

        public void SetCharScale(int index, Vector3 scale) { Grow(index); m_charScales[index] = scale; }

        /// <summary>The letter's own colour, or the text colour while none was set.</summary>
        public Color GetCharColor(int index) => index < m_charColorSet.Count && m_charColorSet[index] ? m_charColors[index] : color;
        public void SetCharColor(int index, Color c) { Grow(index); m_charColors[index] = c; m_charColorSet[index] = true; }
    }

    public partial class TextMeshPro : TMP_Text
    {
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }
}
