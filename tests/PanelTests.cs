/*
 * Builds UI prefabs in code, bakes and instantiates them, then checks how KuiComponent panels show
 * and hide: by CanvasGroup alpha, by Animator states, and by position and scale eases. Each test
 * sets values on the prefab copy, spawns it with UiTestScene.Spawn and reads the instance,
 * stepping time with Host.Run or Frames. Panel controls are checked for their show and hide
 * callbacks and for Kui's swap and wait helpers. Kui's alpha helpers are checked for raycast
 * blocking and widget choice. AddGlobalUi assembles the global canvas prefab and audio manager for
 * tests that use GlobalUi.
 */
using System;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

/// <summary>UI prefabs built in code as the editor holds them, then baked and instantiated.</summary>
public static class UiTestScene
{
    public static GameObject Node(string name, Transform parent, params Type[] components) => ExampleScene.Node(name, parent, components);

    public static GameObject Bake(GameObject prefab) => ExampleScene.Bake(prefab);

    /// <summary>
    /// Spawning always bakes first, so components set on the prefab copy carry into the instance
    /// that the tests read.
    /// </summary>
    public static GameObject Spawn(GameObject prefab) => UnityEngine.Object.Instantiate(Bake(prefab));

    /// <summary>A panel that fades its CanvasGroup to hidden alpha 0.</summary>
    public static T Panel<T>(string name, Transform parent, float ease = 0.5f) where T : KuiComponent
    {
        // Hidden alpha 0 with mFirstVisible off makes the panel start hidden and fade between 0
        // and full alpha over mEaseTime seconds.
        var go = Node(name, parent, typeof(CanvasGroup), typeof(T));
        var comp = go.GetComponent<T>();
        comp.mHiddenAlpha = 0f;
        comp.mEaseTime = ease;
        comp.mFirstVisible = false;
        return comp;
    }

    /// <summary>A panel (KuiPanelManager + its control) with buttons named as given, each pressing into the control.</summary>
    public static TControl PanelControl<TControl>(string name, Transform parent, params string[] buttons) where TControl : KuiPanelControl
    {
        // The manager eases in 0.2 s; each button's OnPressCaller sends its presses to the
        // control, and a Text child serves as its label.
        var manager = Panel<KuiPanelManager>(name, parent, 0.2f);
        var control = manager.gameObject.AddComponent<TControl>();
        foreach (var b in buttons)
        {
            var button = Node(b, manager.transform, typeof(Image), typeof(OnPressCaller)).GetComponent<OnPressCaller>();
            button.mpReceiver = control;
            Node("Label", button.transform, typeof(Text));
        }
        return control;
    }

    /// <summary>Registers "Prefab/Ui/Canvas/CanvasGlobal" (NovelPanel, DialogPanel, TransitionPanel, 2dCamera) and the
    /// AudioManager prefab, then adds GlobalUi to the global object. The transition panel holds TTransition.</summary>
    public static GlobalUi AddGlobalUi<TTransition>(GlobalBase global) where TTransition : SceneTransitionBase
    {
        var canvas = Host.NewPrefab("CanvasGlobal");
        Node("NovelPanel", canvas.transform);
        var dialog = PanelControl<DialogPanel>("DialogPanel", canvas.transform, "CloseButton");
        Node("MessageLabel", dialog.transform, typeof(Text));
        // The dialog is stored inactive in the prefab.
        dialog.gameObject.SetActive(false);
        var transition = Node("TransitionPanel", canvas.transform, typeof(CanvasGroup));
        // Only the show-hide transition gets a KuiComponent, hidden from the start with alpha 0.
        if (typeof(TTransition) == typeof(ShowHideTransitionPanel))
        {
            var kui = transition.AddComponent<KuiComponent>();
            kui.mHiddenAlpha = 0f;
            kui.mFirstVisible = false;
        }
        transition.AddComponent<TTransition>();
        // The Back image starts fully transparent black.
        Node("Back", transition.transform, typeof(Image)).GetComponent<Image>().color = new Color(0, 0, 0, 0);
        Node("2dCamera", canvas.transform, typeof(Camera));
        // The canvas is baked and registered at its load path, and the audio manager registered,
        // before GlobalUi is added.
        Host.RegisterAsset("Prefab/Ui/Canvas/CanvasGlobal", Bake(canvas));
        AddAudioManager();
        return global.gameObject.AddComponent<GlobalUi>();
    }

    public static void AddAudioManager() => ExampleScene.RegisterAudioManager();
}

