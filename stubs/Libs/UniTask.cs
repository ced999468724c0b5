// Replacement for UniTask (Cysharp) under its old namespace UniRx.Async: own small promise-based version run on Host frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UnityEngine;

namespace UniRx.Async
{
    public enum AwaiterStatus { Pending, Succeeded, Faulted, Canceled }

    /// <summary>
    /// Only four timings exist here, while UniTask also has Initialization, FixedUpdate and
    /// PreUpdate, among others.
    /// </summary>
    public enum PlayerLoopTiming { EarlyUpdate, Update, PreLateUpdate, PostLateUpdate }

    /// <summary>Shared completion state behind a pending UniTask; awaitable any number of times.</summary>
    internal partial class UniTaskPromise
    {
        public AwaiterStatus status;
        ExceptionDispatchInfo mError;
        List<Action> mContinuations;
        bool mForgotten;

        public Exception Error => mError?.SourceException;

        public void OnCompleted(Action continuation)
        {
            if (status != AwaiterStatus.Pending) { continuation(); return; }
            (mContinuations ??= new List<Action>()).Add(continuation);
        }

        protected bool Finish(AwaiterStatus s, Exception e)
        {
            if (status != AwaiterStatus.Pending) return false;
            if (e != null) mError = ExceptionDispatchInfo.Capture(e);
            status = s;
            var list = mContinuations;
            mContinuations = null;
            if (list != null) foreach (var c in list) c();
            return true;
        }

        public bool TrySetDone() => Finish(AwaiterStatus.Succeeded, null);
        public bool TrySetException(Exception e) =>
            e is OperationCanceledException ? Finish(AwaiterStatus.Canceled, e) : Finish(AwaiterStatus.Faulted, e);
        public bool TrySetCanceled(CancellationToken token = default) =>
            Finish(AwaiterStatus.Canceled, new OperationCanceledException(token));

        public void ThrowIfFailed()
        {
            if (status == AwaiterStatus.Faulted || status == AwaiterStatus.Canceled) mError.Throw();
            if (status == AwaiterStatus.Pending) throw new InvalidOperationException("UniTask is not completed yet.");
        }

        public void Forget()
        {
            if (mForgotten) return;
            mForgotten = true;
            OnCompleted(() => { if (status == AwaiterStatus.Faulted) UniTaskScheduler.PublishUnobservedTaskException(Error); });
        }
    }

