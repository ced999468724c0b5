using System;
using System.Runtime.CompilerServices;
using System.Threading;
using DG.Tweening;

/// <summary>
/// Awaitable for a tween: completes when the tween completes or is killed. When the token is
/// cancelled, the chosen TweenCancelBehaviour is applied to the tween and the await ends
/// normally (no exception).
/// </summary>
public class DOTweenAwaiter : INotifyCompletion
{
    readonly Tween mTween;
    readonly CancellationToken mCancellationToken;
    readonly TweenCancelBehaviour mBehaviour;

    public DOTweenAwaiter(Tween tween, CancellationToken cancellationToken, TweenCancelBehaviour behaviour)
    {
        mTween = tween;
        mCancellationToken = cancellationToken;
        mBehaviour = behaviour;
    }

    public DOTweenAwaiter GetAwaiter() => this;

    public bool IsCompleted
    {
        get
        {
            if (IsEnd())
            {
                return true;
            }
            // Already cancelled: apply the behaviour now instead of waiting.
            if (mCancellationToken.IsCancellationRequested)
            {
                ApplyCancelBehaviour();
                return IsEnd();
            }
            return false;
        }
    }

    bool IsEnd() => mTween == null || !mTween.active || mTween.IsComplete();

    public void OnCompleted(Action continuation)
    {
        bool is_done = false;
        var registration = default(CancellationTokenRegistration);
        TweenCallback on_end = () =>
        {
            if (is_done) return;
            is_done = true;
            registration.Dispose();
            continuation();
        };
        // Chained after the tween's own callbacks; complete and kill both end the wait once.
        mTween.onComplete += on_end;
        mTween.onKill += on_end;
        if (mCancellationToken.CanBeCanceled)
        {
            registration = mCancellationToken.Register(() => { ApplyCancelBehaviour(); on_end(); });
        }
    }

    public void GetResult()
    {
    }

    void ApplyCancelBehaviour()
    {
        switch (mBehaviour)
        {
            case TweenCancelBehaviour.Kill:
                mTween.Kill(false);
                break;
            case TweenCancelBehaviour.KillWithCompleteCallback:
                mTween.Kill(true);
                break;
            case TweenCancelBehaviour.Complete:
                mTween.Complete();
                break;
        }
    }
}
