/*
 * Gives every character of the attached text two endless tweens, a restarting circular move and a
 * yoyo tint to yellow, staggered by character position.
 */
using UnityEngine;
using TMPro;
using CharTween;
using DG.Tweening;

namespace CharTween.Examples
{
	[RequireComponent( typeof( TMP_Text ) )]
	public class CharTweenExampleSimple : MonoBehaviour
	{
		private void Start()
		{
			var text = GetComponent<TMP_Text>();
			text.text = "DETERMINATION";

			var charTweener = CharTweenerUtility.GetCharTweener( text );
			for ( var charIndex = 0; charIndex < charTweener.CharacterCount; charIndex++ )
			{
				var tweenerA = charTweener.DOMoveCircle( charIndex, 0.05f, 0.5f )
					.SetLoops( -1, LoopType.Restart );
				var tweenerB = charTweener.DOColor( charIndex, Color.yellow, 0.5f )
					.SetLoops( -1, LoopType.Yoyo );

				// Stagger example: with 13 characters, character 3 starts 3/13 ≈ 0.23 into its
				// timeline, so neighbouring characters move out of step.
				var fullPosition = (float)charIndex / charTweener.CharacterCount;
				tweenerA.fullPosition = fullPosition;
				tweenerB.fullPosition = fullPosition;
			}
		}
	}
}