    internal partial class UniTaskPromise<T> : UniTaskPromise
    {
        public T result;
        public bool TrySetResult(T value)
        {
            if (status != AwaiterStatus.Pending) return false;
            result = value;
            return TrySetDone();
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask : IEquatable<UniTask>
    {
        readonly UniTaskPromise mPromise;

        internal UniTask(UniTaskPromise promise) { mPromise = promise; }

        public static readonly UniTask CompletedTask = default;

        public AwaiterStatus Status => mPromise?.status ?? AwaiterStatus.Succeeded;
        public bool IsCompleted => Status != AwaiterStatus.Pending;

        public Awaiter GetAwaiter() => new Awaiter(this);

        public void Forget() => mPromise?.Forget();

        /// <summary>An IEnumerator that a MonoBehaviour can StartCoroutine; ends when the task ends.</summary>
        public IEnumerator ToCoroutine()
        {
            while (!IsCompleted) yield return null;
            if (Status == AwaiterStatus.Faulted) UniTaskScheduler.PublishUnobservedTaskException(mPromise.Error);
        }

        public bool Equals(UniTask other) => ReferenceEquals(mPromise, other.mPromise);
        public override bool Equals(object obj) => obj is UniTask t && Equals(t);
        public override int GetHashCode() => mPromise?.GetHashCode() ?? 0;
        public override string ToString() => "UniTask(" + Status + ")";

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask mTask;
            public Awaiter(UniTask task) { mTask = task; }
            public bool IsCompleted => mTask.IsCompleted;
            public void GetResult() => mTask.mPromise?.ThrowIfFailed();
            public void OnCompleted(Action continuation)
            {
                if (mTask.mPromise == null) continuation(); else mTask.mPromise.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        // ---- factories ----

        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update) => Yield(timing, default);
        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);

        /// <summary>Completes at the next run of the timing's frame stage; a cancelled token then ends it cancelled.</summary>
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken)
        {
            var p = new UniTaskPromise();
            UniTaskLoop.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested) p.TrySetCanceled(cancellationToken);
                else p.TrySetDone();
                return false;
            });
            return new UniTask(p);
        }

        /// <summary>Completes after the timing's frame stage has run delayFrameCount times.</summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // A zero or negative count completes at the first run of the stage (left 0 becomes -1,
            // which is not above 0), while UniTask throws ArgumentOutOfRangeException for a
            // negative count.
            var p = new UniTaskPromise();
            int left = delayFrameCount;
            UniTaskLoop.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested) { p.TrySetCanceled(cancellationToken); return false; }
                if (--left > 0) return true;
                p.TrySetDone();
                return false;
            });
            return new UniTask(p);
        }

        /// <summary>Checks the predicate once a frame at the timing's stage until it returns true.</summary>
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var p = new UniTaskPromise();
            UniTaskLoop.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested) { p.TrySetCanceled(cancellationToken); return false; }
                bool done;
                try { done = predicate(); }
                catch (Exception e) { p.TrySetException(e); return false; }
                if (done) p.TrySetDone();
                return !done;
            });
            return new UniTask(p);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => WaitUntil(() => !predicate(), timing, cancellationToken);

        /// <summary>Completes when every task has; the first fault or cancellation ends it at once.</summary>
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var p = new UniTaskPromise();
            int left = tasks.Length;
            if (left == 0) return CompletedTask;
            foreach (var task in tasks)
            {
                task.GetAwaiter().OnCompleted(() =>
                {
                    try { task.GetAwaiter().GetResult(); }
                    catch (Exception e) { p.TrySetException(e); return; }
                    if (--left == 0) p.TrySetDone();
                });
            }
            return new UniTask(p);
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder<>))]
    public readonly partial struct UniTask<T> : IEquatable<UniTask<T>>
    {
        readonly UniTaskPromise<T> mPromise;
        readonly T mResult;

        public UniTask(T result) { mPromise = null; mResult = result; }
        internal UniTask(UniTaskPromise<T> promise) { mPromise = promise; mResult = default; }

        public AwaiterStatus Status => mPromise?.status ?? AwaiterStatus.Succeeded;
        public bool IsCompleted => Status != AwaiterStatus.Pending;
        public T Result => GetAwaiter().GetResult();

        public Awaiter GetAwaiter() => new Awaiter(this);

        public bool Equals(UniTask<T> other) =>
            mPromise != null ? ReferenceEquals(mPromise, other.mPromise) : other.mPromise == null && EqualityComparer<T>.Default.Equals(mResult, other.mResult);
        public override bool Equals(object obj) => obj is UniTask<T> t && Equals(t);
        public override int GetHashCode() => mPromise?.GetHashCode() ?? EqualityComparer<T>.Default.GetHashCode(mResult);
        public override string ToString() => "UniTask<" + typeof(T).Name + ">(" + Status + ")";

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> mTask;
            public Awaiter(UniTask<T> task) { mTask = task; }
            public bool IsCompleted => mTask.IsCompleted;
            public T GetResult()
            {
                if (mTask.mPromise == null) return mTask.mResult;
                mTask.mPromise.ThrowIfFailed();
                return mTask.mPromise.result;
            }
            public void OnCompleted(Action continuation)
            {
                if (mTask.mPromise == null) continuation(); else mTask.mPromise.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>Result of a fire-and-forget `async UniTaskVoid` method; its exceptions go to UniTaskScheduler.</summary>
    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskVoidMethodBuilder))]
    public readonly partial struct UniTaskVoid
    {
        public void Forget() { }
    }

    public static partial class UniTaskScheduler
    {
        /// <summary>Log type used for exceptions of forgotten tasks and UniTaskVoid methods.</summary>
        public static LogType UnobservedExceptionWriteLogType = LogType.Exception;

        public static void PublishUnobservedTaskException(Exception ex)
        {
            // OperationCanceledException is always dropped here, while UniTask drops it only while
            // UniTaskScheduler.PropagateOperationCanceledException is false.
            if (ex == null || ex is OperationCanceledException) return;
            switch (UnobservedExceptionWriteLogType)
            {
                case LogType.Log: Debug.Log(ex.ToString()); break;
                case LogType.Warning: Debug.LogWarning(ex.ToString()); break;
                case LogType.Exception: Debug.LogException(ex); break;
                default: Debug.LogError(ex.ToString()); break;
            }
        }
    }

    /// <summary>Per-timing queues of frame actions, run by Host hooks; an action returning true runs again next frame.</summary>
    internal static partial class UniTaskLoop
    {
        static readonly Dictionary<PlayerLoopTiming, List<Func<bool>>> sQueues = new Dictionary<PlayerLoopTiming, List<Func<bool>>>();
        static bool sHooked;

        public static void Add(PlayerLoopTiming timing, Func<bool> action)
        {
            EnsureHooked();
            if (!sQueues.TryGetValue(timing, out var q)) sQueues[timing] = q = new List<Func<bool>>();
            q.Add(action);
        }

        static void EnsureHooked()
        {
            if (sHooked) return;
            sHooked = true;
            Host.AddHook(HostStage.EarlyUpdate, () => Run(PlayerLoopTiming.EarlyUpdate));
            Host.AddHook(HostStage.Update, () => Run(PlayerLoopTiming.Update));
            Host.AddHook(HostStage.LateUpdate, () => Run(PlayerLoopTiming.PreLateUpdate));
            Host.AddHook(HostStage.EndOfFrame, () => Run(PlayerLoopTiming.PostLateUpdate));
            Host.onReset += () => sQueues.Clear();
        }

        static void Run(PlayerLoopTiming timing)
        {
            if (!sQueues.TryGetValue(timing, out var q) || q.Count == 0) return;
            // Actions added while running wait for the next frame.
            var now = q.ToArray();
            q.Clear();
            var keep = new List<Func<bool>>();
            foreach (var a in now)
                if (a()) keep.Add(a);
            if (sQueues.TryGetValue(timing, out var after) && after == q) q.InsertRange(0, keep);
        }
    }
}

