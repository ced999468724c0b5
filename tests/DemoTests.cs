/*
 * Checks DemoManager's stack of running demos: start and end listeners fire once when the stack
 * first fills and once when it empties.
 */
using UnityEngine;

public class DemoTests : WorldTest
{
    /// <summary>
    /// A bare demo owner whose context is null; the stack only needs distinct instances.
    /// </summary>
    class Host_ : IUseStartDemo { public Object GetContext() => null; }

    readonly DemoManager mDemo;
    int mStarts, mEnds;

    /// <summary>
    /// Runs before each test, so mStarts and mEnds count only that test's calls.
    /// </summary>
    public DemoTests()
    {
        mDemo = new GameObject("Demo").AddComponent<DemoManager>();
        mDemo.Init();
        mDemo.ListenDemoStart(() => ++mStarts);
        mDemo.ListenDemoEnd(() => ++mEnds);
    }

    [Fact]
    public void StartAndEndCallbacksFireWhenTheStackLeavesAndReachesEmpty()
    {
        var tutorial = new Host_();
        Assert.True(mDemo.StartDemo(tutorial));
        Assert.Equal((1, 0), (mStarts, mEnds));
        Assert.True(mDemo.EndDemo(tutorial));
        Assert.Equal((1, 1), (mStarts, mEnds));
    }

    [Fact]
    public void NestedDemos_OnlyTheTopEnds_CallbacksOnceEach_EndOnEmptyIsTrueAndSilent()
    {
        var outer = new Host_();
        var inner = new Host_();
        Assert.True(mDemo.StartDemo(outer));
        // StartDemo returns true only when it fills an empty stack; pushing inner returns false
        // and fires no second start.
        Assert.False(mDemo.StartDemo(inner));
        // EndDemo only pops the owner at the top; ending outer while inner is on top leaves both.
        Assert.False(mDemo.EndDemo(outer)); // not the top: stays
        Assert.False(mDemo.EndDemo(inner));
        Assert.Equal((1, 0), (mStarts, mEnds));
        Assert.True(mDemo.EndDemo(outer));
        // Ending again on an empty stack still returns true but fires no second end callback.
        Assert.True(mDemo.EndDemo(outer));
        Assert.Equal((1, 1), (mStarts, mEnds));
    }
}
