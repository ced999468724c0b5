/*
 * Base for tag handlers that turn one parsed markup tag into per-character tweens; Parse must run
 * before Apply, since it stores the range and subclass settings that Apply uses.
 */
using System.Collections.Generic;
using CharTween;
using DG.Tweening;

namespace Soldanex.Core.NovelEngine
{
	public abstract class ASoldanexNovelCharTweenTagHandler : ISoldanexNovelCharTweenTagHandler
	{
		private int mStartIndex;
		private int mEndIndex;

		public abstract string TagName { get; }

		protected abstract void ResetToDefault();
		protected abstract void ParseAttribute( string key, string value );

		protected abstract Tween ApplyToChar( CharTweener tweener, int charIndex, float timeAfterRefresh );

		public void Parse( SoldanexNovelTextMarkUpTag tag )
		{
			if ( tag == null )
				return;

			mStartIndex = tag.StartIndex;
			mEndIndex = tag.EndIndex;

			this.ResetToDefault();

			if ( tag.Attrs == null )
				return;
			
			foreach ( var pair in tag.Attrs )
				this.ParseAttribute( pair.Key, pair.Value );
		}

		public void Apply( CharTweener tweener, List<Tween> result, float timeAfterRefresh )
		{
			var textLength = tweener.Text.text.Length;
			// A negative end index stretches the range to the end of the text, and the stored
			// value stays changed until the next Parse.
			if ( mEndIndex < 0 )
				mEndIndex = textLength;
			for ( var index = mStartIndex; index < mEndIndex && index < textLength; index++ )
			{
				// A slot that already holds a tween is left alone, so the first handler applied to
				// a character wins.
				if( result[index] != null )
					continue;
					
				result[index] = this.ApplyToChar( tweener, index, timeAfterRefresh );
			}
		}
	}
}
