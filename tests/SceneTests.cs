/*
 * Drives scene switches through the global object's loading methods and checks the transition
 * panel between chunks of host time. MakeGame keeps the global alive, adds the global UI with the
 * chosen transition, registers two scenes, loads "Title" and waits one frame, so every test starts
 * in Title. Each test then advances time, reads the active scene, the panel alpha and the loading
 * flags, and so pins the order: ease in, switch while the screen is covered, ease out, completion.
 * Custom wipe times, activation gates and ease-out gates are checked against that order.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneTests : WorldTest
{
    /// <summary>
    /// Empty marker type, used only to check that init info passed to a load comes back as the same
    /// instance.
    /// </summary>
    class StageInfo : ISceneInitInfo { }

    /// <summary>The kept core (global object with GlobalUi) and two scenes, "Title" first, each with one marker object.</summary>
    static ExampleGlobal MakeGame<TTransition>() where TTransition : SceneTransitionBase
    {
        var global = MakeGlobal();
        // Keeps the global and its UI alive across the scene switches the tests make.
        Object.DontDestroyOnLoad(global.gameObject);
        UiTestScene.AddGlobalUi<TTransition>(global);
        Host.RegisterAsset("Table/EffectTable", ScriptableObject.CreateInstance<EffectTable>());
        Host.RegisterScene("Title", () => new GameObject("TitleObj"));
        Host.RegisterScene("Stage", () => new GameObject("StageObj"));
        Host.LoadScene("Title");
        // One frame lets the Title load finish, so the active scene is Title when the test begins.
        Frames(1);
        return global;
    }

    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void MyLoadLevelTs_DefaultFade_EasesIn_SwitchesScene_EasesOut()
    {
        var global = MakeGame<FadeTransitionPanel>();
        var back = GlobalUi.gi().GetCanvasRoot().Find("TransitionPanel/Back").GetComponent<Image>();
        var info = new StageInfo();
        float alphaAtSwitch = -1;
        // Re-registering Stage records the panel alpha when the new scene is built, which shows
        // whether the switch waited for full cover.
        Host.RegisterScene("Stage", () => { alphaAtSwitch = back.color.a; new GameObject("StageObj"); });

        // With a 0.5 s ease in, 0.25 s is about halfway through the fade, hence the 0.3 to 0.7
        // range checked below.
        var load = global.MyLoadLevelTs("Stage", info, null, 0.5f, 0.5f);
        Assert.True(global.IsLoadingLevel());
        Assert.Equal("Title", global.GetPreLevel());
        Host.Run(0.25f);
        Assert.InRange(back.color.a, 0.3f, 0.7f);
        Assert.Equal("Title", Scene); // loaded in the background, held until the screen is covered
        // At 0.55 s in total the 0.5 s ease in is over, so the held scene has been activated.
        Host.Run(0.3f);
        Assert.Equal("Stage", Scene);
        Assert.Equal(1f, alphaAtSwitch);
        Assert.Null(GameObject.Find("TitleObj"));
        Assert.NotNull(GameObject.Find("StageObj"));
        Assert.False(global.IsLoadingLevel());
        Assert.True(global.IsLevelStartEasing());
        Assert.Same(info, global.TryGetSceneInitInfo<StageInfo>());

        // Another 0.55 s covers the 0.5 s ease out; after it the alpha is 0 and the panel's parent
        // is deactivated.
        Host.Run(0.55f);
        Assert.True(load.IsCompleted);
        Assert.False(global.IsLevelStartEasing());
        Assert.Equal(0f, back.color.a);
        Assert.False(back.transform.parent.gameObject.activeSelf);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception || l.type == LogType.Error);
    }

    /// <summary>A game's transition: NothingTransition's waits, with a load bar and a gate on the ease out.</summary>
    class GatedTransition : NothingTransition
    {
        /// <summary>
        /// -1 means no load progress has been reported yet.
        /// </summary>
        public float mProgress = -1;
        public bool mEnded, mReady;
        public override void OnLoadProgress(float progress) => mProgress = progress;
        public override void OnLoadEnd() => mEnded = true;
        public override bool IsEaseOutReady() => mReady;
    }

    [Fact]
    public void MyLoadLevel_SecondLoadDropped_ActivationWaitsForTask_EaseOutWaitsForReady()
    {
        var global = MakeGame<GatedTransition>();
        var gate = (GatedTransition)GlobalUi.gi().GetDefaultTransition();
        bool allow = false;
        // The wait task holds scene activation until allow is set; both wipes take 0.2 s.
        var option = new MyLoadLevelOption { mSceneActivateWaitTask = UniTask.WaitUntil(() => allow), mWipeInTime = 0.2f, mWipeOutTime = 0.2f };
        global.MyLoadLevel("Stage", option);
        // This second call arrives while the first load is running, so it is dropped with a
        // warning naming IsLoadingLevel, and the scene later becomes Stage.
        global.MyLoadLevel("Title");
        Assert.Contains(Host.logs, l => l.type == LogType.Warning && l.message.Contains("IsLoadingLevel"));

        Host.Run(0.6f);
        // After 0.6 s the ease in is done and progress has reached 0.9, but activation still waits
        // for the task, so the scene stays Title and OnLoadEnd has not run.
        Assert.Equal(("Title", 0.9f, false), (Scene, gate.mProgress, gate.mEnded)); // held at 0.9
        allow = true;
        Host.Run(0.1f);
        Assert.Equal(("Stage", "Title", true), (Scene, global.GetPreLevel(), gate.mEnded));
        // The option carried no init info, so none is available after the switch.
        Assert.Null(global.TryGetSceneInitInfo());
        Host.Run(0.3f);
        // Loading still counts as in progress because IsEaseOutReady returns false, which holds
        // the ease out.
        Assert.True(global.IsLoadingLevel());
        gate.mReady = true;
        // Once the gate opens, the ease out starts within two frames: loading ends and the
        // level-start easing flag is set until the 0.2 s ease out finishes.
        Frames(2);
        Assert.False(global.IsLoadingLevel());
        Assert.True(global.IsLevelStartEasing());
        Host.Run(0.25f);
        Assert.False(global.IsLevelStartEasing());
    }

    [Fact]
    public void ShowHideTransition_ShowsForLoad_KeepTimeHoldsEaseOut_HidesAndDeactivates_RestoresEaseTime()
    {
        var global = MakeGame<ShowHideTransitionPanel>();
        var panel = GlobalUi.gi().GetCanvasRoot().Find("TransitionPanel");
        var transition = (ShowHideTransitionPanel)GlobalUi.gi().GetDefaultTransition();
        var group = panel.GetComponent<CanvasGroup>();
        float alphaAtSwitch = -1;
        Host.RegisterScene("Stage", () => alphaAtSwitch = group.alpha);

        // 0.3 s ease in, then 0.5 s kept shown from full cover before the ease out begins.
        var load = global.MyLoadLevelTs("Stage", wipe_in_time: 0.3f, wipe_keep_time: 0.5f);
        Host.Run(0.15f);
        Assert.True(panel.gameObject.activeSelf);
        Assert.InRange(group.alpha, 0.1f, 0.9f);
        Host.Run(0.6f); // the rest of the ease in, the switch; kept shown 0.5 s from covered
        Assert.Equal((1f, 1f), (alphaAtSwitch, group.alpha));
        Assert.False(load.IsCompleted);
        Host.Run(0.2f); // ease out at the component's own 0.08 s
        Assert.True(load.IsCompleted);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(0f, group.alpha);

        global.ReloadCurrentScene(); // the custom 0.3 s was reset: back to the component's 0.08 s
        // 0.12 s is longer than the component's 0.08 s ease in, so the panel is fully shown.
        Host.Run(0.12f);
        Assert.Equal(1f, group.alpha);
        // The reload records the scene it left, Stage, as the previous level.
        Assert.Equal("Stage", global.GetPreLevel());
    }
}
