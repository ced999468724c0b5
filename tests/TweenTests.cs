/*
 * Tests DOTween helpers: ToAwaiter, which lets a UniTask await a tween and applies a chosen
 * behaviour when its token is cancelled, and DOTweenCYInstruction wait objects whose keepWaiting
 * follows a tween's progress. MakeTween moves mValue linearly from 0 to 1 and counts completions,
 * and Await sets mDone once the await returns. Host steps advance the tweens between checks.
 */
using System.Threading;
using DG.Tweening;
using UniRx.Async;

public class TweenTests : WorldTest
{
    float mValue;
    int mCompleted;
    bool mDone;

    Tweener MakeTween(float duration = 1f) =>
        DOTween.To(() => mValue, x => mValue = x, 1f, duration).SetEase(Ease.Linear).OnComplete(() => mCompleted++);

    async UniTask Await(Tween tween, CancellationToken token = default, TweenCancelBehaviour behaviour = TweenCancelBehaviour.Kill)
    {
        await tween.ToAwaiter(token, behaviour);
        mDone = true;
    }

    [Fact]
    public void ToAwaiter_AwaitEndsWhenTheTweenCompletes()
    {
        var task = Await(MakeTween(0.5f));
        UnityEngine.Host.Step(0.25f);
        Assert.False(mDone);
        // Linear from 0 to 1 over 0.5 s, so at 0.25 s the value is 0.5.
        Assert.Equal(0.5f, mValue);
        UnityEngine.Host.Step(0.25f);
        Assert.True(mDone);
        Assert.True(task.IsCompleted);
        Assert.Equal((1f, 1), (mValue, mCompleted));
    }

    [Theory]
    [InlineData(TweenCancelBehaviour.Kill, 0.25f, 0, false)]
    [InlineData(TweenCancelBehaviour.KillWithCompleteCallback, 1f, 1, false)]
    [InlineData(TweenCancelBehaviour.Complete, 1f, 1, true)]
    public void ToAwaiter_CancelAppliesTheChosenBehaviour(TweenCancelBehaviour behaviour, float value, int completed, bool active)
    {
        // SetAutoKill(false) keeps the tween alive after it completes, so tween.active tells
        // whether cancelling killed it or only completed it.
        var tween = MakeTween().SetAutoKill(false);
        var cts = new CancellationTokenSource();
        Await(tween, cts.Token, behaviour);
        UnityEngine.Host.Step(0.25f);
        Assert.False(mDone);
        // Cancelling ends the await at once, with no frame step needed.
        cts.Cancel();
        Assert.True(mDone);
        // Kill leaves the value at 0.25 with no callback; KillWithCompleteCallback jumps to 1 and
        // runs OnComplete but kills the tween; Complete finishes it and leaves it active.
        Assert.Equal((value, completed, active), (mValue, mCompleted, tween.active));

        mDone = false; // a token cancelled before the await applies the behaviour at once
        var late = MakeTween().SetAutoKill(false);
        Await(late, cts.Token, behaviour);
        Assert.True(mDone);
        Assert.Equal(active, late.active);
    }

    [Fact]
    public void ToAwaiter_CancelEndsTheAwaitOfAnInfiniteLoopWithComplete()
    {
        var cts = new CancellationTokenSource();
        Await(MakeTween().SetLoops(-1), cts.Token, TweenCancelBehaviour.Complete);
        cts.Cancel();
        Assert.True(mDone);
    }

    [Fact]
    public void CYInstructions_WaitForLoopsPositionCompletionAndKill()
    {
        // Two loops of 1 s each, 2 s in all.
        var tween = MakeTween(1f).SetLoops(2);
        var loops = new DOTweenCYInstruction.WaitForElapsedLoops(tween, 1);
        var position = new DOTweenCYInstruction.WaitForPosition(tween, 1.5f); // position × (loops + 1)
        var completion = new DOTweenCYInstruction.WaitForCompletion(tween);
        var start = new DOTweenCYInstruction.WaitForStart(tween);
        Assert.True(start.keepWaiting);
        UnityEngine.Host.Step(0.75f);
        // At 0.75 s the tween has started, but its first loop is not finished.
        Assert.False(start.keepWaiting);
        Assert.True(loops.keepWaiting);
        UnityEngine.Host.Step(0.5f); // 1.25: one loop done, position 0.25
        Assert.False(loops.keepWaiting);
        Assert.True(position.keepWaiting);
        UnityEngine.Host.Step(0.5f); // 1.75: 0.75 × 2
        Assert.False(position.keepWaiting);
        Assert.True(completion.keepWaiting);
        // At 2.25 s both loops are done, so completion is reached.
        UnityEngine.Host.Step(0.5f);
        Assert.False(completion.keepWaiting);

        var other = MakeTween();
        var kill = new DOTweenCYInstruction.WaitForKill(other);
        UnityEngine.Host.Step(0.25f);
        Assert.True(kill.keepWaiting);
        // Kill ends the wait at once, with no step needed.
        other.Kill();
        Assert.False(kill.keepWaiting);
    }
}