public class PanelTests : WorldTest
{
    [Fact]
    public void ShowTs_EasesAlphaOverEaseTime_ThenVisibleAndStable_HideTsLikewise()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        var panel = UiTestScene.Panel<KuiComponent>("Panel", prefab.transform, 0.5f);
        // The prefab copy was only configured; the variable is now pointed at the spawned
        // instance, which the test drives.
        panel = UiTestScene.Spawn(prefab).GetComponentInChildren<KuiComponent>();
        var group = panel.GetComponent<CanvasGroup>();
        Frames(1);
        Assert.Equal(0f, group.alpha); // mFirstVisible off: hidden pose at Start
        Assert.True(panel.IsHideAndStable());

        // Traced with a 0.5 s ease: at 0.25 s the alpha is midway, between 0.2 and 0.8, and by
        // 0.55 s the show task is done at alpha 1; hiding mirrors this down to 0.
        var show = panel.ShowTs();
        Host.Run(0.25f);
        Assert.True(panel.IsVisible() && panel.IsEasing());
        Assert.InRange(group.alpha, 0.2f, 0.8f);
        Host.Run(0.3f);
        Assert.True(show.IsCompleted);
        Assert.True(panel.IsShowAndStable());
        Assert.Equal(1f, group.alpha);

        var hide = panel.HideTs();
        Host.Run(0.25f);
        Assert.False(hide.IsCompleted);
        Assert.InRange(group.alpha, 0.2f, 0.8f);
        Host.Run(0.3f);
        Assert.True(hide.IsCompleted && panel.IsHideAndStable());
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void ShowAndHideByAnimator_PlayShowAndHideStates_EaseTimeScalesSpeed()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Panel", typeof(Animator), typeof(KuiComponent));
        // Show clip 0.5 s and Hide clip 0.4 s; the play-by-animator flags and clip names are set
        // through Host.SetField.
        prefab.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(
            Host.CreateAnimationClip("Show", 0.5f), Host.CreateAnimationClip("Hide", 0.4f));
        var kui = prefab.GetComponent<KuiComponent>();
        kui.mFirstVisible = false;
        foreach (var (f, v) in new (string, object)[] { ("mIsShowByAnim", true), ("mIsHideByAnim", true), ("mShowClipName", "Show"), ("mHideClipName", "Hide") })
            Host.SetField(kui, f, v);
        kui = UiTestScene.Spawn(prefab).GetComponent<KuiComponent>();
        var anim = kui.GetAnimator();
        Frames(1);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        Assert.Equal(0f, anim.speed); // hidden: Show frozen at its first frame

        var show = kui.ShowTs();
        Host.Run(0.3f);
        Assert.True(kui.IsEasing());
        Host.Run(0.3f);
        Assert.True(show.IsCompleted && kui.IsShowAndStable());

        kui.SetEaseTimeOut(0.2f); // the 0.4 s Hide clip at speed 2
        var hide = kui.HideTs();
        Frames(2);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
        Assert.Equal(2f, anim.speed);
        Host.Run(0.25f);
        Assert.True(hide.IsCompleted && kui.IsHideAndStable());

