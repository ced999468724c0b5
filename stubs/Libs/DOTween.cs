// Replacement for DOTween (Demigiant, namespace DG.Tweening): own small tween engine advanced once a frame by a Host hook.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>
    /// Only linear, sine, quad and cubic eases exist here, while DOTween also has quart, quint,
    /// expo, circ, elastic, back and bounce kinds, among others.
    /// </summary>
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }

    /// <summary>A running animation. Time values are seconds; position is the time inside the current loop.</summary>
    public abstract partial class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onKill;
        public TweenCallback onUpdate;

        /// <summary>False once killed.</summary>
        public bool active;
        /// <summary>True once the tween has started playing (after its delay).</summary>
        public bool playedOnce;
        /// <summary>Time inside the current loop.</summary>
        public float position;
        /// <summary>Duration of one loop.</summary>
        public float duration;

        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float delay;
        internal float elapsedDelay;
        internal bool isRelative;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startedUp;
        internal int completedLoops;
        internal int creationFrame;

        /// <summary>Time from the start, loops included; setting it jumps there and applies the value.</summary>
        public float fullPosition
        {
            get => completedLoops * duration + position;
            set => Goto(value);
        }

        public int CompletedLoops() => completedLoops;
        public bool IsComplete() => active && isComplete;

        /// <summary>Stops and removes the tween; with complete it first goes to its end (firing onComplete).</summary>
        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !isComplete) Complete();
            if (!active) return;
            active = false;
            TweenManager.Remove(this);
            onKill?.Invoke();
        }

        /// <summary>Goes to the end and fires onComplete; ignored with infinite loops.</summary>
        public void Complete(bool withCallbacks = false)
        {
            // withCallbacks is never read here, and in DOTween it only affects a Sequence's
            // internal callbacks.
            if (!active || isComplete || loops < 0) return;
            Goto(duration * loops);
            if (isComplete && autoKill) Kill();
        }

        internal void Goto(float to)
        {
            if (!active) return;
            Startup();
            elapsedDelay = delay;
            float total = loops < 0 ? float.PositiveInfinity : duration * loops;
            if (to < 0f) to = 0f;
            if (to >= total)
            {
                completedLoops = loops;
                position = duration;
            }
            else
            {
                completedLoops = duration > 0f ? (int)(to / duration) : 0;
                position = to - completedLoops * duration;
            }
            bool wasComplete = isComplete;
            isComplete = to >= total;
            Apply();
            onUpdate?.Invoke();
            if (isComplete && !wasComplete) onComplete?.Invoke();
        }

        void Startup()
        {
            if (startedUp) return;
            startedUp = true;
            playedOnce = true;
            CaptureStart();
        }

        /// <summary>Advances by one frame's time.</summary>
        internal void Advance(float dt)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
            }
            Goto(fullPosition + dt);
        }

        /// <summary>Eased 0..1 (past 1 for Incremental loops) of the current time, loop kind applied.</summary>
        internal float Progress()
        {
            float t = duration > 0f ? position / duration : 1f;
            int loop = completedLoops;
            // At the very end the last loop is the one finished.
            if (loop == loops && loop > 0) loop--;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            float e = EaseEval(easeType, t);
            if (loopType == LoopType.Incremental) e += loop;
            return e;
        }

        internal static float EaseEval(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                default: return 1f - (1f - t) * (1f - t); // OutQuad, DOTween's default
            }
        }

        internal abstract void CaptureStart();
        internal abstract void Apply();
    }

    public abstract partial class Tweener : Tween { }

    /// <summary>Tweens one value of type T from its getter's value at start to endValue.</summary>
    internal sealed partial class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> mGetter;
        readonly DOSetter<T> mSetter;
        readonly Func<T, T, float, T> mLerp;
        readonly Func<T, T, T> mAdd;
        readonly T mEndValue;
        T mStart, mEnd;

        public ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            mGetter = getter; mSetter = setter; mEndValue = endValue; this.duration = duration; mLerp = lerp; mAdd = add;
        }

        internal override void CaptureStart()
        {
            mStart = mGetter();
            mEnd = isRelative ? mAdd(mStart, mEndValue) : mEndValue;
        }

        internal override void Apply() => mSetter(mLerp(mStart, mEnd, Progress()));
    }

    public static partial class DOTween
    {
        /// <summary>
        /// Returns plain Tweener, while DOTween's To returns TweenerCore&lt;float, float,
        /// FloatOptions&gt; (TweenerCore&lt;Color, Color, ColorOptions&gt; for the Color overload),
        /// a Tweener subclass.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b));

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => TweenManager.Add(new ValueTweener<Color>(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)));
    }

    /// <summary>The tweens alive, advanced in the Host's Update stage.</summary>
    internal static partial class TweenManager
    {
        internal static readonly List<Tween> sTweens = new List<Tween>();
        static bool sHooked;

        internal static T Add<T>(T t) where T : Tween
        {
            if (!sHooked)
            {
                sHooked = true;
                Host.AddHook(HostStage.Update, Update);
                Host.onReset += () => sTweens.Clear();
            }
            t.active = true;
            t.creationFrame = Time.frameCount;
            sTweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => sTweens.Remove(t);

        static void Update()
        {
            foreach (var t in sTweens.ToArray())
            {
                if (!t.active) continue;
                // A tween does not move in the frame it was made in.
                if (t.creationFrame == Time.frameCount) continue;
                if (t.isComplete)
                {
                    if (t.autoKill) t.Kill();
                    continue;
                }
                if (!t.isPlaying) continue;
                t.Advance(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                if (t.isComplete && t.autoKill) t.Kill();
            }
        }
    }

    public static partial class TweenSettingsExtensions
    {
        /// <summary>loops -1 is infinite.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            // There is no null, killed or already-started check here, so a null tween throws and a
            // running or killed tween still takes the new loops, while DOTween returns such tweens
            // unchanged.
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }
        /// <summary>
        /// Unlike DOTween, these setters have no null or killed check, so a null tween throws and a
        /// killed one still takes the setting.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeType = ease; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static partial class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                target.localPosition = new Vector3(snapping ? (float)Math.Round(x) : x, p.y, p.z);
            }, endValue, duration);
    }
}
