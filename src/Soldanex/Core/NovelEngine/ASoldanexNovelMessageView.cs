/*
 * Base message window that writes a view model's visible text and then hands each of its markup
 * tags to the handler registered under the tag's name. If no handler has been registered before an
 * update, the tags are dropped and an error is logged. Tags without a matching handler are
 * skipped. The handler table is emptied on destroy.
 */
using System;
using UnityEngine;
using UniRx.Async;
using System.Collections.Generic;

namespace Soldanex.Core.NovelEngine
{
	public abstract class ASoldanexNovelMessageView : CacheBehaviour,
		ISoldanexNovelMessageView, ISoldanexNovelPageIndicatorView
	{
		/// <summary>
		/// エントリ表示窓
		/// </summary>
		[field: SerializeField]
		public KuiComponent Window { get; private set; }

		/// <summary>
		/// ページ送りアイコン
		/// </summary>
		[field: SerializeField]
		public Transform PageIndicator { get; private set; }

		/// <summary>
		/// テキストが記録されているもの
		/// </summary>
		protected abstract string Text { get; set; }

		/// <summary>
		/// Created lazily on the first registration; null means no handler has been registered yet.
		/// </summary>
		private Dictionary<string, Action<SoldanexNovelTextMarkUpTag>> mMarkUpTagHandlers = null;
		protected IReadOnlyDictionary<string, Action<SoldanexNovelTextMarkUpTag>> MarkUpTagHandlers => mMarkUpTagHandlers;
		
		public virtual void UpdateView( SoldanexNovelMessageViewModel viewModel )
		{
			// The text is written before the tags run, so any handler that reads the view sees the
			// new message.
			this.Text = viewModel.VisibleText;
			ApplyMarkUpTags( viewModel.Text.MarkUpTags );
		}

		public virtual async UniTask UpdateViewAsync( SoldanexNovelMessageViewModel viewModel )
		{
			this.Text = viewModel.VisibleText;
			ApplyMarkUpTags( viewModel.Text.MarkUpTags );
			await UniTask.CompletedTask;
		}

		public virtual void PopulateMessage( string message, Action<int> breaker )
		{
		}

		public virtual void SetProperties( Dictionary<string, string> props )
		{
		}

		public void RegisterTagHandler( string tag_name, Action<SoldanexNovelTextMarkUpTag> handler )
		{
			mMarkUpTagHandlers ??= new Dictionary<string, Action<SoldanexNovelTextMarkUpTag>>();
			// Indexer assignment: registering the same name twice replaces the earlier handler
			// instead of throwing.
			mMarkUpTagHandlers[tag_name] = handler;
		}

		/// <summary>
		/// テキスメッシュに対しマークアップタグを適用する
		/// </summary>
		protected virtual void ApplyMarkUpTags( IReadOnlyList<SoldanexNovelTextMarkUpTag> tags )
		{
			if ( tags == null )
				return;
			if ( mMarkUpTagHandlers == null )
			{
				Debug.LogErrorFormat( this, $"マークアップタグハンドラが初期化されていません" );
				return;
			}

			foreach ( var tag in tags )
			{
				if ( mMarkUpTagHandlers.TryGetValue( tag.Name, out var handler ) == false )
					continue;
				
				handler.Invoke(tag);
			}
		}

		protected virtual void OnDestroy()
		{
			mMarkUpTagHandlers?.Clear();
			mMarkUpTagHandlers = null;
		}
	}
}