        kui.Show();
        Host.Run(0.6f);
        var ie = kui.HideIe(); // waits a frame for the Hide state, as HideTs does
        Assert.True(ie.MoveNext());
        Host.Step();
        // The second MoveNext still returns true, so the iterator is not finished in the frame
        // after Hide is asked for.
        Assert.True(ie.MoveNext());
    }

    [Fact]
    public void PositionAndScaleEase_ZeroHideOverrideSnapsAndCancelsShowTween()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        var p = UiTestScene.Panel<KuiComponent>("Panel", prefab.transform, 0.5f);
        // The rest pose is zero position and unit scale, so the hidden pose is x 100 at half
        // scale; an ease-out override of 0 makes hiding instant.
        p.mRelativeHiddenPosition = new Vector3(100, 0, 0);
        p.mRelativeHiddenScale = new Vector3(0.5f, 0.5f, 1);
        p.mEaseTimeOutOverride = 0f;
        var kui = UiTestScene.Spawn(prefab).GetComponentInChildren<KuiComponent>();
        var t = kui.transform;
        Frames(1);
        Assert.Equal((new Vector3(100, 0, 0), new Vector3(0.5f, 0.5f, 1)), (t.localPosition, t.localScale));

        Application.targetFrameRate = 60; // as a game sets it: the zero hide snaps
        kui.Show();
        Host.Run(0.25f);
        // Midway through the 0.5 s show, x lies between 10 and 90.
        Assert.InRange(t.localPosition.x, 10f, 90f);
        // The zero hide sets alpha to 0 at once and cancels the show tween, so half a second later
        // the position sits at the hidden pose instead of resuming the show.
        kui.Hide();
        Assert.Equal(0f, kui.GetComponent<CanvasGroup>().alpha);
        Host.Run(0.5f);
        Assert.Equal(new Vector3(100, 0, 0), t.localPosition);
        Assert.True(kui.IsHideAndStable());

        // A later show still reaches the full rest pose.
        kui.Show();
        Host.Run(0.6f);
        Assert.Equal((Vector3.zero, Vector3.one), (t.localPosition, t.localScale));
    }

    [Fact]
    public void HideThenShowInOneFrame_StaysShown()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        UiTestScene.Panel<KuiComponent>("Panel", prefab.transform, 0.2f);
        var kui = UiTestScene.Spawn(prefab).GetComponentInChildren<KuiComponent>();
        kui.Show();
        Host.Run(0.3f);
        // Hide then Show in the same frame: the later Show wins and alpha ends at 1.
        kui.Hide();
        kui.Show();
        Host.Run(0.3f);
        Assert.Equal(1f, kui.GetComponent<CanvasGroup>().alpha);
    }

    /// <summary>
    /// Counts OnShow and OnHide calls so the swap test can check each ran once.
    /// </summary>
    class CountingControl : KuiPanelControl
    {
        public int mShows, mHides;
        public override void OnShow() => ++mShows;
        public override void OnHide() => ++mHides;
    }

    [Fact]
    public void ShowOnInactivePanel_ActivatesAndEasesFromHidden_HideAndShowPanelRunsInTurn_ShowAndWaitHideDeactivates()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        // A is stored inactive; B is active but hidden, since mFirstVisible is off.
        UiTestScene.PanelControl<CountingControl>("A", prefab.transform).gameObject.SetActive(false);
        UiTestScene.PanelControl<CountingControl>("B", prefab.transform);
        var root = UiTestScene.Spawn(prefab);
        var a = root.transform.Find("A").GetComponent<CountingControl>();
        var b = root.transform.Find("B").GetComponent<CountingControl>();
        Frames(1);

        a.Show(); // the control's Awake inits its manager, which then snaps to hidden and eases in
        Assert.True(a.gameObject.activeSelf);
        Host.Run(0.1f);
        Assert.InRange(a.GetComponent<CanvasGroup>().alpha, 0.1f, 0.9f);
        Host.Run(0.2f);
        Assert.True(a.IsVisibleAndStable() && b.IsHideAndStable());

        // Traced with 0.2 s eases: at 0.15 s a is still hiding and b has not started; by 0.55 s a
        // is hidden and b visible, with one show and one hide on a and one show on b.
        var swap = Kui.HideAndShowPanel(a, b);
        Host.Run(0.15f);
        Assert.False(b.IsVisible()); // b waits for a's hide
        Host.Run(0.4f);
        Assert.True(swap.IsCompleted && a.IsHideAndStable() && b.IsVisibleAndStable());
        Assert.Equal((1, 1, 1), (a.mShows, a.mHides, b.mShows));

        // ShowAndWaitHide completes only once the panel has been hidden from elsewhere, here by
        // a.Hide, and leaves it inactive.
        var wait = Kui.ShowAndWaitHide(a);
        Host.Run(0.3f);
        Assert.True(a.IsVisibleAndStable());
        a.Hide();
        Host.Run(0.3f);
        Assert.True(wait.IsCompleted);
        Assert.False(a.gameObject.activeSelf);
    }

    [Fact]
    public void KuiUiAlpha_FadedCanvasGroupStopsRaycasts_GraphicFirst_NoWidgetLogsAndReadsOne()
    {
        var go = new GameObject("W", typeof(CanvasGroup));
        var group = go.GetComponent<CanvasGroup>();
        // An alpha of 0.005 turns blocksRaycasts off, and 0.5 turns it back on.
        Kui.SetUiAlpha(go, 0.005f);
        Assert.False(group.blocksRaycasts);
        Kui.SetUiAlpha(go, 0.5f);
        Assert.True(group.blocksRaycasts);
        var img = go.AddComponent<Image>();
        // With an Image added, GetAlphaWidget picks the graphic over the CanvasGroup: the image
        // alpha becomes 0.25, the group keeps 0.5 and GetUiAlpha reads 0.25.
        Kui.GetAlphaWidget(go).SetAlpha(0.25f);
        Assert.Equal((0.25f, 0.5f, 0.25f), (img.color.a, group.alpha, Kui.GetUiAlpha(go)));
        // An object with neither panel nor widget reads as alpha 1 and logs an error.
        Assert.Equal(1f, Kui.GetUiAlpha(new GameObject("N")));
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("has no panel or widget"));
    }
}
