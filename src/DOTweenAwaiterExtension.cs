/*
 * Adds a Tween extension that wraps the tween, an optional cancellation token and a cancel
 * behaviour (Kill by default) in a DOTweenAwaiter.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using System.Threading;

public static class DOTweenAwaiterExtension
{
    public static DOTweenAwaiter ToAwaiter(
        this Tween tween,
        CancellationToken cancellationToken = default,
        TweenCancelBehaviour behaviour = TweenCancelBehaviour.Kill)
    {
        return new DOTweenAwaiter(tween, cancellationToken, behaviour);
    }
}
