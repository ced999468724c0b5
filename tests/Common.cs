using System;
using System.IO;
using UnityEngine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Every test starts as a new run: an empty world (no objects, time 0), no save file, empty player pools.</summary>
public abstract class WorldTest
{
    protected WorldTest()
    {
        Host.Reset();
        Host.logToConsole = false;
        if (Directory.Exists("save")) Directory.Delete("save", true);
        PoolObj<Se2d>.ClearPool();
        PoolObj<Se3d>.ClearPool();
        PoolObj<BgmSection>.ClearPool();
        Effect.ClearPool();
    }

    /// <summary>The first scene's core as a game sets it up: its global object, TimeManager and input.</summary>
    protected static ExampleGlobal MakeGlobal()
    {
        var go = new GameObject("Global");
        go.AddComponent<TimeManager>();
        var global = go.AddComponent<ExampleGlobal>();
        MyInput.gi().InitInputSystemControls<ExampleInputActions>(ExampleInputActions.cMap);
        return global;
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; ++i) Host.Step();
    }

    protected static void Press(UnityEngine.InputSystem.Key key)
    {
        Host.PressKey(key);
        Host.Step();
        Host.ReleaseKey(key);
        Host.Step();
    }
}
