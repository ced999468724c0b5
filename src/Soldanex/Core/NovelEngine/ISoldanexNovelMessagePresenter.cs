using System;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

namespace Soldanex.Core.NovelEngine
{
	/// <summary>
	/// Contract for the presenter that drives the message windows. It is disposable, so whoever
	/// creates or forks a presenter disposes it.
	/// </summary>
	public interface ISoldanexNovelMessagePresenter : IDisposable
	{
		/// <summary>
		/// メッセージ記録ビューで全て表示されている場合はTRUE
		/// </summary>
		bool IsLogFullShown { get; }

		/// <summary>
		/// 現在メッセージを追加中である場合はTRUE
		/// </summary>
		bool IsAddingMessage { get; }

		/// <summary>
		/// 現在メッセージウィンドウが表示されているかどうか
		/// </summary>
		bool IsWindowVisible { get; }

		/// <summary>
		/// メッセージウィンドウが徐々に表示されていく状態か（明示的な表示切替の場合はFALSEに）
		/// </summary>
		bool IsWindowEasing { get; }

		/// <summary>
		/// 現在表示されているメッセージを一気に表示するかどうか
		/// </summary>
		bool IsSkipMode { set; }

		/// <summary>
		/// 即時文字追加する場合のPPS
		/// </summary>
		float LogSpeed { set; }

		void SetViews( IEnumerable<ISoldanexNovelMessageView> views );
		/// <summary>
		/// Default body wraps the single view in a one-element array, so implementers only need
		/// SetViews.
		/// </summary>
		void SetView( ISoldanexNovelMessageView view ) => SetViews( new[] {view} );

		void SelectView( int index );

		/// <summary>
		/// Presenterを初期化
		/// </summary>
		void Init();

		/// <summary>
		/// 即時ウィンドウ表示を切り替える
		/// </summary>
		void SetWindowVisible( bool visible );

		/// <summary>
		/// 显示或隐藏窗口
		/// </summary>
		UniTask SetWindowVisibleAsync( bool visible );

		/// <summary>
		/// メッセージウィンドウをリセットし記録を消す
		/// </summary>
		void Reset();

		/// <summary>
		/// トークを切り替える
		/// </summary>
		void ChangeTalker( string talkerId );

		/// <summary>
		/// メッセージを即時追加する
		/// </summary>
		void AppendMessage( string message );

		/// <summary>
		/// メッセージをクリアする
		/// </summary>
		void ClearMessage();

		/// <summary>
		/// 追加するメッセージがElementになっている場合、記録が追加された後この関数を呼ばないと表示できない
		/// </summary>
		UniTask OnShowUpdate( out bool hide );

		/// <summary>
		/// 非表示待ち、記録ウィンドウを開いた場合の挙動
		/// </summary>
		UniTask OnHideUpdate( out bool show );

		/// <summary>
		/// 一気に表示する
		/// </summary>
		void ShowAll();

		/// <summary>
		/// ラベルのプロパティを設定
		/// </summary>
		void SetLabelProperties( Dictionary<string, string> props );

		/// <summary>
		/// メッセージ実行時のイベントを受け取るコールバック
		/// </summary>
		void RegisterNovelMessageReceiver( IReceiveNovelMessage receiver );

		/// <summary>
		/// インラインタグ直接Waitを登録
		/// </summary>
		void RegisterInlineWaitCommand( string command, float time );

		/// <summary>
		/// テキスト中の指定文字を置き換える関連付けを登録
		/// </summary>
		void RegisterReplaceTag( string key, string value );

		/// <summary>
		/// メッセージのSEを登録
		/// </summary>
		void RegisterMessageSe( AudioClip clip );

		/// <summary>
		/// 並列実行用
		/// </summary>
		ISoldanexNovelMessagePresenter Fork();

		/// <summary>
		/// Empty default hooks, so callers can invoke them on any presenter and implementers
		/// override only what they need.
		/// </summary>
		void OnPreUpdate( SoldanexNovelMessageOnUpdateContext context ) { }
		void OnPostUpdate( SoldanexNovelMessageOnUpdateContext context ) { }
	}
}