namespace UniRx.Async.CompilerServices
{
    /// <summary>Runs a boxed state machine's MoveNext; made once per async call on its first pending await.</summary>
    internal sealed partial class StateMachineRunner<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine stateMachine;
        public readonly Action run;
        public StateMachineRunner() { run = () => stateMachine.MoveNext(); }
    }

    public partial struct AsyncUniTaskMethodBuilder
    {
        UniTaskPromise mPromise;
        Action mMoveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task => mPromise != null ? new UniTask(mPromise) : UniTask.CompletedTask;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() => mPromise?.TrySetDone();
        public void SetException(Exception exception) => (mPromise ??= new UniTaskPromise()).TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(GetMoveNext(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(GetMoveNext(ref stateMachine));

        Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            mPromise ??= new UniTaskPromise();
            if (mMoveNext == null)
            {
                // Set on this builder before the copy, so the boxed state machine carries both.
                var runner = new StateMachineRunner<TStateMachine>();
                mMoveNext = runner.run;
                runner.stateMachine = stateMachine;
            }
            return mMoveNext;
        }
    }

    public partial struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskPromise<T> mPromise;
        Action mMoveNext;
        T mResult;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task => mPromise != null ? new UniTask<T>(mPromise) : new UniTask<T>(mResult);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result)
        {
            if (mPromise == null) mResult = result; else mPromise.TrySetResult(result);
        }
        public void SetException(Exception exception) => (mPromise ??= new UniTaskPromise<T>()).TrySetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(GetMoveNext(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(GetMoveNext(ref stateMachine));

        Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            mPromise ??= new UniTaskPromise<T>();
            if (mMoveNext == null)
            {
                var runner = new StateMachineRunner<TStateMachine>();
                mMoveNext = runner.run;
                runner.stateMachine = stateMachine;
            }
            return mMoveNext;
        }
    }

    public partial struct AsyncUniTaskVoidMethodBuilder
    {
        Action mMoveNext;

        public static AsyncUniTaskVoidMethodBuilder Create() => default;

        public UniTaskVoid Task => default;

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult() { }
        public void SetException(Exception exception) => UniTaskScheduler.PublishUnobservedTaskException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(GetMoveNext(ref stateMachine));

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(GetMoveNext(ref stateMachine));

        Action GetMoveNext<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            if (mMoveNext == null)
            {
                var runner = new StateMachineRunner<TStateMachine>();
                mMoveNext = runner.run;
                runner.stateMachine = stateMachine;
            }
            return mMoveNext;
        }
    }
}
