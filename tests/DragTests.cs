/*
 * Tests block dragging and rotation against a recording DragPanel that answers every callback from
 * its public fields. MakeBoard builds an orthographic camera at (0, 0, -10) on a 1000 × 1000
 * screen, so one world unit is 100 px with the screen centre at the origin. It places one block,
 * optionally with a DragRotater, with its hinge at local (1, 0, 0), and caches before waking the
 * tree. MouseDown, MouseMove and MouseUp pair the raw mouse button with the matching pointer
 * event, so the block sees both a fresh touch and the UI press.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>The game's puzzle panel: it lets blocks be dragged and rotated and judges each drop.</summary>
public class DragPanel : KuiPanelControl, IUseDragBlock, IUseRotateBlock
{
    public Camera mCamera;
    /// <summary>
    /// mAccept answers both release callbacks, mTakePress is returned from OnPress, and mCanDrag
    /// gates new drags.
    /// </summary>
    public bool mAccept, mTakePress, mCanDrag = true;
    public RigidbodyType2D mRotateType = RigidbodyType2D.Kinematic;
    /// <summary>
    /// Holds the start, stay, release and rotation callbacks in order; OnPress and OnHover add
    /// nothing.
    /// </summary>
    public readonly List<string> mCalls = new List<string>();

    public RigidbodyType2D GetDragType() => RigidbodyType2D.Kinematic;
    public void OnDragStarted(DragBlock block) => mCalls.Add("start");
    public bool OnDragReleased(DragBlock block) { mCalls.Add("release"); return mAccept; }
    public void OnDragStay(DragBlock block) => mCalls.Add("stay");
    public bool IsCanDrag(DragBlock block) => mCanDrag;
    public bool OnPress(DragBlock block, bool press) => mTakePress;
    public void OnHover(DragBlock block, bool hover) { }
    public Camera GetUiCamera() => mCamera;
    public RigidbodyType2D GetRotateType() => mRotateType;
    public void OnRotateStarted(DragBlock block) => mCalls.Add("rotstart");
    public bool OnRotateReleased(DragBlock block) { mCalls.Add("rotrelease"); return mAccept; }
    public void OnRotateStay(DragBlock block) { }
    public bool IsCanRotate(DragBlock block) => true;
}

public class DragTests : WorldTest
{
    /// <summary>Root with an orthographic "2DCamera" (100 px a unit, screen centre at the origin) and the panel holding one block.</summary>
    static (DragPanel panel, DragBlock block) MakeBoard(Vector3 blockPos, bool rotater = false)
    {
        MakeGlobal();
        Host.SetScreen(1000, 1000);
        var root = new GameObject("Root");
        root.SetActive(false);
        var cam = Child(root, "2DCamera", typeof(Camera)).GetComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        cam.orthographic = true;
        var panel = Child(root, "Panel", typeof(DragPanel)).GetComponent<DragPanel>();
        panel.mCamera = cam;
        var block = Child(panel.gameObject, "Block", typeof(Rigidbody2D), typeof(DragBlock)).GetComponent<DragBlock>();
        if (rotater) block.gameObject.AddComponent<DragRotater>();
        block.transform.position = blockPos;
        // Hinge one unit right of the block's origin in local space, so with the block at the
        // origin it lies at world (1, 0).
        block.mHingePos = new Vector3(1, 0, 0);
        foreach (var c in root.GetComponentsInChildren<IUseCacheField>(true)) c.InitCache();
        root.SetActive(true);
        // Two frames let the woken components run their first updates before input arrives.
        Frames(2);
        return (panel, block);
    }

    static GameObject Child(GameObject parent, string name, params System.Type[] comps)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var t in comps) go.AddComponent(t); // asleep under the inactive root until baked
        return go;
    }

    static void MouseDown(GameObject target, Vector2 screen)
    {
        Host.MoveMouse(screen);
        Host.PressMouseButton(0);
        // Steps once with the button down before the pointer event, so the block sees a touch that
        // began this frame.
        Host.Step();
        Host.PointerDown(target, screen);
    }

    static void MouseMove(Vector2 screen, int frames = 1)
    {
        Host.MoveMouse(screen);
        Frames(frames);
    }

    static void MouseUp(GameObject target)
    {
        Host.ReleaseMouseButton(0);
        Host.Step();
        Host.PointerUp(target);
    }

    /// <summary>
    /// Compares within 0.001 units, as screen-to-world conversion is not exact.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

    [Fact]
    public void DragBlock_PressStartsDrag_BlockFollowsPointerAtGrabOffset_RejectedReleasePutsItBack()
    {
        var (panel, block) = MakeBoard(new Vector3(1, 0, 0));
        // Screen (650, 500) maps to world (1.5, 0); the block is at (1, 0), so the grab offset is
        // 0.5.
        MouseDown(block.gameObject, new Vector2(650, 500)); // grabbed 0.5 right of its origin
        MouseMove(new Vector2(850, 700));
        // Pointer at (850, 700) is world (3.5, 2); minus the 0.5 offset the block sits at (3, 2).
        Near(new Vector3(3, 2, 0), block.transform.position);
        Near(new Vector3(3, 2, 0), block.GetAimWp());

        MouseUp(block.gameObject);
        Near(new Vector3(1, 0, 0), block.transform.position);
        // After a rejected release the block is back at its start and made Static.
        Assert.Equal(RigidbodyType2D.Static, block.GetComponent<Rigidbody2D>().bodyType);
        Assert.Equal("start", panel.mCalls[0]);
        Assert.Contains("stay", panel.mCalls);
        Assert.Equal("release", panel.mCalls[^1]);
    }

    [Fact]
    public void DragBlock_NoDragWithoutFreshTouchOrWhenHostTakesOrRefusesPress_AcceptedDropStays()
    {
        var (panel, block) = MakeBoard(Vector3.zero);
        // A pointer event with no mouse press this frame must not start a drag.
        Host.PointerDown(block.gameObject, new Vector2(500, 500)); // no touch began this frame
        // The host claims the press, so the block does not start dragging.
        panel.mTakePress = true;
        MouseDown(block.gameObject, new Vector2(500, 500));
        MouseUp(block.gameObject);
        panel.mTakePress = false;
        // The host refuses the drag, so moving the pointer leaves the block where it was.
        panel.mCanDrag = false;
        MouseDown(block.gameObject, new Vector2(500, 500));
        MouseMove(new Vector2(700, 500));
        MouseUp(block.gameObject);
        // None of the three attempts reached OnDragStarted or any later callback.
        Assert.Empty(panel.mCalls);
        Near(Vector3.zero, block.transform.position);

        panel.mCanDrag = true;
        panel.mAccept = true;
        MouseDown(block.gameObject, new Vector2(500, 500));
        MouseMove(new Vector2(700, 500));
        MouseUp(block.gameObject);
        // With the offset 0 at (500, 500), the pointer at (700, 500) is world (2, 0), and the
        // accepted drop stays there.
        Near(new Vector3(2, 0, 0), block.transform.position);
    }

    [Fact]
    public void DragRotater_TurnsBlockAboutItsHinge_RejectedReleaseRestoresAngle()
    {
        var (panel, block) = MakeBoard(Vector3.zero, rotater: true);
        // Adding a DragRotater is expected to leave the DragBlock disabled, so the rotater handles
        // the input.
        Assert.False(block.enabled);
        var rotater = block.gameObject;
        MouseDown(rotater, new Vector2(700, 500)); // 1 beyond the hinge at (1, 0)
        MouseMove(new Vector2(600, 600)); // straight above the hinge: a quarter turn
        // The grab at world (2, 0) is along +x from the hinge, and the pointer at (1, 1) is along
        // +y, so the angle between them is 90°.
        Assert.Equal(90f, block.transform.eulerAngles.z, 2);
        // The block turns about the hinge, so the hinge's world position is unchanged.
        Near(new Vector3(1, 0, 0), block.GetHingePos());

        MouseUp(rotater);
        Near(Vector3.zero, block.transform.position);
        Assert.Equal(0f, block.transform.eulerAngles.z, 2);
        Assert.Equal(new[] { "rotstart", "rotrelease" }, panel.mCalls);
        Assert.DoesNotContain(Host.logs, l => l.type == LogType.Error); // no lookup of a not yet bound touch
    }

    [Fact]
    public void DragRotater_DynamicBodyTurnsAtMost15DegreesAFrame()
    {
        var (panel, block) = MakeBoard(Vector3.zero, rotater: true);
        panel.mRotateType = RigidbodyType2D.Dynamic;
        MouseDown(block.gameObject, new Vector2(700, 500));
        MouseMove(new Vector2(600, 600));
        // A Dynamic rotate type limits each frame to 15°; the six further frames can turn 90°
        // more, enough to cover the remaining 75°.
        Assert.Equal(15f, block.transform.eulerAngles.z, 2);
        Near(new Vector3(1, 0, 0), block.GetHingePos());
        Frames(6);
        Assert.Equal(90f, block.transform.eulerAngles.z, 2);
    }

    [Fact]
    public void DragBlock_SnapAndFlipTurnAboutTheHinge()
    {
        var (_, block) = MakeBoard(Vector3.zero);
        block.transform.rotation = Quaternion.Euler(0, 0, 100);
        var hinge = block.GetHingePos();
        // SnapRotation(4) rounds 100° to the nearest quarter turn, 90°, keeping the hinge fixed.
        block.SnapRotation(4);
        Assert.Equal(90f, block.transform.eulerAngles.z, 2);
        Near(hinge, block.GetHingePos());

        block.RefleshDir(4);
        // At 90° the block's direction is expected to be Left.
        Assert.Equal(eDirection.Left, block.GetDir());
        block.FlipAtHinge();
        // Flipping turns it 180° about y while keeping 90° about z and the hinge in place.
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 180, 90), block.transform.rotation) < 0.1f);
        Near(hinge, block.GetHingePos());
    }
}
