/*
 * Drives a novel message window frame by frame. Appended text has its replace tags substituted,
 * then is added to the view model's text holder, parsed into tag-free text and given line breaks
 * reported by the current view. OnShowUpdate then reveals it at LogSpeed characters per second.
 * When the reveal reaches an inline command, the command's registered wait time is started, and
 * the reveal pauses until it runs out. While characters are being added, a looping sound on the
 * view plays and the registered receiver is told so. Views must be set and selected, and Init
 * called, before the update methods, because CurrentWindow indexes the view list and Init creates
 * the view model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;
using UnityEngine.Pool;

namespace Soldanex.Core.NovelEngine
{
    public class SoldanexDefaultNovelMessagePresenter : ISoldanexNovelMessagePresenter, IDisposable
    {
        /// <summary>
        /// This is true once ShownLength has reached the tag-free text length, which also holds for
        /// empty text.
        /// </summary>
        public bool IsLogFullShown => mViewModel.Text.IsProcessFinished;
        public bool IsWindowVisible => CurrentWindow.IsVisible();
        public bool IsWindowEasing => CurrentWindow.IsEasing();
        public bool IsSkipMode { get; set; }
        public bool IsAddingMessage { get; private set; }
        /// <summary>
        /// The speed is multiplied by SoldanexTime.Dt each frame. For example, at 30 with a 1/60 s
        /// frame, 0.5 characters are added per frame, and the text holder carries the fraction
        /// until a whole character is reached.
        /// </summary>
        public float LogSpeed { get; set; } = 30f;
        private readonly List<ISoldanexNovelMessageView> mViews = new();
        protected KuiComponent CurrentWindow => CurrentView.Window;
        /// <summary>
        /// The index is not checked by SelectView, so an out-of-range value only fails here, on the
        /// List indexer.
        /// </summary>
        protected ISoldanexNovelMessageView CurrentView => mViews[mCurrentViewId];
        private SoldanexNovelMessageViewModel mViewModel;
        private int mCurrentViewId;
        /// <summary>
        /// False means text was appended and the view has not yet done the full refresh that
        /// OnShowUpdate performs for it.
        /// </summary>
        private bool mIsNotifyAddMessage;
        /// <summary>
        /// Seconds left of an inline wait; while this is positive, no characters are revealed.
        /// </summary>
        private float mInMessageWait;
        private IReceiveNovelMessage mNovelMessageReceiver;
        /// <summary>
        /// Maps an inline command name to its wait time in seconds.
        /// </summary>
        private Dictionary<string, float> mInMessageWaitCommand = new();
        /// <summary>
        /// Maps a replace-tag key, the text inside braces with spaces removed, to its replacement
        /// text.
        /// </summary>
        private Dictionary<string, string> mReplaceTagDictionary = new();

        void ISoldanexNovelMessagePresenter.SetViews(IEnumerable<ISoldanexNovelMessageView> views)
        {
            // Any earlier views are replaced, but mCurrentViewId is kept, so an earlier selection
            // index still applies to the new list.
            mViews.Clear();
            foreach (var view in views)
            {
                mViews.Add(view);
                if (view is ISoldanexNovelMessageSoundView soundView)
                {
                    // ワンショットではなくループ再生にする
                    soundView.AudioSource.loop = true;
                }
            }
        }

        void ISoldanexNovelMessagePresenter.SetView(ISoldanexNovelMessageView view)
        {
            mViews.Clear();
            mViews.Add(view);
            if (view is ISoldanexNovelMessageSoundView soundView)
            {
                // ワンショットではなくループ再生にする
                soundView.AudioSource.loop = true;
            }
        }

        void ISoldanexNovelMessagePresenter.SelectView(int index)
        {
            mCurrentViewId = index;
        }

        /// <summary>
        /// Must follow SetView(s) and SelectView, since it reads CurrentWindow. It creates a new
        /// view model, which drops any text held before.
        /// </summary>
        void ISoldanexNovelMessagePresenter.Init()
        {
            mIsNotifyAddMessage = true;
            mInMessageWait = 0f;
            mViewModel = new SoldanexNovelMessageViewModel();

            // 最初からアクティブになっているとショットのサウンドが再生されてしまうので、最初はFalseにしてここで初期化時にTrueにしている
            CurrentWindow.gameObject.SetActive(true);
        }

        void ISoldanexNovelMessagePresenter.SetWindowVisible(bool visible)
        {
            if (visible)
            {
                CurrentWindow.Show();
            }
            else
            {
                CurrentWindow.Hide();
            }
        }

        /// <summary>
        /// Returns the window's easing task, so callers can await the end of the show or hide.
        /// </summary>
        UniTask ISoldanexNovelMessagePresenter.SetWindowVisibleAsync(bool visible)
        {
            if (visible)
            {
                return CurrentWindow.ShowTs();
            }
            else
            {
                return CurrentWindow.HideTs();
            }
        }

        /// <summary>
        /// Rewinds the reveal to zero while keeping BaseText, and requests a window refresh so the
        /// view rebuilds its per-character state. IsAddingMessage stays true until the next
        /// OnPreUpdate.
        /// </summary>
        void ISoldanexNovelMessagePresenter.Reset()
        {
            IsAddingMessage = true;
            mViewModel.Text.ShownLength = 0;
            mViewModel.RefreshWindow = true;
            CurrentView.UpdateView(mViewModel);
        }

        void ISoldanexNovelMessagePresenter.ChangeTalker(string talkerId)
        {
            if (CurrentView is ISoldanexNovelTalkerView view)
            {
                view.UpdateTalker(talkerId);
            }
        }

        void ISoldanexNovelMessagePresenter.ClearMessage()
        {
            // Empties the text holder, and ShowLog then pushes the empty visible text to the view.
            mViewModel.Text.Clear();
            ShowLog(false);
        }

        void ISoldanexNovelMessagePresenter.AppendMessage(string message)
        {
            // Substitution happens before appending, so braces in the stored text are already
            // resolved; an unknown key is logged and left as written.
            SoldanexNovelMessageHelper.TryReplaceMessageReplaceTag(ref message, mReplaceTagDictionary);
            mViewModel.Text.BaseText += message;
            // Preprocess reparses the whole BaseText, which also drops line breaks inserted
            // earlier, so the breaks are computed again for the full text below. ShownLength is
            // not changed.
            mViewModel.Text.Preprocess();
            // Each break point the view reports is inserted into NoTagText, and the markup tag
            // indexes shift with it. The TMP view reports points from last to first, so earlier
            // points stay valid.
            CurrentView.PopulateMessage(mViewModel.Text.NoTagText, i =>
            {
                mViewModel.Text.InsertLineBreakAt(i);
            });
            // Leaves a pending full refresh for the next OnShowUpdate.
            mIsNotifyAddMessage = false;
        }

        void ISoldanexNovelMessagePresenter.OnPreUpdate(SoldanexNovelMessageOnUpdateContext context)
        {
            // OnShowUpdate sets this again only while characters remain, so Message() chooses this
            // frame's sound state from the current frame alone.
            IsAddingMessage = false;
        }

        void ISoldanexNovelMessagePresenter.OnPostUpdate(SoldanexNovelMessageOnUpdateContext context)
        {
            if (CurrentView is ISoldanexNovelPageIndicatorView view)
            {
                view.PageIndicator.gameObject.SetActive(context.IsWaitingNextPage);
            }
        }

        /// <summary>
        /// A hidden window sets hide and does nothing else. A pending append returns the view's
        /// async full refresh and reveals nothing that frame. A running wait counts down. Otherwise
        /// characters are revealed, and a command met on the way may start a wait. A default
        /// UniTask is already completed.
        /// </summary>
        UniTask ISoldanexNovelMessagePresenter.OnShowUpdate(out bool hide)
        {
            // ウインドウが隠されていたら表示は更新しない
            if (!CurrentWindow.IsVisible())
            {
                hide = true;
                return default;
            }
            hide = false;

            // 文章が追加された
            if (mIsNotifyAddMessage == false)
            {
                // Viewが設定されているなら
                if (mViews != null)
                {
                    // NOTE 初回表示時まずビューを更新してから表示したいので Show() は呼ばない
                    // NOTE ProcessHide()時の更新が残っているのでOnShowUpdateで非同期で実行したい
                    mViewModel.RefreshWindow = true;
                    // RefreshWindow is left true after this return and is cleared at the start of
                    // the next frame's call.
                    var task = CurrentView.UpdateViewAsync(mViewModel);
                    mIsNotifyAddMessage = true;

                    return task;
                }
                else
                {
                    mIsNotifyAddMessage = true;
                    // Viewが設定されていないなら(Presenterのユニットテストの時など)呼ばれない
                }
            }

            // Clears any refresh request left by the append branch, so the ordinary view updates
            // below do not reinitialise per-character effects.
            mViewModel.RefreshWindow = false;

            // インメッセージ時間待ち
            if (mInMessageWait > 0f)
            {
                // For example, a wait of 0.5 with a Dt of 0.2 goes 0.3, 0.1, 0; it is clamped so
                // it never turns negative.
                mInMessageWait = Mathf.Max(0f, mInMessageWait - SoldanexTime.Dt);
                ShowLog(false);
                // IsAddingMessage was cleared by OnPreUpdate and is not set in this branch, so
                // Message() goes calm and the sound stops for the whole wait.
                Message();
                return default;
            }

            // 文章追加
            if (mViewModel.Text.IsProcessFinished == false)
            {
                IsAddingMessage = true;
                // For example, a LogSpeed of 30 and a Dt of 0.1 give 3 characters. If an inline
                // command separator falls in that range, the command is cut out, ShownLength stops
                // at it and its name comes back in parsedCommand.
                mViewModel.Text.Process(LogSpeed * SoldanexTime.Dt, out var parsedCommand);
                if (!string.IsNullOrEmpty(parsedCommand))
                {
                    // An unregistered command is only logged, and the reveal goes on the next
                    // frame.
                    DoInMessageCommand(parsedCommand);
                }
            }

            // 見た目の更新
            ShowLog(false);
            Message();
            return default;
        }

        /// <summary>
        /// Reports show when the window is visible and stable. Otherwise, if text is still
        /// unrevealed while the window is hidden, it rebuilds the view in full and shows the window
        /// again.
        /// </summary>
        UniTask ISoldanexNovelMessagePresenter.OnHideUpdate(out bool show)
        {
            // まだ表示状態もしくは表示している途中なのでチェック
            if (CurrentWindow.IsVisible() && CurrentWindow.IsStable())
            {
                show = true;
                return default;
            }

            show = false;

            // ウインドウを非表示にした状態なら再表示する
            if (IsLogFullShown == false && CurrentWindow.IsVisible() == false)
            {
                // The refresh flag is set only around this one update. mIsNotifyAddMessage is then
                // set because the full refresh a pending append needed has just been done.
                mViewModel.RefreshWindow = true;
                CurrentView?.UpdateView(mViewModel);
                mViewModel.RefreshWindow = false;
                mIsNotifyAddMessage = true;
                CurrentWindow.Show();
            }

            return default;
        }

        void ISoldanexNovelMessagePresenter.ShowAll()
        {
            // NOTE タグのデータは捨てます
            string baseText = mViewModel.Text.BaseText;
            // Inline commands are removed from BaseText so that they are neither shown nor run
            // once the full text is displayed at once, and a wait already running ends.
            SoldanexNovelMessageHelper.TryRemoveInMessageCommand(ref baseText);
            mInMessageWait = 0f;
            mViewModel.Text.BaseText = baseText;
            mViewModel.Text.Preprocess();
            CurrentView.PopulateMessage(mViewModel.Text.NoTagText, i =>
            {
                mViewModel.Text.InsertLineBreakAt(i);
            });
            // Setting ShownLength after Preprocess and the line breaks makes IsProcessFinished true
            // for the current text.
            mViewModel.Text.ShownLength = mViewModel.Text.NoTagText.Length;
            // Stops the sound and tells the receiver that no text is being added; ShowLog(true)
            // then refreshes the window so per-character effects restart for the full text.
            MessageCalm();
            ShowLog(true);
        }

        void ISoldanexNovelMessagePresenter.SetLabelProperties(Dictionary<string, string> props)
        {
            CurrentView.SetProperties(props);
        }

        void ISoldanexNovelMessagePresenter.RegisterNovelMessageReceiver(IReceiveNovelMessage receiver)
        {
            mNovelMessageReceiver = receiver;
        }

        void ISoldanexNovelMessagePresenter.RegisterInlineWaitCommand(string command, float time)
        {
            // The table is recreated if Dispose has cleared it, and registering the same command
            // again overwrites its time.
            if (mInMessageWaitCommand == null)
            {
                mInMessageWaitCommand = new Dictionary<string, float>();
            }
            mInMessageWaitCommand[command] = time;
        }

        void ISoldanexNovelMessagePresenter.RegisterReplaceTag(string key, string value)
        {
            if (mReplaceTagDictionary == null)
            {
                mReplaceTagDictionary = new Dictionary<string, string>();
            }
            // A key registered again takes the new value.
            mReplaceTagDictionary[key] = value;
        }

        /// <summary>
        /// Sets the clip on every sound view in the list, not only the current one; looping was
        /// enabled for them when the views were set.
        /// </summary>
        void ISoldanexNovelMessagePresenter.RegisterMessageSe(AudioClip clip)
        {
            foreach (var view in mViews)
            {
                if (view is ISoldanexNovelMessageSoundView soundView)
                {
                    soundView.AudioSource.clip = clip;
                }
            }
        }

        /// <summary>
        /// The new presenter shares the same view instances but starts with default settings and
        /// empty tables; it still needs SelectView and Init before use.
        /// </summary>
        public ISoldanexNovelMessagePresenter Fork()
        {
            var presenter = new SoldanexDefaultNovelMessagePresenter();
            ((ISoldanexNovelMessagePresenter)presenter).SetViews(mViews);
            return presenter;
        }

        /// <summary>
        /// Drops the references to the model, the receiver and both tables; the Register methods
        /// recreate the tables if called again.
        /// </summary>
        void IDisposable.Dispose()
        {
            mViewModel = null;
            mNovelMessageReceiver = null;
            mInMessageWaitCommand = null;
            mReplaceTagDictionary = null;

            if (mViews is IDisposable viewsDisposble)
            {
                viewsDisposble.Dispose();
            }

            // Only this presenter's own window is put away; the other views are shared with other
            // presenters.
            CurrentWindow.gameObject.SetActive(false);
            // The list is cleared only after the window is deactivated, because CurrentWindow is
            // read through it.
            mViews.Clear();
        }

        /// <summary>
        /// VisibleText becomes the first ShownLength characters of the tag-free text. The refresh
        /// flag applies to this one update and is cleared afterwards, so it does not carry into the
        /// next update.
        /// </summary>
        private void ShowLog(bool refreshWindow)
        {
            mViewModel.RefreshVisibleText();
            mViewModel.RefreshWindow = refreshWindow;
            CurrentView.UpdateView(mViewModel);
            mViewModel.RefreshWindow = false;
        }

        private void Message()
        {
            // The sound plays only while characters are being added, skip mode is off and text
            // remains unrevealed.
            if (IsAddingMessage && !IsSkipMode && !IsLogFullShown)
            {
                MessageAdding();
            }
            else
            {
                MessageCalm();
            }
        }

        private void MessageAdding()
        {
            if (CurrentView is ISoldanexNovelMessageSoundView soundView)
            {
                var soundSource = soundView.AudioSource;
                // Starting playback only when it has stopped keeps the loop from restarting every
                // frame.
                if (!soundSource.isPlaying)
                {
                    // NOTE とりあえず誰が処理しても影響が無いようにする
                    soundSource.loop = true;
                    soundSource.Play();
                }
            }
            mNovelMessageReceiver?.NotifyNovelMessageTextIsAdded(true);
        }

        private void MessageCalm()
        {
            if (CurrentView is ISoldanexNovelMessageSoundView soundView)
            {
                var soundSource = soundView.AudioSource;
                if (soundSource.isPlaying)
                {
                    // NOTE とりあえず誰が処理しても影響が無いようにする
                    soundSource.Stop();
                }
                // Looping is switched off after stopping, so a later one-off Play on the same
                // source does not repeat.
                soundSource.loop = false;
            }
            mNovelMessageReceiver?.NotifyNovelMessageTextIsAdded(false);
        }

        /// <summary>
        /// 処理可能なインメッセージコマンドを実行する
        /// 存在しないコマンドが使われた場合はエラーログを出し、何もしない
        /// </summary>
        /// <param name="command"></param>
        private void DoInMessageCommand(string command)
        {
            // Only wait commands are supported; the registered time replaces any wait still
            // running.
            if (mInMessageWaitCommand.ContainsKey(command))
            {
                mInMessageWait = mInMessageWaitCommand[command];
            }
            else
            {
                SoldanexNovel.LogError("{0} is not registered as in message command.", command);
            }
        }
    }
}
