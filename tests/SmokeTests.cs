using UnityEngine;
using UnityEngine.InputSystem;

public class SmokeTests : WorldTest
{
    [Fact]
    public void GlobalRunsFramesAndReadsSubmit()
    {
        MakeGlobal();
        Frames(2);
        Host.PressKey(Key.Z);
        Host.Step();
        Assert.True(MyInput.gi().GetSubmitDown());
        Assert.DoesNotContain(Host.logs, l => l.type == UnityEngine.LogType.Exception);
    }
}
