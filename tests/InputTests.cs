/*
 * Drives MyInput and SoldanexInputSystem through simulated keyboard, mouse, touch, UI pointer and
 * gamepad events. Each Host.Step is one frame, so "down" and "up" queries hold for exactly the
 * frame after the event that caused them. Ready builds the global and lets one frame run before
 * taking MyInput.gi(). MakeSystem builds a standalone system from ExampleInputActions, calling
 * Initialize before Enable. Rebinding results are read back through each binding's effectivePath
 * and through the OnRebinded and OnRebindReset events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soldanex.Controller.InputSystem;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputTests : WorldTest
{
    static MyInput Ready()
    {
        MakeGlobal();
        Frames(1);
        return MyInput.gi();
    }

    static SoldanexInputSystem MakeSystem()
    {
        var sys = SoldanexInputSystem.Create<ExampleInputActions>();
        // Initialize comes before Enable, so the actions exist before they are switched on.
        sys.Initialize();
        sys.Enable();
        return sys;
    }

    // ---- Input ----

    [Fact]
    public void GetIntMove_HoldingRightStepsOnceThenAtPacedCounts()
    {
        var input = Ready();
        Host.PressKey(Key.RightArrow);
        var steps = new List<int>();
        // One press is read per frame, 16 frames in all, recording the frames where the horizontal
        // step is 1.
        for (int f = 1; f <= 16; ++f)
        {
            Host.Step();
            if (input.GetIntMove().x == 1) steps.Add(f);
        }
        // Holding right steps on frame 1, next on frame 12 after a long delay, and then on frame
        // 16, four frames later.
        Assert.Equal(new[] { 1, 12, 16 }, steps);
        Host.ReleaseKey(Key.RightArrow);
        Host.PressKey(Key.UpArrow);
        Host.Step();
        // Releasing right resets the horizontal repeat count to 0. Pressing up then gives a move
        // of (0,1) in x and z, because the vertical axis maps to z.
        Assert.Equal(0, input.GetHorizontalInputCount());
        var move = input.GetIntMove();
        Assert.Equal((0, 1), (move.x, move.z));
    }

    [Fact]
    public void GetIntMove_HeldLeftPadStepsTheCursor()
    {
        var input = Ready();
        input.SetVirtualButtonDown("Left");
        Host.Step();
        // A held virtual "Left" button steps the cursor the same way the arrow key does.
        Assert.Equal(-1, input.GetIntMove().x);
    }

    [Fact]
    public void VirtualButton_DownOneFrameUpOneFrame_DirectionsAddToAxesClamped()
    {
        var input = Ready();
        input.SetVirtualButtonDown("Submit");
        // A virtual down is visible in the same frame without a Step, and it clears after one
        // frame. Virtual up behaves the same.
        Assert.True(input.GetButtonDown("Submit"));
        Host.Step();
        Assert.False(input.GetButtonDown("Submit"));
        input.SetVirtualButtonUp("Submit");
        Assert.True(input.GetButtonUp("Submit"));
        Host.Step();
        Assert.False(input.GetButtonUp("Submit"));

        input.SetVirtualButtonDown("Up");
        Assert.Equal(1f, input.GetVerticalRaw());
        Host.PressKey(Key.UpArrow);
        Host.Step();
        // The virtual Up and the real Up key together still read 1, so the sum is clamped.
        Assert.Equal(1f, input.GetVerticalRaw());
        Host.PressKey(Key.DownArrow);
        Host.ReleaseKey(Key.UpArrow);
        Host.Step();
        // The virtual Up (+1) plus the real Down key (-1) cancel out to 0.
        Assert.Equal(0f, input.GetVerticalRaw());
    }

    [Fact]
    public void MouseDrag_FlicksOnlyWhenTheLastFrameMovesFast()
    {
        var input = Ready();
        Host.MoveMouse(new Vector2(500, 500));
        Host.Step();
        Host.PressMouseButton();
        Host.Step();
        // The press shows only after a Step, and IsTouchDown holds for that one frame while
        // IsTouch stays true.
        Assert.True(input.IsTouchDown() && input.IsTouch());
        Host.Step();
        Assert.False(input.IsTouchDown());
        // In a 1080 px tall screen, 100 px is about 0.093 of the height.
        Host.MoveMouse(new Vector2(500, 400)); // 100 px of 1080 in the last frame
        Host.Step();
        Host.ReleaseMouseButton();
        Host.Step();
        // On the release frame, the touch is up, a downward flick is seen because screen y fell,
        // and the up position is the last pointer position.
        Assert.True(input.IsTouchUp());
        Assert.True(input.IsFlickDetected(eDirection.Down));
        Assert.Equal(new Vector2(500, 400), input.GetTouchPositionOnUp());
        Host.Step();
        // One frame later, the release and the flick are both gone.
        Assert.False(input.IsTouchUp() || input.IsFlickDetected());

        // a drag that stops before lifting is no flick
        Host.PressMouseButton();
        Host.Step();
        Host.MoveMouse(new Vector2(800, 400));
        Host.Step();
        // This extra still frame makes the last movement before release zero, so the 300 px drag
        // does not count as a flick.
        Host.Step();
        Host.ReleaseMouseButton();
        Host.Step();
        Assert.True(input.IsTouchUp());
        Assert.False(input.IsFlickDetected());
    }

    [Fact]
    public void FingerSwipeAndLift_Flicks()
    {
        var input = Ready();
        Host.TouchBegin(0, new Vector2(500, 500));
        Host.Step();
        Host.TouchMove(0, new Vector2(500, 400));
        // The move and the lift happen in the same frame and are followed by two steps, yet the
        // flick is still reported.
        Host.TouchEnd(0);
        Host.Step();
        Host.Step();
        Assert.True(input.IsTouchUp() && input.IsFlickDetected(eDirection.Down));
    }

    class TouchUser : IUseTouch
    {
        /// <summary>
        /// The keeper records which finger id, or the mouse id, the user is bound to.
        /// </summary>
        public readonly TouchKeeper mKeeper = new TouchKeeper();
        public TouchKeeper GetTouchKeeper() => mKeeper;
    }

    [Fact]
    public void StartTouch_BindsTheFingerBeganThisFrameOrTheMouse_DropsUserAtRelease()
    {
        var input = Ready();
        Host.TouchBegin(0, new Vector2(100, 100));
        Host.Step();
        Host.TouchBegin(1, new Vector2(400, 300));
        Host.Step();
        var finger = new TouchUser();
        // Finger 0 began two frames ago and finger 1 began in the last frame, so StartTouch binds
        // finger 1.
        input.StartTouch(finger);
        Assert.Equal(1, finger.mKeeper.GetFingerId());
        Host.TouchMove(1, new Vector2(400, 408));
        Host.Step();
        Assert.Equal(new Vector2(400, 408), input.GetTouchPosition(finger));
        Assert.Equal(new Vector2(0, 0.1f), input.GetTouchMoveNormalized(finger));
        Host.TouchEnd(1);
        Host.Step();
        // Once its finger lifts, the user is no longer started.
        Assert.False(input.IsTouchStarted(finger));

        Host.TouchEnd(0);
        Host.PressMouseButton();
        Host.Step();
        var mouse = new TouchUser();
        // No finger began this frame, so StartTouch binds the mouse id instead.
        input.StartTouch(mouse);
        Assert.Equal(MyInput.cTouchIdMouse, mouse.mKeeper.GetFingerId());
        Host.Step();
        Assert.True(input.IsTouchStarted(mouse));
        Host.ReleaseMouseButton();
        Host.Step();
        Assert.False(input.IsTouchStarted(mouse));
        // The whole sequence, including the mouse release, must not log any error.
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Error);
    }

    [Fact]
    public void Pinch_FingerSpreadRatioAndMouseScrollSetTheRate()
    {
        var input = Ready();
        Host.ScrollMouse(new Vector2(0, 2));
        Host.Step();
        Assert.True(input.IsTwoTouch());
        // A mouse scroll of 2 counts as a two-touch gesture with a pinch rate of 1.14.
        Assert.Equal(1.14f, input.GetPinchRate(), 4);

        Host.TouchBegin(0, new Vector2(100, 100));
        Host.TouchBegin(1, new Vector2(200, 100));
        Host.Step();
        Assert.True(input.IsTouchDown() && input.IsTwoTouch());
        Host.TouchMove(1, new Vector2(300, 100));
        Host.Step();
        // The fingers start 100 px apart and end 200 px apart, so the rate is 200 / 100 = 2.
        Assert.Equal(2f, input.GetPinchRate(), 4);
        // The center moves from x 150 to x 200, which is 50 px, and pan is scaled by the screen
        // height: 50 / 1080.
        Assert.Equal(50f / 1080f, input.GetPanMoveNormalized().x, 5);
        // The pinch center is the midpoint of (100,100) and (300,100), divided by 1080.
        Assert.Equal(new Vector2(200, 100) / 1080f, input.GetPinchCenter());
    }

    [Fact]
    public void PanMove_ReadsZeroOnTheFirstFrameOfANewGesture()
    {
        var input = Ready();
        Host.TouchBegin(0, new Vector2(100, 100));
        Host.TouchBegin(1, new Vector2(200, 100));
        Host.Step();
        Host.TouchMove(1, new Vector2(300, 100));
        Host.TouchEnd(0);
        Host.TouchEnd(1);
        Frames(2);
        Host.ScrollMouse(new Vector2(0, 1));
        Host.Step();
        // The new scroll gesture reads zero pan on its first frame, so the jump from the old
        // two-finger center is not taken as movement.
        Assert.Equal(Vector2.zero, input.GetPanMoveNormalized());
    }

    [Fact]
    public void VirtualStick_DragFeedsAxesClampedToRadiusWithDeadZone()
    {
        var input = Ready();
        var bg = new GameObject("Bg", typeof(RectTransform)).GetComponent<RectTransform>(); // 100x100
        bg.position = new Vector3(200, 200, 0);
        var handle = new GameObject("Handle", typeof(RectTransform)).GetComponent<RectTransform>();
        handle.SetParent(bg, false);
        var stick = new GameObject("Stick").AddComponent<Joystick>();
        // The stick's background, handle and dead zone are filled through Host.SetField, as the
        // inspector would fill them.
        Host.SetField(stick, "mBackground", bg);
        Host.SetField(stick, "mHandle", handle);
        Host.SetField(stick, "mDeadZone", 0.2f);
        input.ApplyVirtualStick(stick);

        Host.PointerDown(stick.gameObject, new Vector2(225, 200));
        // The radius is half of the 100 px background, 50 px. A press 25 px right of center gives
        // 25 / 50 = 0.5 and moves the handle to (25,0,0).
        Assert.Equal(0.5f, input.GetHorizontalRaw(), 4);
        Assert.Equal(new Vector3(25, 0, 0), handle.localPosition);
        Host.PointerDrag(stick.gameObject, new Vector2(200, 100));
        // A drag 100 px below center is clamped to the radius, which reads -1 vertically.
        Assert.Equal((0f, -1f), (input.GetHorizontalRaw(), input.GetVerticalRaw()));
        Host.PointerDrag(stick.gameObject, new Vector2(205, 200));
        // An offset of 5 / 50 = 0.1 is under the 0.2 dead zone, so it reads 0.
        Assert.Equal(0f, input.GetHorizontalRaw());
        Host.PointerDrag(stick.gameObject, new Vector2(260, 200));
        Host.PointerUp(stick.gameObject, new Vector2(260, 200));
        // Releasing zeroes both axes and recenters the handle.
        Assert.Equal((0f, 0f), (input.GetHorizontalRaw(), input.GetVerticalRaw()));
        Assert.Equal(Vector3.zero, handle.localPosition);
    }

    [Fact]
    public void InputStyleAutoSwitcher_MouseMovePointsKeysGoKeyPadPointerWinsTies()
    {
        var input = Ready();
        new GameObject("Switcher").AddComponent<InputStyleAutoSwitcher>();
        Frames(1);
        // The style starts as key-pad. A mouse move switches it to pointing, and a key press
        // switches it back.
        Assert.False(input.IsInputStylePointing());
        Host.MoveMouse(new Vector2(300, 300));
        Host.Step();
        Assert.True(input.IsInputStylePointing());
        Host.PressKey(Key.Z);
        Host.Step();
        Assert.False(input.IsInputStylePointing());
        Host.PressKey(Key.RightArrow);
        Host.MoveMouse(new Vector2(310, 300));
        Host.Step();
        // When a key press and a mouse move fall in the same frame, pointing wins.
        Assert.True(input.IsInputStylePointing());
    }

    // ---- Input rebinding ----

    [Fact]
    public void Rebind_SubmitToSpace_SpaceSubmitsAndZNoLonger()
    {
        var input = Ready();
        IInputSystemConfig heard = null;
        input.OnRebinded.AddListener(c => heard = c);
        var id = input.GetBinding("Submit", "Keyboard").id;
        // The group and control name are composed into the full path "<Keyboard>/space".
        input.Rebind(id, "Keyboard", "space");
        Assert.Equal("<Keyboard>/space", input.GetBinding(id).effectivePath);
        // The OnRebinded listener receives the config for the same binding id.
        Assert.Equal(id, heard.Id);
        Host.PressKey(Key.Space);
        Host.Step();
        Assert.True(input.GetSubmitDown());
        Host.ReleaseKey(Key.Space);
        Host.PressKey(Key.Z);
        Host.Step();
        // Space now submits, and Z no longer does.
        Assert.False(input.GetSubmit());
    }

    [Fact]
    public void RebindWithExchange_SwapsKeysOnlyAmongExchangable_ResetBindingsRestores()
    {
        var sys = MakeSystem();
        Guid Id(string a) => sys.GetBinding("UI", a, "Keyboard").id;
        string Path(string a) => sys.GetBinding(Id(a)).effectivePath;

        sys.RebindWithExchange("UI", Id("Submit"), "<Keyboard>/x", "Keyboard");
        // Submit takes x, which Cancel held, so Cancel receives Submit's old z.
        Assert.Equal(("<Keyboard>/x", "<Keyboard>/z"), (Path("Submit"), Path("Cancel")));
        sys.RebindWithExchange("UI", Id("Submit"), "<Keyboard>/escape", "Keyboard", new HashSet<string> { "Submit" });
        // Escape belongs to Pause, which is outside the exchangeable set {Submit}. So nothing is
        // swapped, and both end up on escape.
        Assert.Equal(("<Keyboard>/escape", "<Keyboard>/escape"), (Path("Submit"), Path("Pause")));

        List<IInputSystemConfig> reset = null;
        sys.OnRebindReset.AddListener(l => reset = l);
        sys.ResetBinding("UI", "Cancel", "Keyboard");
        // Resetting Cancel alone restores its default x and raises OnRebindReset with just that
        // binding.
        Assert.Equal("<Keyboard>/x", Path("Cancel"));
        Assert.Equal(Id("Cancel"), Assert.Single(reset).Id);
        sys.ResetBindings("UI", "Keyboard");
        Assert.Equal(("<Keyboard>/z", "<Keyboard>/escape"), (Path("Submit"), Path("Pause")));
        // Resetting the whole Keyboard group restores Submit to z and Pause to escape. Every reset
        // config carries a null path.
        Assert.Equal(7, reset.Count); // 3 buttons + 4 composite parts
        Assert.All(reset, c => Assert.Null(c.BindingPath));
    }

    [Fact]
    public void RebindingList_UpdatesByIdDropsBlankPaths_ApplyOverridesEach()
    {
        var input = Ready();
        var submit = input.GetBinding("Submit", "Keyboard").id;
        var cancel = input.GetBinding("Cancel", "Keyboard").id;
        var list = new List<InputSystemConfig>();
        SoldanexInputSystem.UpdateRebindingList(list, new InputSystemConfig(submit, "<Keyboard>/space"));
        SoldanexInputSystem.UpdateRebindingList(list, new InputSystemConfig(submit, "<Keyboard>/enter"));
        SoldanexInputSystem.UpdateRebindingList(list, new InputSystemConfig(cancel, " "));
        // A second entry for the same id replaces the first, and a blank path is not added.
        Assert.Equal("<Keyboard>/enter", Assert.Single(list).BindingPath);
        SoldanexInputSystem.UpdateRebindingList(list, new InputSystemConfig(cancel, "<Keyboard>/c"));
        SoldanexInputSystem.UpdateRebindingList(list, new InputSystemConfig(submit, null));
        // A null path removes the id's entry, which leaves only cancel.
        Assert.Equal(cancel, Assert.Single(list).Id);

        list.Add(new InputSystemConfig(submit, "<Keyboard>/enter"));
        input.ApplyRebindingList(list);
        // ApplyRebindingList overrides each listed binding.
        Assert.Equal(("<Keyboard>/enter", "<Keyboard>/c"), (input.GetBinding(submit).effectivePath, input.GetBinding(cancel).effectivePath));
        input.ResetRebindings(new[] { "Submit" }, "Keyboard");
        // Resetting only Submit restores its default z and leaves cancel on c.
        Assert.Equal(("<Keyboard>/z", "<Keyboard>/c"), (input.GetBinding(submit).effectivePath, input.GetBinding(cancel).effectivePath));
    }

    [Fact]
    public void DeviceEvents_LastDeviceChangesOnlyWhenAnotherDevicePerforms()
    {
        var input = Ready();
        var last = new List<InputDevice>();
        var changes = new List<InputDeviceChange>();
        input.OnLastDeviceChanged.AddListener(last.Add);
        input.OnDeviceChanged.AddListener((d, c) => changes.Add(c));
        var pad = Host.AddInputDevice<Gamepad>();
        // Cancel's keyboard binding is moved to the gamepad east button, so the gamepad press
        // below reaches Cancel.
        input.Rebind(input.GetBinding("Cancel", "Keyboard").id, "Gamepad", "buttonEast");

        Press(Key.Z);
        Press(Key.Z);
        Host.PressControl("<Gamepad>/buttonEast");
        Host.Step();
        Assert.True(input.GetCancelDown());
        // Two Z presses add the keyboard once, and the gamepad press adds the pad, so a device is
        // recorded only when it differs from the last one.
        Assert.Equal(new InputDevice[] { Keyboard.current, pad }, last);
        Assert.Same(pad, input.LastPeformedDevice);
        Host.RemoveInputDevice(pad);
        // Adding and removing the pad raises Added and then Removed.
        Assert.Equal(new[] { InputDeviceChange.Added, InputDeviceChange.Removed }, changes);
    }

    [Fact]
    public void InteractiveRebind_PressedKeyBindsWithExchange_EscapeCancels()
    {
        var input = Ready();
        var submit = input.GetBinding("Submit", "Keyboard").id;
        var cancel = input.GetBinding("Cancel", "Keyboard").id;
        input.DisableAllActions(); // Unity rebinds disabled actions only
        // The rebind waits for a key press, and it may exchange keys within the Keyboard group.
        var task = input.InteractiveRebindAsync(input.GetAction("Submit"), submit, replacableGroup: "Keyboard");
        Frames(2);
        Assert.False(task.IsCompleted);
        Press(Key.X);
        Assert.True(task.Result);
        // X was Cancel's key, so Cancel receives Submit's old z.
        Assert.Equal(("<Keyboard>/x", "<Keyboard>/z"), (input.GetBinding(submit).effectivePath, input.GetBinding(cancel).effectivePath));

        task = input.InteractiveRebindAsync(input.GetAction("Submit"), submit);
        Press(Key.Escape);
        // Escape cancels the rebind: the task yields false and Submit stays on x.
        Assert.False(task.Result);
        Assert.Equal("<Keyboard>/x", input.GetBinding(submit).effectivePath);
    }

    [Fact]
    public void BindingLookup_CompositePartsResolveBadPathsThrow_NamesEmbodied()
    {
        var sys = MakeSystem();
        var right = sys.GetBinding("UI", "Horizontal/1DAxis/Positive", "Keyboard");
        Assert.Equal("<Keyboard>/rightArrow", right.effectivePath);
        // A composite itself or an unknown part name is not a binding, so both lookups throw
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => sys.GetBinding("UI", "Horizontal/1DAxis", "Keyboard"));
        Assert.Throws<ArgumentException>(() => sys.GetBinding("UI", "Horizontal/1DAxis/Up", "Keyboard"));
        // ParseBindingPath trims a leading space and slash and strips the angle brackets from the
        // device name.
        Assert.Equal(("Keyboard", "space"), SoldanexInputSystem.ParseBindingPath(" /<Keyboard>/space"));
        Assert.Equal(("Gamepad", "leftStick/up"), SoldanexInputSystem.ParseBindingPath("Gamepad/leftStick/up"));
        Assert.Equal("→", SoldanexInputSystem.EmbodyBindingName(right));
        // The rebound-style path resolves to the current keyboard's right arrow key control.
        Assert.Same(Keyboard.current.rightArrowKey, SoldanexInputSystem.GetEmbodiedControl(right));

        var pad = Host.AddInputDevice<UnityEngine.InputSystem.DualShock.DualShockGamepad>();
        var south = new InputBinding("<Gamepad>/buttonSouth");
        Assert.Equal("✕", SoldanexInputSystem.EmbodyBindingName(south));
        // With a DualShock pad added, the south button gets its own glyph and resolves to that
        // pad's control.
        Assert.Same(pad.buttonSouth, SoldanexInputSystem.GetEmbodiedControl(south));
        Host.AddInputDevice<Gamepad>();
        // After a plain Gamepad is added, the same binding resolves to nothing and an "Unsupported
        // gamepad" error is logged.
        Assert.Null(SoldanexInputSystem.GetEmbodiedControl(south));
        Assert.Contains(Host.logs, l => l.type == LogType.Error && l.message.Contains("Unsupported gamepad"));
    }
}
