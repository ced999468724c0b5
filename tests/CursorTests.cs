/*
 * Builds a cursor-driven menu out of plain GameObjects and drives it with simulated keys and
 * pointers, checking where the cursor goes and which presses reach the panel. MakeMenu assembles
 * everything under an inactive Canvas root and points each button's receiver at a recording
 * CursorMenuPanel. An optional dress callback can add extra children, and Bake then runs every
 * InitCache before activating the tree. Tests read the panel's mPresses and mFocus, or the
 * position of the cursor's Center child, after whole frames have stepped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>The game's panel: receives its buttons' presses; cursor moves use KuiPanelControl's default.</summary>
public class CursorMenuPanel : KuiPanelControl
{
    /// <summary>
    /// Each button press appends the button name with "+" for press and "-" for release, so one
    /// Submit on Bottom records "Bottom+", "Bottom-".
    /// </summary>
    public readonly List<string> mPresses = new List<string>();
    public string mFocus;
    public override void OnPress(GameObject button, bool isPress) => mPresses.Add(button.name + (isPress ? "+" : "-"));
    /// <summary>
    /// Only gaining hover is recorded, so mFocus always holds the most recently focused button's
    /// name.
    /// </summary>
    public override void OnKeyHover(GameObject button, bool hover) { if (hover) mFocus = button.name; }
}

public class CursorTests : WorldTest
{
    /// <summary>
    /// Creates a child at a local position; a path like "Toggle/CheckMark" first looks up "Toggle"
    /// under parent, so that node must already exist.
    /// </summary>
    static GameObject Child(GameObject parent, string path, Vector3 pos, params System.Type[] comps)
    {
        // With no slash, slash is -1, so Substring(0) below keeps the whole path as the name.
        int slash = path.LastIndexOf('/');
        if (slash >= 0) parent = parent.transform.Find(path.Substring(0, slash)).gameObject;
        var go = new GameObject(path.Substring(slash + 1));
        go.transform.SetParent(parent.transform, false);
        foreach (var t in comps) go.AddComponent(t); // asleep under the inactive root until baked
        // Set after SetParent(..., false), so pos is relative to the new parent, not world space.
        go.transform.localPosition = pos;
        return go;
    }

    /// <summary>Bakes as the editor does, then wakes the tree.</summary>
    static void Bake(GameObject root)
    {
        // The true argument reaches components under the still-inactive root, so every cache is
        // filled before any of them wakes.
        foreach (var c in root.GetComponentsInChildren<IUseCacheField>(true)) c.InitCache();
        root.SetActive(true);
    }

    /// <summary>A cursor and one panel of the given buttons ("Close" is its close button), each reporting to the panel.</summary>
    static (PanelCursor cursor, CursorMenuPanel panel, GameObject root) MakeMenu(params (string name, Vector3 pos, System.Type type)[] buttons)
        => MakeMenu(null, buttons);

    /// <summary>
    /// dress runs after buttons are wired but before Bake, so anything it adds is also cached and
    /// woken together with the menu.
    /// </summary>
    static (PanelCursor cursor, CursorMenuPanel panel, GameObject root) MakeMenu(System.Action<GameObject> dress, params (string name, Vector3 pos, System.Type type)[] buttons)
    {
        MakeGlobal();
        ExampleScene.RegisterAudioManager();
        var root = new GameObject("Canvas");
        // Kept inactive so nothing under it wakes while references are still being wired.
        root.SetActive(false);
        var cursor = Child(root, "Cursor", Vector3.zero, typeof(PanelCursor)).GetComponent<PanelCursor>();
        Child(cursor.gameObject, "Center", Vector3.zero);
        var panelGo = Child(root, "Panel", Vector3.zero, typeof(KuiPanelManager), typeof(CursorMenuPanel));
        var manager = panelGo.GetComponent<KuiPanelManager>();
        var panel = panelGo.GetComponent<CursorMenuPanel>();
        var list = new List<OnPressCaller>();
        foreach (var (name, pos, type) in buttons)
        {
            // type must derive from OnPressCaller or this cast throws; every button reports to the
            // panel.
            var b = (OnPressCaller)Child(panelGo, name, pos, type).GetComponent(type);
            b.mpReceiver = panel;
            list.Add(b);
        }
        manager.mPointControlls = list.ToArray();
        // Stays null when no button is named "Close"; the cancel test supplies one.
        manager.mCloseButton = list.Find(b => b.name == "Close");
        manager.mPanelCursor = cursor;
        dress?.Invoke(panelGo);
        Bake(root);
        // Lets the panel show and the cursor settle on its start button before a test acts.
        Frames(10);
        return (cursor, panel, root);
    }

    /// <summary>
    /// Finds a button directly under Panel by name.
    /// </summary>
    static OnPressCaller Button(GameObject root, string name) => root.transform.Find("Panel/" + name).GetComponent<OnPressCaller>();

    [Fact]
    public void PanelCursor_DownMovesToButtonBelow_SubmitPressesIt_CancelGoesToCloseThenPressesIt()
    {
        var (cursor, panel, _) = MakeMenu(
            ("Top", new Vector3(0, 100), typeof(OnPressCaller)),
            ("Bottom", new Vector3(0, 0), typeof(OnPressCaller)),
            ("Close", new Vector3(200, 100), typeof(OnPressCaller)));
        // The cursor starts on the first listed button, so Center sits at Top's (0, 100).
        var widget = cursor.transform.Find("Center");
        Assert.True(widget.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 100), widget.position);

        Press(Key.DownArrow);
        Press(Key.Z);
        Assert.Equal(new[] { "Bottom+", "Bottom-" }, panel.mPresses);

        // The first Cancel only moves the cursor to Close; no press is recorded yet.
        Press(Key.X);
        Assert.Equal(2, panel.mPresses.Count);
        Press(Key.X);
        // The second Cancel presses Close, and only its "+" is expected.
        Assert.Equal(new[] { "Bottom+", "Bottom-", "Close+" }, panel.mPresses);
        Frames(30);
        // The cursor eases toward Close rather than jumping, so 30 frames are allowed to reach
        // within 1 unit of (200, 100).
        Assert.True((widget.position - new Vector3(200, 100)).magnitude < 1f);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Exception || l.type == LogType.Error);
    }

    [Fact]
    public void PanelCursor_ButtonWithoutReceiverMovesByTheDefaultSearch()
    {
        var (_, panel, root) = MakeMenu(
            ("Top", new Vector3(0, 100), typeof(OnPressCaller)),
            ("Bottom", new Vector3(0, 0), typeof(OnPressCaller)));
        // With Top's receiver cleared, Down still has to move focus; Bottom's receiver is the
        // panel, so its hover shows up in mFocus.
        Button(root, "Top").mpReceiver = null;
        Press(Key.DownArrow);
        Assert.Equal("Bottom", panel.mFocus);
    }

    [Fact]
    public void PanelCursor_HeldDirectionMovesAtOnceThenRepeatsOnlyAfterDelay()
    {
        var (_, panel, _) = MakeMenu(
            ("A", new Vector3(0, 400), typeof(OnPressCaller)),
            ("B", new Vector3(0, 300), typeof(OnPressCaller)),
            ("C", new Vector3(0, 200), typeof(OnPressCaller)),
            ("D", new Vector3(0, 100), typeof(OnPressCaller)),
            ("E", new Vector3(0, 0), typeof(OnPressCaller)));
        Assert.Equal("A", panel.mFocus);
        Host.PressKey(Key.DownArrow);
        // At 1/60 s a frame, 20 frames come to about 0.33 s.
        Frames(20); // 0.33 s held: the first frame's move only
        Assert.Equal("B", panel.mFocus);
        Frames(10); // 0.5 s: repeats past 0.35 s, every 0.12 s
        // Repeats land at about 0.35 s (C) and 0.47 s (D); the next, at 0.59 s, is past the 0.5 s
        // held.
        Assert.Equal("D", panel.mFocus);
    }

    [Fact]
    public void PanelCursor_PointingStyleHidesCursorAndIgnoresSubmit_KeypadSnapsItBack()
    {
        var (cursor, panel, _) = MakeMenu(("Only", new Vector3(50, 20), typeof(OnPressCaller)));
        var widget = cursor.transform.Find("Center");
        // In pointing style the cursor's Center is hidden and Submit presses nothing.
        MyInput.gi().SetInputStylePointing();
        Frames(1);
        Assert.False(widget.gameObject.activeSelf);
        Press(Key.Z);
        Assert.Empty(panel.mPresses);

        // Moved away so the keypad switch must visibly snap it back onto the focused button at
        // (50, 20).
        widget.position = new Vector3(-500, -500);
        MyInput.gi().SetInputStyleKeyPad();
        Frames(1);
        Assert.True(widget.gameObject.activeSelf);
        Assert.Equal(new Vector3(50, 20), widget.position);
    }

    [Fact]
    public void PanelCursor_HiddenPanelLeavesCursor_ShownAgainFocusesButtonItLeftOn()
    {
        var (_, panel, _) = MakeMenu(
            ("Top", new Vector3(0, 100), typeof(OnPressCaller)),
            ("Bottom", new Vector3(0, 0), typeof(OnPressCaller)));
        var manager = panel.GetComponent<KuiPanelManager>();
        Press(Key.DownArrow);
        // Hiding while on Bottom; Submit during the hide reaches nothing, and showing again should
        // return focus to Bottom rather than Top.
        manager.Hide();
        Frames(10);
        Press(Key.Z);
        Assert.Empty(panel.mPresses);
        manager.Show();
        Frames(10);
        Press(Key.Z);
        Assert.Equal(new[] { "Bottom+", "Bottom-" }, panel.mPresses);
    }

    [Fact]
    public void Controls_ToggleFlipsOnPress_SliderStepsAndClamps_SelectorMovesAndStopsAtEnds()
    {
        var (_, _, root) = MakeMenu(p =>
        {
            // The "Toggle" node is made by MakeMenu before dress runs, so this path lookup finds
            // it.
            Child(p, "Toggle/CheckMark", Vector3.zero, typeof(Image));
            var slider = Child(p, "Slider/Slider", Vector3.zero, typeof(Slider)).GetComponent<Slider>();
            // Whole numbers from 0 to 2 starting at 1, so two Right presses go 1 to 2 then clamp
            // at 2, and three Left presses go 2, 1, 0, then clamp at 0.
            slider.wholeNumbers = true;
            slider.maxValue = 2f;
            slider.value = 1f;
            Child(p, "Selector/ItemHolder", Vector3.zero);
            var locater = Child(p, "Selector/ItemHolder/Locater", Vector3.zero, typeof(RectTransform));
            // Items sit at x = 0, 100, 200 under the Locater, which the selector shifts to bring
            // the chosen item to the holder.
            for (int i = 0; i < 3; ++i) Child(locater, "Item" + i, new Vector3(100 * i, 0), typeof(RectTransform));
            Child(p, "Selector/ArrowLeft", Vector3.zero, typeof(KuiComponent));
            Child(p, "Selector/ArrowRight", Vector3.zero, typeof(KuiComponent));
        },
            ("Toggle", new Vector3(0, 200), typeof(KuiToggle)),
            ("Slider", new Vector3(0, 100), typeof(KuiSlider)),
            ("Selector", new Vector3(0, 0), typeof(KuiArrowSelector)));
        var toggle = (KuiToggle)Button(root, "Toggle");
        var selector = (KuiArrowSelector)Button(root, "Selector");
        int toggled = 0, selected = 0;
        toggle.mOnValueChanged.AddListener(() => ++toggled);
        selector.mOnValueChanged.AddListener(() => ++selected);

        // Toggle is the first button, so focus starts there and Submit flips it on.
        Press(Key.Z);
        Assert.True(toggle.IsOn);
        Assert.Equal(1, toggled);
        Assert.True(root.transform.Find("Panel/Toggle/CheckMark").gameObject.activeSelf);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Warning); // the default toggle sound "Non" is silent

        Press(Key.DownArrow);
        var slider = ((KuiSlider)Button(root, "Slider")).GetSlider();
        Press(Key.RightArrow);
        Press(Key.RightArrow);
        Assert.Equal(2f, slider.value);
        for (int i = 0; i < 3; ++i) Press(Key.LeftArrow);
        Assert.Equal(0f, slider.value);

        Press(Key.DownArrow);
        // At index 0 the left arrow is hidden.
        Assert.False(root.transform.Find("Panel/Selector/ArrowLeft").GetComponent<KuiComponent>().IsVisible());
        for (int i = 0; i < 3; ++i) Press(Key.RightArrow);
        Frames(10);
        // Three Right presses go 0, 1, 2, then stop at the end; the stopped press fires no change,
        // so the listener count is 2.
        Assert.Equal(2, selector.Index);
        Assert.Equal(2, selected);
        // The slider stays at 0, showing Left and Right went to the selector once the cursor left
        // the slider.
        Assert.Equal(0f, slider.value);
        // Item 2 sits at x = 200, so the Locater moves to -200 to place it at the holder;
        // Frames(10) above gives it time to get there.
        Assert.Equal(-200f, root.transform.Find("Panel/Selector/ItemHolder/Locater").localPosition.x, 3);
        Assert.True(root.transform.Find("Panel/Selector/ArrowLeft").GetComponent<KuiComponent>().IsVisible());
        Assert.False(root.transform.Find("Panel/Selector/ArrowRight").GetComponent<KuiComponent>().IsVisible());
    }

    [Fact]
    public void VirtualDownButton_MovesCursorDown_ShownOnlyWhilePressed()
    {
        var (_, panel, _) = MakeMenu(
            ("Top", new Vector3(0, 100), typeof(OnPressCaller)),
            ("Bottom", new Vector3(0, 0), typeof(OnPressCaller)));
        var padGo = new GameObject("PadDown");
        padGo.SetActive(false);
        Child(padGo, "Back", Vector3.zero, typeof(Image));
        padGo.AddComponent<CanvasGroup>();
        var pad = padGo.AddComponent<VirtualButton>();
        pad.mButtonName = "Down";
        Bake(padGo);
        // Show-at-press with an initial Hide leaves the CanvasGroup alpha at 0 until the button is
        // touched.
        pad.SetIsShowAtPress(true);
        pad.Hide();

        Host.PointerDown(padGo);
        Assert.Equal(1f, padGo.GetComponent<CanvasGroup>().alpha);
        // Held for one frame so the virtual Down is read as input and moves the cursor to Bottom.
        Frames(1);
        Host.PointerUp(padGo);
        Assert.Equal(0f, padGo.GetComponent<CanvasGroup>().alpha);
        // Submit now presses Bottom, which proves the virtual button moved the cursor.
        Press(Key.Z);
        Assert.Equal(new[] { "Bottom+", "Bottom-" }, panel.mPresses);
    }

    [Fact]
    public void VirtualButton_UnreadableSpriteDropsOnlyTheShapeFilter()
    {
        var tex = new Texture2D(4, 4);
        // The second argument makes the texture unreadable, so its pixels cannot be sampled for a
        // shape test.
        tex.Apply(false, true);
        var padGo = new GameObject("Pad", typeof(RectTransform));
        padGo.SetActive(false);
        Child(padGo, "Back", Vector3.zero, typeof(Image)).GetComponent<Image>().sprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero);
        padGo.AddComponent<CanvasGroup>();
        var pad = padGo.AddComponent<VirtualButton>();
        Bake(padGo);
        // Before any frame has run, the raycast at (0, 0) is rejected.
        Assert.False(pad.IsRaycastLocationValid(Vector2.zero, null));
        Frames(1);
        // After one frame the component is expected to still exist and to accept the point, having
        // stopped filtering by sprite shape.
        Assert.True(pad != null && pad.IsRaycastLocationValid(Vector2.zero, null));
    }
}
