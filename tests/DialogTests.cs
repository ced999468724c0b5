/*
 * Spawns dialog and panel prefabs built by UiTestScene and drives them with simulated time,
 * pointers and keys. MakeYesNo registers a localization database and a CSV text asset, loads it
 * through MyLocalize, then spawns a Yes/No panel with a message label. Each dialog call returns a
 * task that the tests poll through IsCompleted. Host.Run(0.3f) is used to let a show or hide ease
 * finish before the next step, since input during the ease is ignored or completion waits on it.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DialogTests : WorldTest
{
    static T Spawn<T>(GameObject prefab) where T : Component => UiTestScene.Spawn(prefab).GetComponentInChildren<T>(true);

    static YesNoDialogPanel MakeYesNo()
    {
        // The database lists one text file, which the registered CSV below supplies; its columns
        // are key, English and Japanese.
        var db = ScriptableObject.CreateInstance<LocalizeFileDb>();
        db.mFilePathes = new List<string> { "MainMessage" };
        Host.RegisterAsset("Localization/LocalizeFileDb", db);
        Host.RegisterText("Localization/Text/MainMessage", "KEY,English,Japanese\nCommon/Yes,Yes,はい\nCommon/No,No,いいえ\n");
        MyLocalize.InitAndLoadAll();
        var prefab = Host.NewPrefab("Root");
        var panel = UiTestScene.PanelControl<YesNoDialogPanel>("YesNo", prefab.transform, "Yes", "No");
        UiTestScene.Node("MessageLabel", panel.transform, typeof(Text));
        return Spawn<YesNoDialogPanel>(prefab);
    }

    static Text Label(Component panel, string path) => panel.transform.Find(path).GetComponent<Text>();

    [Fact]
    public void YesNoDialog_ReturnsButtonPressed_CancelAnswersNo()
    {
        // Japanese is chosen so the default button labels come from the third CSV column.
        MakeGlobal().mSaveData.mLanguage = eLanguage.Japanese;
        var dialog = MakeYesNo();
        Frames(1);

        var ask = dialog.StartDialog("Quit?");
        Assert.Equal(("Quit?", "はい", "いいえ"), (Label(dialog, "MessageLabel").text, Label(dialog, "Yes/Label").text, Label(dialog, "No/Label").text));
        // The cursor is expected to start on Yes.
        Assert.Equal("Yes", dialog.kuiPanelManager.CursorStartButton.name);
        // Lets the show ease finish; the dialog stays open until answered.
        Host.Run(0.3f);
        Assert.False(ask.IsCompleted);
        Host.PointerDown(dialog.transform.Find("Yes").gameObject);
        Frames(1);
        Assert.True(ask.IsCompleted && dialog.IsYes());

        // Explicit labels replace the localized Yes and No texts.
        ask = dialog.StartDialog("Again?", "OK", "Back");
        Assert.Equal("Back", Label(dialog, "No/Label").text);
        // Cancel answers No once the dialog is ready.
        Press(Key.X);
        Frames(1);
        Assert.True(ask.IsCompleted);
        Assert.False(dialog.IsYes());
    }

    [Fact]
    public void YesNoDialog_IgnoresCancelWhileEasing_ContextButtonAnswersNo()
    {
        MakeGlobal();
        var dialog = MakeYesNo();
        Frames(1);
        // A context naming "Pause" as its cancel button; the test expects Escape to answer No with
        // it.
        var ask = dialog.StartDialog(new DialogContext { mCancelButton = "Pause" }, "Go?");
        Press(Key.X); // still easing in
        Host.Run(0.3f);
        Assert.False(ask.IsCompleted);
        Host.PointerDown(dialog.transform.Find("Yes").gameObject);
        Frames(1);
        Assert.True(dialog.IsYes());

        ask = dialog.StartDialog(new DialogContext { mCancelButton = "Pause" }, "Go?");
        Press(Key.Escape);
        Frames(1);
        Assert.True(ask.IsCompleted);
        Assert.False(dialog.IsYes());
    }

    [Fact]
    public void GlobalDialogPanel_ReturnsAfterCloseButtonAndHide_CloseOutsideDialogHides()
    {
        var global = MakeGlobal();
        UiTestScene.AddGlobalUi<NothingTransition>(global);
        var dialog = GlobalUi.gi().GetDialogPanel();
        Assert.True(dialog.gameObject.activeSelf);

        var run = dialog.StartDialogMsgButton("Saved.", "OK");
        Assert.Equal(("Saved.", "OK"), (Label(dialog, "MessageLabel").text, Label(dialog, "CloseButton/Label").text));
        Host.Run(0.3f);
        // The dialog must be fully shown before its close button counts.
        Assert.True(dialog.IsVisibleAndStable());
        var close = dialog.transform.Find("CloseButton").gameObject;
        Host.PointerDown(close);
        Frames(2);
        Assert.False(run.IsCompleted); // waits for the hide ease
        Host.Run(0.3f);
        Assert.True(run.IsCompleted && dialog.IsHideAndStable());
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception);

        // Shown without StartDialog, the close button is expected to simply hide the panel.
        dialog.Show();
        Host.Run(0.3f);
        Host.PointerDown(close);
        Frames(1);
        Assert.False(dialog.IsVisible());
    }

    [Fact]
    public void DummyInterstitial_ReturnsAfterAnyKeyAndHide()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        var ad = UiTestScene.PanelControl<DummyAdPanel>("Ad", prefab.transform);
        // A child panel passed 0.2f; the 0.3 s run after the key press is expected to cover its
        // hide.
        UiTestScene.Panel<KuiComponent>("DummyInterstitial", ad.transform, 0.2f);
        ad = Spawn<DummyAdPanel>(prefab);
        Frames(1);

        // Stays open however long passes until a key is pressed, as the 0.5 s run shows.
        var run = ad.ShowDummyInterstitial();
        Host.Run(0.5f);
        Assert.False(run.IsCompleted);
        Host.PressKey(Key.Space);
        Frames(1);
        Host.ReleaseKey(Key.Space);
        // A key starts the hide, and the task only finishes once the hide ease has run.
        Assert.False(run.IsCompleted);
        Host.Run(0.3f);
        Assert.True(run.IsCompleted);
    }

    [Fact]
    public void OverUiSaving_ShowsIconForOneSecond_IgnoresCallsWhileShowing()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        var over = UiTestScene.PanelControl<OverUiPanel>("OverUi", prefab.transform);
        UiTestScene.Node("SaveIcon", over.transform, typeof(Image)).SetActive(false);
        Spawn<OverUiPanel>(prefab);
        var icon = OverUiPanel.gi().transform.Find("SaveIcon").gameObject;

        OverUiPanel.gi().StartSaving();
        Assert.True(icon.activeSelf);
        Host.Run(0.6f);
        OverUiPanel.gi().StartSaving(); // ignored: does not restart the second
        Host.Run(0.5f);
        Assert.False(icon.activeSelf);
        OverUiPanel.gi().StartSaving();
        // Icon was shown again at 1.1 s; a second later it would hide at 2.1 s.
        Host.Run(0.6f); // an unignored call would have hidden it at 1.6 s
        Assert.True(icon.activeSelf);
    }

    class ExampleYieldPanel : YieldPanel
    {
        public bool mDone;
        /// <summary>
        /// Sets mDone only after StartPanel finishes, which the test expects to happen on the close
        /// button.
        /// </summary>
        public IEnumerator Open() { yield return StartPanel(); mDone = true; }
    }

    [Fact]
    public void YieldPanel_ShowsAndWaitsForCloseButton()
    {
        MakeGlobal();
        var prefab = Host.NewPrefab("Root");
        UiTestScene.PanelControl<ExampleYieldPanel>("Yield", prefab.transform, "CloseButton");
        var panel = Spawn<ExampleYieldPanel>(prefab);
        Frames(1);
        panel.StartCoroutine(panel.Open());
        Host.Run(0.3f);
        Assert.True(panel.IsVisibleAndStable());
        Assert.False(panel.mDone);
        Host.PointerDown(panel.transform.Find("CloseButton").gameObject);
        Frames(2);
        Assert.True(panel.mDone);
    }
}
