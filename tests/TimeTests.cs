/*
 * Tests the time helpers over frames driven by Host.Step: Task helpers built on UniTask, the
 * TimeManager's play speed, interval checks and pause state, and the coroutine helpers SoldanexCr
 * and MyCoroutine. Most tests step 0.25 s at a time, so the expected values are multiples of a
 * quarter second. The last test also steps a MyCoroutineHost by hand to trace how nested
 * coroutines interleave.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class TimeTests : WorldTest
{
    [Fact]
    public void ForNrm_CallsWithRisingValuesAndOneAtEnd()
    {
        MakeGlobal();
        var got = new List<float>();
        // Over 1 s with 0.25 s frames, ForNrm reports 0 at the start and then 0.25 more each
        // frame, finishing on the frame where it reports 1.
        var task = Task.ForNrm(1f, v => got.Add(v));
        for (int i = 0; i < 3; ++i) Host.Step(0.25f);
        Assert.False(task.IsCompleted);
        Host.Step(0.25f);
        Assert.True(task.IsCompleted);
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, got);
    }

    [Fact]
    public void TimeManager_GamePlaySpeedScalesGameTimeAndPauseStopsLoopingAudio()
    {
        MakeGlobal();
        var tm = TimeManager.gi();
        // Speed 2 turns each 0.25 s frame into 0.5 s of game time, so two steps reach a game time
        // of 1.
        tm.SetGamePlaySpeed(2f);
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.Equal(2f, tm.GetTimeSpeed());
        Assert.Equal(0.5f, tm.GetDeltaTime());
        Assert.Equal(1f, tm.GetTime());
        Assert.True(tm.IsIntervalTime(0.75f)); // 0.75 lies in [0.5, 1.0)
        Assert.False(tm.IsIntervalTime(0.75f, 0.5f));
        // At speed 200 the engine's timeScale stops at 100, while the manager still reports the
        // requested 200.
        tm.SetGamePlaySpeed(200f);
        Host.Step(0.25f);
        Assert.Equal(100f, Time.timeScale);
        Assert.Equal(200f, tm.GetTimeSpeed());

        var src = new GameObject("bgm").AddComponent<AudioSource>();
        src.clip = Host.CreateAudioClip("loop", 10f);
        src.loop = true;
        src.Play();
        // eAllStop stops the looping source; setting the same state again returns false, and
        // eAllActive starts the source playing again.
        Assert.True(tm.SetPauseState(ePauseState.eAllStop));
        Assert.False(src.isPlaying);
        Assert.False(tm.SetPauseState(ePauseState.eAllStop));
        Assert.True(tm.SetPauseState(ePauseState.eAllActive));
        Assert.True(src.isPlaying);
    }

    [Fact]
    public void IsChangePauseState_HoldsForTheFrameAfterAChangeOnly()
    {
        MakeGlobal();
        var tm = TimeManager.gi();
        tm.SetPauseState(ePauseState.eAllStop);
        // The change flag is set on the frame after the change and is cleared one frame later.
        Host.Step();
        Assert.True(tm.IsChangePauseState());
        Host.Step();
        Assert.False(tm.IsChangePauseState());
    }

    [Fact]
    public void WaitWithTimeout_ReturnsAtItsTimeWithWarningOrWhenTheTaskEnds()
    {
        MakeGlobal();
        // This task never ends, so the 0.5 s timeout completes on the second step and logs one
        // warning that starts with "Timeout 0.5sec".
        var wait = Task.WaitWithTimeout(UniTask.WaitUntil(() => false), 0.5f);
        Host.Step(0.25f);
        Assert.False(wait.IsCompleted);
        Host.Step(0.25f);
        Assert.True(wait.IsCompleted);
        Assert.Single(Host.logs, l => l.type == LogType.Warning && l.message.StartsWith("Timeout 0.5sec"));

        bool go = false;
        var early = Task.WaitWithTimeout(UniTask.WaitUntil(() => go), 10f);
        Host.Step(0.25f);
        Assert.False(early.IsCompleted);
        go = true;
        Host.Step(0.25f);
        Assert.True(early.IsCompleted);
        // The task ended before its timeout, so no second warning was added.
        Assert.Single(Host.logs, l => l.type == LogType.Warning);
    }

    [Fact]
    public void DelayDoWaitAllAndToCr_EndWithTheirTimedTasks()
    {
        MakeGlobal();
        bool done = false;
        // The callback fires at 0.5 s, WaitAll ends with the longer 0.75 s wait, and the coroutine
        // waiting on ToCr resumes one step after that.
        Task.DelayDo(0.5f, () => done = true);
        var all = Task.WaitAll(SoldanexTime.Wait(0.75f), SoldanexTime.Wait(0.25f));
        var cr = Task.ToCr(all);
        bool crDone = false;
        SoldanexCr.GetExecutor().StartCoroutine(WaitCr(cr, () => crDone = true));
        Host.Step(0.25f);
        Assert.False(done);
        Host.Step(0.25f);
        Assert.True(done);
        Assert.False(all.IsCompleted);
        Host.Step(0.25f);
        Assert.True(all.IsCompleted);
        Host.Step(0.25f);
        Assert.True(crDone);
    }

    static IEnumerator WaitCr(Coroutine cr, System.Action then)
    {
        yield return cr;
        then();
    }

    [Fact]
    public void SoldanexCrAndMyCoroutine_StepAsCoded()
    {
        MakeGlobal();
        var got = new List<(float, float)>();
        // For passes the elapsed time and the total each frame, from 0 up to 0.5.
        SoldanexCr.For(SoldanexCr.GetExecutor(), 0.5f, (t, max) => got.Add((t, max)));
        bool cond = false;
        var waitTrue = SoldanexCr.WaitTrue(SoldanexCr.GetExecutor(), () => cond);
        bool allDone = false;
        SoldanexCr.GetExecutor().StartCoroutine(WaitAllThen(waitTrue, () => allDone = true));
        for (int i = 0; i < 3; ++i) Host.Step(0.25f);
        Assert.Equal(new[] { (0f, 0.5f), (0.25f, 0.5f), (0.5f, 0.5f) }, got);
        Assert.False(allDone);
        cond = true;
        // After cond turns true, two more steps pass before the coroutine waiting on WaitAll
        // resumes.
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.True(allDone);

        var log = new List<string>();
        // This host is advanced by calling MoveNext by hand, not by frames.
        var host = new MyCoroutineHost();
        var co = host.StartCoroutine(Parent(host, log));
        var steps = new List<bool>();
        for (int i = 0; i < 5; ++i) steps.Add(co.MoveNext());
        // The child's log lines land between the parent's two, and the fifth MoveNext, after p2 is
        // logged, returns false.
        Assert.Equal(new[] { true, true, true, true, false }, steps);
        Assert.Equal(new[] { "p1", "c1", "c2", "c3", "p2" }, log);
        // An int yield is not supported: MoveNext still returns true and an error containing
        // "unsupported" is logged.
        Assert.True(new MyCoroutine(Odd(), host).MoveNext());
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("unsupported"));
    }

    static IEnumerator WaitAllThen(Coroutine c, System.Action then)
    {
        yield return SoldanexCr.WaitAll(c);
        then();
    }

    static IEnumerator Parent(MyCoroutineHost host, List<string> log)
    {
        log.Add("p1");
        yield return null;
        yield return host.StartCoroutine(Child(log));
        log.Add("p2");
    }

    static IEnumerator Child(List<string> log)
    {
        log.Add("c1");
        yield return null;
        log.Add("c2");
        yield return new WaitForEndOfFrame();
        log.Add("c3");
    }

    static IEnumerator Odd()
    {
        yield return 5;
    }
}
