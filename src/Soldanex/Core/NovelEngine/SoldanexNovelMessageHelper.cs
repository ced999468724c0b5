/*
 * String helpers for message text. They cut out inline commands marked off by cSepInMsg,
 * substitute {key} replace tags from a dictionary, strip every inline command and hard-wrap text
 * to a fixed width. The file also declares a pooled context passed to the presenter's
 * OnPostUpdate.
 */
using System;
using System.Collections.Generic;

namespace Soldanex.Core.NovelEngine
{
    public static class SoldanexNovelMessageHelper
    {
        /// <summary>
        /// start_index must point at an opening separator. The separators and everything between
        /// them are removed from message, and the enclosed text is returned with spaces removed.
        /// Writing the separator as S, "abSw 1Scd" at index 2 becomes "abcd" and returns "w1".
        /// </summary>
        public static string PopInMessageCommand(ref string message, int start_index)
        {
            int pos = start_index;
            for (int i = pos + 1; i < message.Length; ++i)
            {
                if (message[i] == SoldanexNovelMessageDef.cSepInMsg)
                {
                    string before = message.Substring(0, pos);
                    string after = message.Substring(i + 1);
                    string replace = message.Substring(pos + 1, (i - (pos + 1))).Replace(" ", "");
                    message = before + after;
                    return replace;
                }

                if (i >= message.Length - 1)
                {
                    SoldanexNovel.LogError("終了タグが見つかりません.");
                }
            }
            // With no closing separator, message is left unchanged and an empty string is
            // returned.
            return "";
        }

        /// <summary>
        /// 文字列中の置換タグw置き換えます
        /// </summary>
        /// <param name="message"></param>
        public static void TryReplaceMessageReplaceTag(ref string message, Dictionary<string, string> replace_tags)
        {
            // The text inside braces, with spaces removed, is looked up and spliced in, and the
            // scan retries the same index so nested tags also resolve. For example, with {a}
            // mapped to "{b}" and {b} to "x", "1{a}2" becomes "1{b}2" and then "1x2".
            for (int i = 0; i < message.Length; ++i)
            {
                if (message[i] == '{')
                {
                    for (int j = i + 1; j < message.Length; ++j)
                    {
                        // 置き換えタグでの置き換え処理
                        if (message[j] == '}')
                        {
                            string before = message.Substring(0, i);
                            string after = message.Substring(j + 1);
                            string replace = message.Substring(i + 1, (j - (i + 1)));
                            replace = replace.Replace(" ", "");
                            if (!replace_tags.ContainsKey(replace))
                            {
                                SoldanexNovel.LogError("置き換えタグ[{0}]は未登録です", replace);
                                // An unknown key leaves the braces in place, and scanning
                                // continues after this brace.
                                break;
                            }
                            message = before + replace_tags[replace] + after;
                            --i;// NOTE 再帰置き換えできるように
                            break;
                        }

                        // A brace with no closing brace is logged and left as written.
                        if (j >= message.Length - 1)
                        {
                            SoldanexNovel.LogError("終了タグが見つかりません.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// インメッセージコマンドを全て取り除く
        /// </summary>
        /// <param name="message"></param>
        public static void TryRemoveInMessageCommand(ref string message)
        {
            // Each pass removes one command, and the loop stops when no separator is left or after
            // 1000 passes. A lone separator with no partner stays in place, so the loop then
            // repeats on it until the cap.
            const int MAX_LOOP = 1000; // 無限ループガード用の変数
            // NOTE
            // MAX_LOOPはタグの数
            for (int i = 0; i < MAX_LOOP; ++i)
            {
                int indexShowWait = message.IndexOf(SoldanexNovelMessageDef.cSepInMsg);
                if (indexShowWait < 0)
                {
                    break;
                }
                SoldanexNovelMessageHelper.PopInMessageCommand(ref message, indexShowWait);
            }
        }

        /// <summary>
        /// 文字列を挿入
        /// </summary>
        /// <param name="str">挿入をしたい文字列</param>
        /// <param name="length">一行に表示する文字数</param>
        public static string InsertReturn(string str, int length)
        {
            // A null string or a non-positive width logs an error, pauses the editor through
            // Debug.Break and returns an empty string.
            if (str == null || length <= 0)
            {
                UnityEngine.Debug.LogError("error:InsertReturn");
                UnityEngine.Debug.Break();
                return "";
            }

            int prevIndex = 0;
            int nextIndex = str.IndexOf("\n", prevIndex);
            int prevAddIndex = 0;


            // Every result ends in a line break, while an empty string stays empty.
            if (str.Length > 0 && str[str.Length - 1] != '\n')
            {
                str = str + '\n';
            }

            // For example, "abcde" with a width of 2 becomes "abcde\n", then "ab\ncde\n", then
            // "ab\ncd\ne\n". Existing breaks reset the count, so short lines are not split.
            while (length < (str.Length - prevAddIndex))
            {
                nextIndex = str.IndexOf("\n", prevIndex);
                if (nextIndex - prevIndex > length)
                {
                    str = str.Insert(prevAddIndex + length, "\n");
                    prevAddIndex += length;
                    prevIndex += length - 1;
                }
                else
                {
                    prevAddIndex = nextIndex + 1;
                    prevIndex = nextIndex + 1;
                }
            }
            return str;
        }
    }

    /// <summary>
    /// <see cref="SoldanexDefaultNovelMessagePresenter.OnPostUpdate(SoldanexNovelMessageOnUpdateContext)"/> の引数
    /// </summary>
    public class SoldanexNovelMessageOnUpdateContext : IDisposable
    {
        public bool IsSkipMode { get; private set; }
        public bool IsWaitingNextPage { get; private set; }

        // <インスタンス管理>
        private static readonly UnityEngine.Pool.ObjectPool<SoldanexNovelMessageOnUpdateContext> mPool = new(
                createFunc: () => new SoldanexNovelMessageOnUpdateContext()
                , defaultCapacity: 10
                , maxSize: 10000);

        /// <summary>
        /// Takes an instance from the shared pool and sets both flags. The caller must Dispose it
        /// exactly once and must not keep it, since the pool may hand it out again.
        /// </summary>
        public static SoldanexNovelMessageOnUpdateContext Borrow(bool isSkipMode, bool isWaitingNextPage)
        {
            var instance = mPool.Get();
            instance.IsSkipMode = isSkipMode;
            instance.IsWaitingNextPage = isWaitingNextPage;
            return instance;
        }

        public void Dispose()
        {
            mPool.Release(this);
        }
        // </インスタンス管理>
    }
}
