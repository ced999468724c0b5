// Stand-in for Unity coroutines (Unity engine): Coroutine, YieldInstruction, WaitForEndOfFrame, CustomYieldInstruction, and the scheduler.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal Coroutines.Wait wait;
        internal int waitFrame, waitTick;
        internal object waitOn;
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>The coroutine scheduler: resumes after Update (null, awaited coroutines, operations) and at end of frame.</summary>
    internal static class Coroutines
    {
        internal enum Wait { None, NextFrame, EndOfFrame, Routine, Done }

        static readonly List<Coroutine> sRunning = new List<Coroutine>();
        static int sTick;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!", owner);
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            sRunning.Add(co);
            Step(co);
            return co;
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            sRunning.Remove(co);
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Finish(co); Debug.LogException(e, co.owner); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        foreach (var w in sRunning.Where(x => x.wait == Wait.Routine && x.waitOn == co).ToArray())
                            if (Alive(w)) { w.wait = Wait.None; Step(w); }
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                co.waitFrame = Time.frameCount;
                co.waitTick = sTick;
                switch (yielded)
                {
                    case null: co.wait = Wait.NextFrame; return;
                    case WaitForEndOfFrame _: co.wait = Wait.EndOfFrame; return;
                    case Coroutine c:
                        if (c.done) continue;
                        co.wait = Wait.Routine; co.waitOn = c; return;
                    case IEnumerator e: co.stack.Push(e); continue;
                    // Unlike Unity, which waits only on its own operation types and otherwise
                    // resumes next frame, any object with a public isDone is waited on here.
                    default:
                        // an operation with isDone (AsyncOperation and the like) is waited on; anything else waits a frame
                        if (yielded.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public) != null)
                        { co.wait = Wait.Done; co.waitOn = yielded; return; }
                        co.wait = Wait.NextFrame; return;
                }
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case Wait.NextFrame: return co.waitFrame < Time.frameCount;
                case Wait.Routine: return ((Coroutine)co.waitOn).done;
                case Wait.Done: return (bool)co.waitOn.GetType().GetProperty("isDone").GetValue(co.waitOn);
                default: return false;
            }
        }

        static bool Alive(Coroutine co)
        {
            if (co.done) return false;
            if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Finish(co); return false; }
            return true;
        }

        /// <summary>After Update: resume coroutines waiting on null, another coroutine or an operation.</summary>
        internal static void RunUpdatePhase()
        {
            sTick++;
            foreach (var co in sRunning.ToArray())
                if (Alive(co) && co.wait != Wait.EndOfFrame && Ready(co)) { co.wait = Wait.None; Step(co); }
        }

        internal static void RunEndOfFramePhase()
        {
            int tick = ++sTick;
            foreach (var co in sRunning.ToArray())
                if (Alive(co) && co.wait == Wait.EndOfFrame && co.waitTick < tick) { co.wait = Wait.None; Step(co); }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in sRunning.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Finish(co);
        }

        internal static void Clear() { foreach (var co in sRunning) co.done = true; sRunning.Clear(); sTick = 0; }
    }
}
