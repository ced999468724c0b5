/*
 * Parses inline markup such as <name key=value>…</name> and self-closing <name/> out of message
 * text. It returns the text without tags and a list of tags whose StartIndex and EndIndex are
 * positions in that tag-free text. ParseText clears the shared static buffers, then
 * ParseTextInternal handles one tag per recursive call and tracks how many tag characters have
 * been removed so far to convert raw positions. ParseTagInternal splits a tag's inner text into a
 * name and attributes. ShiftIndex keeps tag ranges aligned when characters are later inserted into
 * or removed from the text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Soldanex.Core.NovelEngine
{
    /// <summary>
    /// テキスト上のマークアップタグ
    /// </summary>
    public sealed class SoldanexNovelTextMarkUpTag
    {
        /// <summary>
        /// Shared by every ParseText call and cleared at the start of each one.
        /// </summary>
        private static StringBuilder mStringBuilder;
        private static Stack<SoldanexNovelTextMarkUpTag> mTagStack;

        public string Name { get; }
        public int StartIndex { get; private set; }
        /// <summary>
        /// EndIndex is exclusive. It is -1 for self-closing tags and for start tags that never meet
        /// a matching end tag.
        /// </summary>
        public int EndIndex { get; private set; }
        public IReadOnlyList<KeyValuePair<string, string>> Attrs { get; }

        public SoldanexNovelTextMarkUpTag(string name, int startIndex, int endIndex, IReadOnlyList<KeyValuePair<string, string>> attrs)
        {
            Name = name;
            StartIndex = startIndex;
            EndIndex = endIndex;
            Attrs = attrs;
        }

        /// <summary>
        /// 文字が挿入された位置に応じてインデックスをずらす
        /// </summary>
        public void ShiftIndex(int insertAt, int amount)
        {
            // A start equal to insertAt moves, so an insertion before the first tagged character
            // pushes the tag right, while an end equal to insertAt stays. For example, a range
            // from 2 to 5 becomes 3 to 6 for an insert at 2, but is unchanged for an insert at 5.
            if (insertAt <= StartIndex)
            {
                StartIndex += amount;
            }
            if (insertAt < EndIndex)
            {
                EndIndex += amount;
            }
        }

        /// <summary>
        /// タグを取り除いたテキストと、登場したタグの一覧を返す
        /// </summary>
        public static (string, List<SoldanexNovelTextMarkUpTag>) ParseText(string text)
        {
            if (mStringBuilder == null)
            {
                mStringBuilder = new StringBuilder();
            }
            else
            {
                mStringBuilder.Clear();
            }

            if (mTagStack == null)
            {
                mTagStack = new Stack<SoldanexNovelTextMarkUpTag>();
            }
            else
            {
                mTagStack.Clear();
            }

            var result = new List<SoldanexNovelTextMarkUpTag>();
            ParseTextInternal(text, 0, 0, mTagStack, result, mStringBuilder);
            // Tags are listed in the order their start tags appear; end positions are filled in on
            // those same objects through the stack.
            return (mStringBuilder.ToString(), result);
        }

        /// <summary>
        /// Each call scans from offset to the next complete tag, appends the plain text before it,
        /// records the tag and recurses past the '&gt;' with shift grown by that tag's length. For
        /// "a&lt;b&gt;cd&lt;/b&gt;e", b starts at 1 and shift becomes 3; the end tag at raw
        /// position 6 gives an EndIndex of 3 and a shift of 7. The result is "acde", with b
        /// covering "cd".
        /// </summary>
        private static void ParseTextInternal(string text, int offset, int shift, Stack<SoldanexNovelTextMarkUpTag> tagStack, List<SoldanexNovelTextMarkUpTag> result, StringBuilder sb)
        {
            bool inTag = false;
            int tagStart = -1;
            bool isEndTag = false;

            for (int i = offset; i < text.Length; i++)
            {
                char ch = text[i];
                if (!inTag && ch == '<')
                {
                    inTag = true;
                    tagStart = i;
                    if (tagStart > offset)
                    {
                        sb.Append(text, offset, tagStart - offset);
                    }
                }
                else if (inTag && ch == '/' && i == tagStart + 1)
                {
                    isEndTag = true;
                }
                else if (inTag && ch == '>')
                {
                    int nextShift = shift + i - tagStart + 1;

                    if (isEndTag)
                    {
                        // 終了タグ: 対応する開始タグを閉じる
                        string endName = ParseTagInternal(text, tagStart + 2, i - 1).Item1;
                        SoldanexNovelTextMarkUpTag opened = null;
                        // Start tags are popped until one with the same name is found. Any
                        // unmatched ones popped on the way keep an EndIndex of -1, and if none
                        // matches, an ArgumentException is thrown.
                        while (tagStack.Count > 0)
                        {
                            opened = tagStack.Pop();
                            if (opened.Name == endName)
                            {
                                break;
                            }
                        }
                        if (opened == null || opened.Name != endName)
                        {
                            throw new ArgumentException("Invalid format: end tag </" + endName + "> has no corresponding start tag: input=" + text);
                        }
                        opened.EndIndex = tagStart - shift;
                        ParseTextInternal(text, i + 1, nextShift, tagStack, result, sb);
                        return;
                    }

                    // A slash right before '>' makes a self-closing tag; its name is read without
                    // the slash, and it has no end position.
                    if (text[i - 1] == '/')
                    {
                        // 自己終了タグ
                        var (emptyName, emptyAttrs) = ParseTagInternal(text, tagStart + 1, i - 2);
                        result.Add(new SoldanexNovelTextMarkUpTag(emptyName, tagStart - shift, -1, emptyAttrs));
                        ParseTextInternal(text, i + 1, nextShift, tagStack, result, sb);
                        return;
                    }

                    // 開始タグ
                    var (name, attrs) = ParseTagInternal(text, tagStart + 1, i - 1);
                    var tag = new SoldanexNovelTextMarkUpTag(name, tagStart - shift, -1, attrs);
                    result.Add(tag);
                    tagStack.Push(tag);
                    ParseTextInternal(text, i + 1, nextShift, tagStack, result, sb);
                    return;
                }
            }

            // A '<' with no later '>' throws, while a lone '>' outside a tag is kept as plain
            // text.
            if (inTag)
            {
                throw new ArgumentException("Invalid format: tag has no end: input=" + text);
            }
            // Appends the plain text after the last tag, or the whole text when it has no tags.
            sb.Append(text, offset, text.Length - offset);
        }

        /// <summary>
        /// タグの中身からタグ名と属性を取り出す
        /// </summary>
        public static (string, List<KeyValuePair<string, string>>) ParseTagInternal(string tag, int tagStartIdx, int tagEndIdx)
        {
            // The index range is inclusive. An empty or out-of-range range returns default, with a
            // null name and null attributes, as happens for "<>".
            if (string.IsNullOrWhiteSpace(tag) || tagStartIdx > tagEndIdx)
            {
                return default;
            }
            if (tag.Length <= tagStartIdx || tag.Length <= tagEndIdx)
            {
                return default;
            }

            int index = tagStartIdx;
            char current = tag[index];

            SkipWhiteSpace();
            var (nameStart, nameLength) = ReadToken();
            string name = tag.Substring(nameStart, nameLength);
            SkipWhiteSpace();
            // A tag with only a name returns null attributes, not an empty list.
            if (index > tagEndIdx)
            {
                return (name, null);
            }

            var attrs = new List<KeyValuePair<string, string>>();
            // Each attribute is key = value, with optional whitespace. For example, <color value =
            // "red" size=3> gives the name "color" and the attributes value=red and size=3; quotes
            // are removed only when the value token begins and ends with one.
            while (index <= tagEndIdx)
            {
                var (keyStart, keyLength) = ReadToken();
                string key = tag.Substring(keyStart, keyLength);
                SkipWhiteSpace();
                // A key not followed by '=' throws.
                if (current != '=')
                {
                    throw new ArgumentException("Invalid format: attribute has no '=' separator: input=" + tag);
                }
                MoveNext();
                SkipWhiteSpace();

                var (valueStart, valueLength) = ReadToken();
                string value;
                if (tag[valueStart] == '"' && tag[valueStart + valueLength - 1] == '"')
                {
                    value = tag.Substring(valueStart + 1, valueLength - 2);
                }
                else
                {
                    value = tag.Substring(valueStart, valueLength);
                }
                SkipWhiteSpace();
                attrs.Add(new KeyValuePair<string, string>(key, value));
            }
            return (name, attrs);

            void MoveNext()
            {
                index++;
                // Past the end, current becomes '\0', so the scanning loops stop.
                current = index < tag.Length ? tag[index] : '\0';
            }

            void SkipWhiteSpace()
            {
                while (index <= tagEndIdx && char.IsWhiteSpace(current))
                {
                    MoveNext();
                }
            }

            (int, int) ReadToken()
            {
                // A quoted token keeps its quotes and may contain spaces and '='; an unclosed
                // quote throws. An unquoted token ends at whitespace, '=' or the end of the range.
                int start = index;
                if (current == '"')
                {
                    MoveNext();
                    while (index <= tagEndIdx && current != '"')
                    {
                        MoveNext();
                    }
                    if (current != '"')
                    {
                        throw new ArgumentException("Invalid format: quotation is not closed: input=" + tag);
                    }
                    MoveNext();
                }
                else
                {
                    while (index <= tagEndIdx && !char.IsWhiteSpace(current) && current != '=')
                    {
                        MoveNext();
                    }
                }
                return (start, index - start);
            }
        }
    }
}
