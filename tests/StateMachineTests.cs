/*
 * Tests the Sm state machine, where a state is a method registered against a user and each Update
 * runs the current state once while the keeper counts steps and time. Set picks the next state at
 * once, SetTask waits for a UniTask, and SetCr waits for a coroutine before switching. A later Set
 * takes over from a pending wait. The counters mA and mB record how many frames states A and B
 * ran.
 */
using System.Collections;
using UniRx.Async;
using UnityEngine;

public class StateMachineTests : WorldTest
{
    /// <summary>A game's state-machine user: updates its states once a frame.</summary>
    class SmUser : SmBehaviour
    {
        void Update() => Sm.Update(this);
    }

    /// <summary>
    /// Frame counters for states A and B.
    /// </summary>
    int mA, mB;
    void A() => mA++;
    void B() => mB++;

    static SmUser MakeUser()
    {
        var go = new GameObject("sm");
        go.AddComponent<SmKeeperObj>();
        var user = go.AddComponent<SmUser>();
        user.InitCache();
        return user;
    }

    [Fact]
    public void Set_SwitchesOnNextUpdateWithFreshStepAndTime()
    {
        MakeGlobal();
        var u = MakeUser();
        // Set changes the reported state at once, but the state does not run until the next
        // Update.
        Sm.Set(u, A);
        Assert.True(Sm.IsState(u, A));
        Assert.Equal(0, mA);
        Host.Step(0.25f);
        Assert.Equal(1, mA);
        Assert.True(Sm.IsFirstStep(u));
        // On a state's first step its time is 0; two more 0.25 s steps give step 2 and time 0.75.
        Assert.True(Sm.IsTime(u, 0f));
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.Equal(2, u.GetSmKeeper().GetStep());
        Assert.Equal(0.75f, Sm.GetTime(u));
        // The last step moved from 0.5 to 0.75, so the instant 0.5 was just crossed, while 0.75 is
        // not yet counted.
        Assert.True(Sm.IsTime(u, 0.5f));
        Assert.False(Sm.IsTime(u, 0.75f));
        Sm.Set(u, B);
        // Set has already replaced A with B, so the any-of check holds before B runs.
        Assert.True(Sm.IsStateAny(u, A, B));
        Host.Step(0.25f);
        // A ran three frames, then B ran once with a fresh step count, and its clock reads 0.25
        // after that first frame.
        Assert.Equal((3, 1), (mA, mB));
        Assert.True(Sm.IsFirstStep(u));
        Assert.Equal(0.25f, Sm.GetTime(u));
    }

    [Fact]
    public void SetTask_WaitsForTheTaskThenSwitchesWithFreshClock()
    {
        MakeGlobal();
        var u = MakeUser();
        bool go = false;
        var task = UniTask.WaitUntil(() => go);
        Sm.SetTask(u, task, A);
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.Equal(0, mA);
        Assert.True(Sm.IsTask(u, task));
        go = true;
        Host.Step(0.25f); // the task ends after this frame's updates
        // Called with no task, IsTask reports whether any wait is still pending.
        Assert.False(Sm.IsTask(u));
        Host.Step(0.25f);
        // The switch happens on the frame after the task ends, so A first runs there with a fresh
        // clock.
        Assert.Equal(1, mA);
        Assert.True(Sm.IsFirstStep(u));
        Assert.Equal(0.25f, Sm.GetTime(u));

        Sm.SetTask(u, UniTask.CompletedTask); // a finished task leaves the state as it is
        Assert.True(Sm.IsState(u, A));
        Sm.SetTask(u, UniTask.CompletedTask, B); // a finished wait switches at once
        Host.Step(0.25f);
        Assert.Equal(1, mB);
    }

    [Fact]
    public void SetCr_WaitsForTheCoroutineThenSwitches()
    {
        MakeGlobal();
        var u = MakeUser();
        // TwoFrames yields twice, so B first runs on the third step.
        Sm.SetCr(u, u.StartCoroutine(TwoFrames()), B);
        Assert.False(Sm.IsState(u, B));
        Host.Step(0.25f);
        Assert.Equal(0, mB);
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.Equal(1, mB);
        Assert.True(Sm.IsState(u, B));

        Sm.SetCr(u, u.StartCoroutine(TwoFrames())); // no follow-up: nothing runs, then the keeper is free
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.Equal(1, mB);
        // A null coroutine counts as already finished, so A runs on the very next step.
        Sm.SetCr(u, null, A);
        Host.Step(0.25f);
        Assert.Equal(1, mA);
    }

    [Fact]
    public void Set_DuringATaskOrCoroutineWait_TakesOverAndTheOldWaitLeavesItRunning()
    {
        MakeGlobal();
        var u = MakeUser();
        bool go = false;
        Sm.SetTask(u, UniTask.WaitUntil(() => go), A);
        // This Set replaces the pending task's follow-up, so A never runs after the task ends and
        // B runs every frame.
        Sm.Set(u, B);
        Host.Step(0.25f);
        Assert.Equal<SmExe>(B, Sm.GetCurrent(u));
        go = true;
        Host.Step(0.25f);
        Host.Step(0.25f);
        Assert.Equal((0, 3), (mA, mB));
        // B's three frames give steps 0, 1 and 2.
        Assert.Equal(2, u.GetSmKeeper().GetStep());

        Sm.SetCr(u, u.StartCoroutine(TwoFrames()), A);
        Sm.Set(u, B);
        for (int i = 0; i < 4; ++i) Host.Step(0.25f);
        // The coroutine case behaves the same way: B runs four more frames, for seven in all, and
        // its step count restarts at this Set, reaching 3.
        Assert.Equal((0, 7), (mA, mB));
        Assert.Equal(3, u.GetSmKeeper().GetStep());
    }

    /// <summary>
    /// A minimal IUseSm that exposes a bare keeper, so the keeper can be driven with UpdateSm and
    /// no GameObject.
    /// </summary>
    class KeeperUser : IUseSm
    {
        public SmKeeper mKeeper;
        public SmKeeper GetSmKeeper() => mKeeper;
    }

    static IEnumerator TwoFrames()
    {
        yield return null;
        yield return null;
    }

    [Fact]
    public void IsIntervalTime_FiresOncePerLapIncludingTimeZero()
    {
        var keeper = new SmKeeper();
        var user = new KeeperUser { mKeeper = keeper };
        int fired = 0;
        for (int i = 0; i < 10; ++i)
        {
            keeper.UpdateSm(0.25f);
            if (Sm.IsIntervalTime(user, 1f)) fired++;
        }
        Assert.Equal(3, fired); // laps at 0, 1 and 2 within 2.5 seconds
        Assert.Equal(0.25f, Sm.GetIntervalTime(user, 1f, 0.25f)); // 2.5 - 2.25
        // 2.5 s elapsed divided by 4 gives 0.625.
        Assert.Equal(0.625f, Sm.CalcRate(user, 4f));
    }
}
