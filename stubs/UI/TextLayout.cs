// Stand-in for UnityEngine.TextGenerator / TextGenerationSettings / UILineInfo (Unity engine text layout).
// FIXED-WIDTH RULE (used by TextGenerator and TMP_Text.GetTextInfo): every glyph is fontSize*0.5 wide and a line is
// fontSize high. '\n' ends a line (it is that line's last character). A line breaks before a glyph that would pass the
// width: after the line's last space if it has one (the space stays on the ending line), else right before that glyph.
// Spaces may hang past the width. A width <= 0 or infinite never wraps. Empty text is one empty line.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class FixedWidthLayout
    {
        /// <summary>Lines as (first, last) character indices; last is first-1 for an empty line.</summary>
        public static List<(int first, int last)> Break(string s, float fontSize, float width)
        {
            s ??= "";
            var lines = new List<(int, int)>();
            float adv = fontSize * 0.5f;
            bool wrap = width > 0f && !float.IsInfinity(width);
            int start = 0, lastSpace = -1;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\n')
                {
                    lines.Add((start, i));
                    start = i + 1; lastSpace = -1;
                    continue;
                }
                // width taken by glyphs start..i inclusive
                if (wrap && c != ' ' && i > start && (i - start + 1) * adv > width)
                {
                    int end = lastSpace >= start ? lastSpace : i - 1;
                    lines.Add((start, end));
                    start = end + 1; lastSpace = -1;
                }
                if (c == ' ') lastSpace = i;
            }
            if (start < s.Length || lines.Count == 0) lines.Add((start, s.Length - 1));
            return lines;
        }
    }

    public partial struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public partial struct TextGenerationSettings
    {
        public int fontSize;
        public Vector2 generationExtents;
    }

    public partial class TextGenerator
    {
        readonly List<UILineInfo> mLines = new List<UILineInfo>();

        public IList<UILineInfo> lines => mLines;
        public int characterCount { get; private set; }

        /// <summary>Lays out str by the fixed-width rule within settings.generationExtents.x.</summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            mLines.Clear();
            str ??= "";
            characterCount = str.Length;
            var y = 0f;
            foreach (var (first, _) in FixedWidthLayout.Break(str, settings.fontSize, settings.generationExtents.x))
            {
                mLines.Add(new UILineInfo { startCharIdx = first, height = settings.fontSize, topY = y });
                y -= settings.fontSize;
            }
            return true;
        }
    }
}
