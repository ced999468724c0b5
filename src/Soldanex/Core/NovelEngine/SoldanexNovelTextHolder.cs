using System.Collections.Generic;
using UnityEngine;

namespace Soldanex.Core.NovelEngine
{
    /// <summary>
    /// メッセージ関係のデータのラッパークラス
    /// </summary>
    public class SoldanexNovelTextHolder
    {
        /// <summary>
        /// Counts letters of NoTagText. Build accepts a value above the text length, but Process
        /// never sets one.
        /// </summary>
        public int ShownLength { get; set; } // NOTE debug ここは公開すると危ないです
        private float mLogStack;
        private string mBaseText; // NOTE タグが付きます
        public string BaseText // NOTE タグが付きます
        {
            get => mBaseText;
            set
            {
                // Assigning the same text does not mark it dirty, nor clears a pending mark.
                mIsDirty |= mBaseText != value;
                mBaseText = value;
            }
        }

        private string mNoTagText; // NOTE タグを除去したテキスト
        public string NoTagText => mNoTagText; // NOTE タグを除去したテキスト

        /// <summary>
        /// 全て表示され終えているか？
        /// </summary>
        public bool IsProcessFinished => NoTagText.Length <= ShownLength;

        /// <summary>
        /// テキスト上に登場するマークアップタグ。文字の装飾などに使います。
        /// </summary>
        public IReadOnlyList<SoldanexNovelTextMarkUpTag> MarkUpTags => mMarkUpTags;

        private List<SoldanexNovelTextMarkUpTag> mMarkUpTags;
        private bool mIsDirty;

        public SoldanexNovelTextHolder()
        {
            Clear();
        }

        /// <summary>
        /// <see cref="BaseText"/> をマークアップタグについて事前処理し、 <see cref="NoTagText"/> と <see cref="MarkUpTags"/> を設定する
        /// その処理の過程で ShownLength はおおよそ不変に調整される
        /// </summary>
        public void Preprocess()
        {
            // Throws ArgumentException when tags are malformed or unmatched.
            var (text, tags) = SoldanexNovelTextMarkUpTag.ParseText(BaseText);
            mNoTagText = text;
            mMarkUpTags = tags;
            mIsDirty = false;
        }

        /// <summary>
        /// 指定したインデックス前に改行コードを追加する。
        /// </summary>
        /// <param name="indexAfterPreprocess">
        /// <see cref="Preprocess"/> で事前処理したテキスト内のインデックス。
        /// イメージ: <see cref="NoTagText"/> 内のインデックス
        /// </param>
        public void InsertLineBreakAt(int indexAfterPreprocess)
        {
            mNoTagText = mNoTagText.Insert(indexAfterPreprocess, "\n");
            foreach (SoldanexNovelTextMarkUpTag tag in mMarkUpTags)
            {
                // Tags from the insertion point onward move right by one, so the letters they
                // cover stay the same.
                tag.ShiftIndex(indexAfterPreprocess, 1);
            }
        }

        public void Clear()
        {
            ShownLength = 0;
            mLogStack = 0f;
            mBaseText = "";
            mNoTagText = "";
            // The list is cleared in place. Preprocess replaces it with a new list, so a reference
            // taken earlier can go empty.
            mMarkUpTags?.Clear();
        }

        public void Process(float deltaCharCount, out string parsedCommand)
        {
            if (mIsDirty)
            {
                Preprocess();
            }

            parsedCommand = "";

            int totalCharCount = mNoTagText.Length;

            if (false == IsProcessFinished)
            {
                mLogStack += deltaCharCount;
                // Only whole letters are shown, and the fraction is kept for the next call. For
                // example, 0.48 + 0.6 = 1.08 shows 1 letter and keeps 0.08.
                int shiftAmount = (int)Mathf.Floor(mLogStack);
                int newShownLength = Mathf.Min(ShownLength + shiftAmount, totalCharCount);
                mLogStack -= shiftAmount;

                // Only the span just revealed is searched for '|'. The reveal stops at the
                // command, so no text after it shows during the wait.
                int foundIndex = mNoTagText.IndexOf(SoldanexNovelMessageDef.cSepInMsg, ShownLength, newShownLength - ShownLength);
                if (foundIndex >= 0)
                {
                    // Removes the command from NoTagText, and the tags after it (an end right after
                    // it too) move left by its length, so the letters they cover stay the same.
                    string inMessageCommand = SoldanexNovelMessageHelper.PopInMessageCommand(ref mNoTagText, foundIndex);
                    int removedLength = totalCharCount - mNoTagText.Length;
                    foreach (SoldanexNovelTextMarkUpTag tag in mMarkUpTags) tag.ShiftIndex(foundIndex + removedLength - 1, -removedLength);
                    ShownLength = foundIndex;
                    parsedCommand = inMessageCommand;
                }
                else
                {
                    ShownLength = newShownLength;
                }
            }
        }

        public string Build()
        {
            if (mNoTagText.Length >= ShownLength)
            {
                return mNoTagText.Substring(0, ShownLength);
            }
            else
            {
                return mNoTagText;
            }
        }
    }
}
