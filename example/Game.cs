// The game's part of the example: the classes a game supplies to the framework (its global object, save data,
// novel eventer and generated input actions). The tests use them too.
using System;
using System.Collections;
using System.Collections.Generic;
using CharTween;
using DG.Tweening;
using Soldanex.Core.NovelEngine;
using UniRx.Async;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class ExampleSaveData : SaveDataBase
{
    public int mPlayCount;

    public override void UpgradeVersion()
    {
        mSaveDataVersion = 2;
    }

    public override void Init()
    {
        mAudioSettings = new AudioSettings();
        mSaveDataVersion = 2;
    }
}

public class ExampleGlobal : GlobalBase
{
    [NonSerialized] public ExampleSaveData mSaveData; // made by LoadSaveData, not by the serializer

    public override SaveDataBase SaveDataBase => mSaveData;

    protected override void Awake()
    {
        base.Awake();
        SoldanexSave.InitSavePath();
        SoldanexSave.LoadSaveData(ref mSaveData);
    }
}

/// <summary>What the Input System's code generator makes of the game's input actions: one map, "UI".</summary>
public class ExampleInputActions : IInputActionCollection, IDisposable
{
    public const string cMap = "UI";
    readonly InputActionMap mUi = new InputActionMap(cMap);

    public ExampleInputActions()
    {
        mUi.AddAction("Submit", InputActionType.Button, "<Keyboard>/z", groups: "Keyboard");
        mUi.AddAction("Cancel", InputActionType.Button, "<Keyboard>/x", groups: "Keyboard");
        mUi.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape", groups: "Keyboard");
        mUi.AddAction("Horizontal", InputActionType.Value).AddCompositeBinding("1DAxis")
            .With("Negative", "<Keyboard>/leftArrow", "Keyboard").With("Positive", "<Keyboard>/rightArrow", "Keyboard");
        mUi.AddAction("Vertical", InputActionType.Value).AddCompositeBinding("1DAxis")
            .With("Negative", "<Keyboard>/downArrow", "Keyboard").With("Positive", "<Keyboard>/upArrow", "Keyboard");
    }

    public IEnumerator<InputAction> GetEnumerator() => mUi.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Enable() => mUi.Enable();
    public void Disable() => mUi.Disable();
    public void Dispose() => mUi.Dispose();
}

/// <summary>The game's side of novel scripts: its own commands and the end of a script.</summary>
public class ExampleNovelEventer : NovelEventerBase
{
    public readonly List<string> mShown = new List<string>();
    public bool mIsEnded;

    public override Dictionary<string, NovelEventCallback> GetCallbacks()
    {
        return new Dictionary<string, NovelEventCallback>
        {
            { "show", Show },
        };
    }

    async UniTask Show(Dictionary<string, string> attr)
    {
        mShown.Add(attr["name"]);
        await UniTask.Yield();
    }

    public override UniTask OnEndOrSuspend()
    {
        mIsEnded = true;
        return UniTask.CompletedTask;
    }

    public override Transform GetNovelObj(string obj_str)
    {
        return transform.Find(obj_str);
    }
}

/// <summary>The game's letter effect: &lt;wave r=...&gt;text&lt;/wave&gt; in a message moves each letter round a circle.</summary>
public class WaveTagHandler : ASoldanexNovelCharTweenTagHandler
{
    float mRadius;
    public override string TagName => "wave";
    protected override void ResetToDefault() => mRadius = 1f;
    protected override void ParseAttribute(string key, string value) { if (key == "r") mRadius = float.Parse(value); }
    protected override Tween ApplyToChar(CharTweener tweener, int charIndex, float timeAfterRefresh)
        => tweener.DOMoveCircle(charIndex, mRadius, 0.5f).SetLoops(-1, LoopType.Restart);
}
