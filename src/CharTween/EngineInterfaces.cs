/*
 * Shared contracts for a novel-style message engine, character tweening and input configuration,
 * with no runtime logic of their own. A markup tag handler is first given a parsed tag through
 * Parse, then in Apply appends the tweens it builds for a CharTweener to the caller's result list.
 * Message views can be updated synchronously or awaited through UniTask, and PopulateMessage hands
 * text to the view along with a breaker callback taking an int. The generic input config
 * constrains T to itself, so DeepCopy returns the concrete config type rather than the base
 * interface.
 */
using CharTween;
using DG.Tweening;
using Soldanex;
using Soldanex.Controller;
using Soldanex.Controller.InputSystem;
using Soldanex.Core.NovelEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

//--------------
public delegate UniTask NovelEventCallback(Dictionary<string, string> attributes);

public delegate void OnHoverCallback(bool hover);

public delegate void PanelControllCallback(GameObject controll, bool isOver);

/// <summary>
/// Values are explicit, so default(PoserUpdateType) is Update and a stored 2 always means Non.
/// </summary>
public enum PoserUpdateType
{
    Update      = 0,
    FixedUpdate = 1,
    Non         = 2,
}

/// <summary>
/// Three no-argument callback shapes for the same slot: SmExe runs immediately, SmIe is iterated as
/// a coroutine, and SmTaskFunc is awaited.
/// </summary>
public delegate void SmExe();

public delegate IEnumerator SmIe();

public delegate UniTask SmTaskFunc();

/// <summary>
/// The whole TextAsset is passed rather than its string, so a receiver can read its text or its
/// name.
/// </summary>
public delegate void TextProcessor(TextAsset message_text);

/// <summary>
/// With explicit values, an uninitialised field defaults to Kill, the first member.
/// </summary>
public enum TweenCancelBehaviour
{
    Kill                     = 0,
    KillWithCompleteCallback = 1,
    Complete                 = 2,
}

public enum eCameraType
{
    Follow2d        = 0,
    LookPoint2d     = 1,
    Follow2dMainSub = 2,
    FirstPerson     = 3,
    Other           = 4,
}

/// <summary>
/// Value 1 has no name, so code that casts integers to ePauseState must not assume the members are
/// contiguous.
/// </summary>
public enum ePauseState
{
    eAllActive = 0,
    eAllStop   = 2,
}

namespace CharTween
{
    //--------------
    public static class CharTweenerDefaults
    {
        /// <summary>
        /// As a static bool this starts false and is one value shared by every reader in the
        /// process.
        /// </summary>
        public static bool EnableTweenAheadOfTime;
    }
}

//--------------
namespace Soldanex.Controller
{
    // 入力の基本状態
    public enum InputState
    {
        /// <summary>
        /// Being 0, None is what an unassigned InputState field holds.
        /// </summary>
        None  = 0,
        // 離された状態
        Up    = 1,
        // 維持中
        Stay  = 2,
        // 押された状態
        Down  = 3,
    }
}

namespace Soldanex.Core.NovelEngine
{
    /// <summary>テキストタグオリジナルハンドラインターフェース</summary>
    //--------------
    public interface ISoldanexNovelCharTweenTagHandler
    {
        /// <summary>テキストマークアップタグの名称</summary>
        string TagName { get; }

        /// <summary>パース</summary>
        void Parse(SoldanexNovelTextMarkUpTag tag);

        /// <summary>適用</summary>
        void Apply(CharTweener tweener, List<Tween> result, float timeAfterRefresh);
    }

    /// <summary>ビューインターフェース</summary>
    //--------------
    public interface ISoldanexNovelMessageView
    {
        /// <summary>ウインドウキャンバス</summary>
        KuiComponent Window { get ; }

        /// <summary>ビュー更新</summary>
        void UpdateView(SoldanexNovelMessageViewModel viewModel);

        // テキスト進行制御用メソッド
        /// <summary>ビューを非同期で更新する</summary>
        UniTask UpdateViewAsync(SoldanexNovelMessageViewModel viewModel);

        /// <summary>テキストにメッセージを流し込む</summary>
        void PopulateMessage(string message, Action<int> breaker);

        /// <summary>属性プロパティを設定する</summary>
        void SetProperties(Dictionary<string,string> props);
    }

    /// <summary>ビューインターフェース</summary>
    //--------------
    public interface ISoldanexNovelTalkerView
    {
        /// <summary>喋っているキャラの切り替えを行う</summary>
        void UpdateTalker(string id);
    }

    /// <summary>ビューインターフェース</summary>
    //--------------
    public interface ISoldanexNovelPageIndicatorView
    {
        /// <summary>ページインジケータ</summary>
        Transform PageIndicator { get; }
    }

    //--------------
    public interface ISoldanexNovelMessageSoundView
    {
        /// <summary>
        /// Only a getter is required, so the view owns the AudioSource and callers play through it.
        /// </summary>
        AudioSource AudioSource { get; }
    }

    /// <summary>調整値定義</summary>
    //--------------
    public static class SoldanexNovelMessageDef
    {
        /// <summary>テキストメッセージでの、文字列中の区切り文字のデフォ値</summary>
        public const char cSepInMsg = '|';

        /// <summary>テキストメッセージで使われるキー色コード</summary>
        public const string cKeyColorMarkup = "[77EEFF]";

        /// <summary>テキストメッセージで使われる終了色コード</summary>
        public const string cEndColorMarkup = "[-]";
    }
}
namespace Soldanex.Controller.InputSystem
{
    // config 操作入力
    //--------------
	public interface IInputSystemConfig
	{
        /// ID
        Guid Id { get; }

        /// Input
        string BindingPath { get; }
    }

    // 操作入力キー設定インターフェース
    //--------------
    public interface IInputSystemConfig<out T> : IInputSystemConfig where T : IInputSystemConfig<T>
    {
        // 参照被りの無い複製コピー
		T DeepCopy();
    }
}
