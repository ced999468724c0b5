/*
 * TextMeshPro message view. It sets the label text, asks Kui for automatic line-break points and
 * runs per-character tweens through a CharTweener for markup tags that registered handlers handle.
 * When the view model asks for a window refresh, the tweener is rebuilt against the full upcoming
 * text and the tween slots are grown to its length. Before tags are applied again, tweens on
 * characters beyond the shown text are killed and those characters reset.
 */
using System.Collections.Generic;
using System.Linq;
using CharTween;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UniRx.Async;

namespace Soldanex.Core.NovelEngine
{
    /// <summary>
    /// TMPを用いたノベル文章の表示ビュー
    /// </summary>
    public class SoldanexTMPNovelMessageView : ASoldanexNovelMessageView
    {
        [SerializeField, Child("Fill/Label", true)]
        protected TextMeshProUGUI mLabel;

        protected override string Text
        {
            get => mLabel.text;
            set
            {
                mLabel.text = value;
            }
        }

        /// <summary>
        /// The colour and offset that characters are reset to when their tween is killed;
        /// subclasses may override them.
        /// </summary>
        protected virtual Color DefaultCharColor => Color.black;
        protected virtual Vector3 DefaultCharOffset => Vector3.zero;

        /// <summary>
        /// One slot per character index; a null slot means that character has no running tween.
        /// </summary>
        private readonly List<Tween> mRunningTweens = new List<Tween>();

        private CharTweener mCharTweener;
        /// <summary>
        /// Handlers receive the current time minus this value, which is the time since the text was
        /// last rebuilt.
        /// </summary>
        private float mLastRefreshTime;

        public override void UpdateView(SoldanexNovelMessageViewModel viewModel)
        {
            RefreshWindowIfRequired(viewModel);
            base.UpdateView(viewModel);
        }

        public override UniTask UpdateViewAsync(SoldanexNovelMessageViewModel viewModel)
        {
            RefreshWindowIfRequired(viewModel);
            return base.UpdateViewAsync(viewModel);
        }

        public override void PopulateMessage(string message, System.Action<int> breaker)
        {
            // Points are applied from last to first, so inserting a break at a later index never
            // moves an earlier point; for points 5 and 10, 10 is applied first.
            foreach (int point in Enumerable.Reverse(Kui.GetAutoLineBreakPoints(message, mLabel)))
            {
                breaker(point);
            }
        }

        public override void SetProperties(Dictionary<string, string> props)
        {
            int fontSize = -1;
            // Only the "fontsize" key is read; other properties are ignored.
            if (SoldanexDic.TryGetValueT(ref fontSize, props, "fontsize") == true)
            {
                mLabel.fontSize = fontSize;
            }
        }

        public void RegisterCharTweenTagHandler(ISoldanexNovelCharTweenTagHandler handler)
        {
            // The handler runs only once a tweener exists, that is after at least one window
            // refresh; before that it only logs a warning.
            RegisterTagHandler(handler.TagName, (tag) =>
            {
                if (mCharTweener == null)
                {
                    Debug.LogWarningFormat(this, "CharTweenerが未初期化のViewにタグをApplyしようとしました");
                }

                if (mCharTweener != null)
                {
                    handler.Parse(tag);
                    handler.Apply(mCharTweener, mRunningTweens, SoldanexTime.Time - mLastRefreshTime);
                }
            });
        }

        protected override void ApplyMarkUpTags(IReadOnlyList<SoldanexNovelTextMarkUpTag> tags)
        {
            // Kills tweens on characters not yet shown, at or beyond the current label length, so
            // those characters carry no effect while tags are applied again.
            KillTweensAfter(Text.Length);
            base.ApplyMarkUpTags(tags);
        }

        private void RefreshWindowIfRequired(SoldanexNovelMessageViewModel viewModel)
        {
            if (viewModel.RefreshWindow)
            {
                mLastRefreshTime = SoldanexTime.Time;
                InitializeCharTweener(viewModel.Text.NoTagText);
            }
        }

        private void InitializeCharTweener(string text)
        {
            //ログと置き換わると思われる新規テキストを適用し、
            //Gameobject内のcharcorTweenとtextMessageMeshを取得する
            var currentText = Text;
            // The full text is set briefly so the tweener covers every character, then the current
            // text is restored so the label keeps showing the revealed part.
            Text = text;
            mCharTweener = CharTweenerUtility.GetCharTweener(mLabel);
            Text = currentText;

            // harTweenのオブジェクトが存在する文までをkillし、配列を新規テキストの長さまで増やす(tween参照も作成)
            KillTweensAfter(text.Length);
            while (mRunningTweens.Count < text.Length)
            {
                mRunningTweens.Add(default);
            }
        }

        private void KillTweensAfter(int offset)
        {
            // Before the first refresh there is no tweener, so there is nothing to reset.
            if (!mCharTweener)
            {
                return;
            }

            for (int i = offset; i < mRunningTweens.Count; i++)
            {
                if (mRunningTweens[i] != null)
                {
                    // Each tween is rewound before it is killed, and the character's offset,
                    // colour and scale are then reset to their defaults.
                    mRunningTweens[i].fullPosition = 0f;
                    mRunningTweens[i].Kill();
                    mRunningTweens[i] = null;
                    // キャラの演出によるオフセットを無効化
                    mCharTweener.SetOffsetPosition(i, DefaultCharOffset);
                    // キャラの演出による表示色を無効化
                    mCharTweener.SetColor(i, DefaultCharColor);
                    // キャラの演出によるスケールを無効化
                    mCharTweener.ResetScale(i);
                }
            }

            mCharTweener.DisposeInactiveTweens();
        }
    }
}
