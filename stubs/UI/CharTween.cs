// Replacement for the CharTween library (outside library): per-letter tweens of a TMP text, written from the
// project's calls. The letter state lives on the TMP_Text stand-in; tweens come from the DG.Tweening replacement.
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace CharTween
{
    /// <summary>Component on a TMP text that moves, colours and scales single letters.</summary>
    public partial class CharTweener : MonoBehaviour
    {
        [SerializeField] TMP_Text m_text;
        readonly List<Tween> mTweens = new List<Tween>();

        public TMP_Text Text
        {
            get
            {
                if (m_text == null) m_text = GetComponent<TMP_Text>();
                return m_text;
            }
        }

        public int CharacterCount => Text.textInfo.characterCount;

        public Vector3 GetOffsetPosition(int charIndex) => Text.GetCharOffset(charIndex);
        public void SetOffsetPosition(int charIndex, Vector3 offset) => Text.SetCharOffset(charIndex, offset);
        public Color GetColor(int charIndex) => Text.GetCharColor(charIndex);
        public void SetColor(int charIndex, Color color) => Text.SetCharColor(charIndex, color);
        public void ResetScale(int charIndex) => Text.SetCharScale(charIndex, Vector3.one);

        /// <summary>
        /// Moves the letter once round a circle of the given radius per loop, starting and ending at its offset when
        /// the tween was made (the circle's centre is radius to the left of it), at an even speed (linear ease).
        /// </summary>
        public Tweener DOMoveCircle(int charIndex, float radius, float duration)
        {
            var start = GetOffsetPosition(charIndex);
            var angle = 0f;
            var t = DOTween.To(() => angle, a =>
            {
                angle = a;
                SetOffsetPosition(charIndex, start + new Vector3(Mathf.Cos(a) - 1f, Mathf.Sin(a), 0f) * radius);
            }, Mathf.PI * 2f, duration).SetEase(Ease.Linear);
            mTweens.Add(t);
            return t;
        }

        /// <summary>Fades the letter's colour from its current colour to endValue.</summary>
        public Tweener DOColor(int charIndex, Color endValue, float duration)
        {
            var t = DOTween.To(() => GetColor(charIndex), c => SetColor(charIndex, c), endValue, duration);
            mTweens.Add(t);
            return t;
        }

        /// <summary>Forgets tweens that were killed or have completed.</summary>
        public void DisposeInactiveTweens()
        {
            mTweens.RemoveAll(t => t == null || !t.active);
        }
    }

    public static partial class CharTweenerUtility
    {
        /// <summary>The text's CharTweener, added to its GameObject on first use.</summary>
        public static CharTweener GetCharTweener(this TMP_Text text)
        {
            var tweener = text.GetComponent<CharTweener>();
            if (tweener == null) tweener = text.gameObject.AddComponent<CharTweener>();
            return tweener;
        }
    }
}
