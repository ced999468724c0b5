/*
 * Checks the camera controllers in a hosted world whose default camera has a 60 degree vertical
 * field of view on a 16:9 screen. It covers PoserCamera easing, bounds, shake, pixel snapping,
 * zoom and view limits, OrthoCameraCtrl size changes, a two-target follow pose, pose cloning, and
 * FovyControl on another aspect. Expected positions are derived from that view and from 0.25 s
 * steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraTests : WorldTest
{
    /// <summary>
    /// Builds a PoserCamera that looks at lookAt from distance and is set to update in Update, so
    /// each Host.Step moves it.
    /// </summary>
    static PoserCamera MakePoser(Vector3 lookAt, float distance)
    {
        var go = new GameObject("camera");
        go.AddComponent<Camera>();
        var poser = go.AddComponent<PoserCamera>();
        poser.InitCache();
        poser.InitLookAt(lookAt, distance);
        poser.SetUpdateType(PoserUpdateType.Update);
        return poser;
    }

    /// <summary>
    /// Compares within 1e-4 so that float rounding in the pose math does not fail the test.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"{expected} != {actual}");

    [Fact]
    public void PoserCamera_EasesFromOnePosersPoseToAnothers()
    {
        MakeGlobal();
        var poser = MakePoser(Vector3.zero, 10f);
        Host.Step(0.25f);
        AssertNear(new Vector3(0, 0, -10), poser.transform.position);
        Assert.True(poser.IsStable());

        poser.StartLookAt(new Vector3(4, 0, 0), 1f);
        var xs = new List<float>();
        for (int i = 0; i < 4; ++i)
        {
            Host.Step(0.25f);
            xs.Add(poser.transform.position.x);
            Assert.False(poser.IsStable());
        }
        // The first step after StartLookAt still reads 0, so each sample trails its time by one
        // step: 0.625 is 4 × smoothstep(1/4) = 4 × 0.15625.
        Assert.Equal(new[] { 0f, 0.625f, 2f, 3.375f }, xs); // smoothstep of 0, 1/4, 1/2, 3/4
        Host.Step(0.25f);
        AssertNear(new Vector3(4, 0, -10), poser.transform.position);
        Assert.True(poser.IsStable());
        Assert.Equal(new Vector3(4, 0, 0), poser.GetLookAt());

        poser.SetCameraEaseSpeed(8f); // ease time from distance: 4 units at 8 per second
        poser.StartLookAt(Vector3.zero);
        // 4 units at 8 per second take 0.5 s. After two steps the one-step lag leaves it short,
        // and the third lands on 0.
        Host.Run(0.5f, 0.25f);
        Assert.NotEqual(0f, poser.transform.position.x);
        Host.Step(0.25f);
        AssertNear(new Vector3(0, 0, -10), poser.transform.position);

        poser.StartLookAt(new Vector3(4, 0, 0), 1f);
        Host.Run(0.5f, 0.25f);
        var at = poser.transform.position;
        poser.StartLookAt(new Vector3(-4, 0, 0), 1f); // interrupted: eases on from where it is
        Host.Step(0.25f);
        // The first step after the new target keeps the current position, so the ease restarts
        // from where it was.
        AssertNear(at, poser.transform.position);
        Host.Run(1f, 0.25f);
        AssertNear(new Vector3(-4, 0, -10), poser.transform.position);
    }

    [Fact]
    public void PoserCamera_InterruptedEaseKeepsThePosBounds()
    {
        MakeGlobal();
        var poser = MakePoser(Vector3.zero, 10f);
        poser.SetPosBounds(new Bounds(Vector3.zero, new Vector3(4, 4, 100)));
        poser.StartLookAt(new Vector3(1, 0, 0), 1f);
        Host.Step(0.25f);
        poser.StartLookAt(new Vector3(10, 0, 0), 1f);
        Host.Run(2f, 0.25f);
        // Bounds centred on 0 with size 4 keep x within -2..2, and the clamp still holds after the
        // first ease is replaced by one aiming at 10.
        Assert.Equal(2f, poser.transform.position.x, 3);
    }

    [Fact]
    public void PoserCamera_LerpQuakeAndPixelSnap()
    {
        MakeGlobal();
        var poser = MakePoser(new Vector3(0.3f, 0, 0), 10f);
        poser.EnablePixelPerfectTrans(0.5f);
        Host.Step(0.25f);
        AssertNear(new Vector3(0.5f, 0, -10), poser.transform.position); // 0.3 snaps to 0.5

        poser.StartQuake(0.5f, 30f);
        Assert.True(poser.IsQuake());
        Host.Step(0.25f);
        Assert.True(poser.IsQuake());
        Assert.NotEqual(new Vector3(0.5f, 0, -10), poser.transform.position); // shaken
        Host.Step(0.25f);
        // The 0.5 s quake is over after two 0.25 s steps.
        Assert.False(poser.IsQuake());
        Host.Step(0.25f);
        AssertNear(new Vector3(0.5f, 0, -10), poser.transform.position); // shake never builds into the pose

        poser.SetCameraLerpTime(0.25f); // 90% of the gap each 0.25 s
        poser.EnablePixelPerfectTrans(0.001f);
        poser.SetRotation(Quaternion.identity);
        poser.SetAimDistance(20f);
        Host.Step(0.25f);
        // The aim distance goes from 10 to 20. 90% of that 10 unit gap is 9, so z moves from -10
        // to -19; the 0.001 snap is too fine to matter.
        Assert.Equal(-19f, poser.transform.position.z, 2);
    }

    [Fact]
    public void PoserCamera_ZoomClampsDistanceAndLimitYKeepsViewInRange()
    {
        MakeGlobal();
        var poser = MakePoser(Vector3.zero, 10f);
        poser.Zoom(0.1f);
        Assert.Equal(CameraFocus2dBase.cDisMax, poser.GetCurrentPoser().GetDistance());
        poser.Zoom(100f);
        Assert.Equal(CameraFocus2dBase.cDisMin, poser.GetCurrentPoser().GetDistance());

        poser.transform.position = new Vector3(0, 0, -10);
        float half = Mathf.Tan(30f * Mathf.Deg2Rad) * 10f; // visible half height at z 0
        poser.LimitY(-2f, 100f);
        // tan 30° × 10 ≈ 5.774 is the visible half height at z 0, so putting the view's lower edge
        // at -2 sets y ≈ 3.774.
        Assert.Equal(half - 2f, poser.transform.position.y, 3);
        poser.LimitY(-1f, 1f); // taller than the range: centred
        Assert.Equal(0f, poser.transform.position.y, 3);
        poser.transform.position = new Vector3(0, 50, 1); // not in front of aimZ: untouched
        poser.LimitY(-1f, 1f);
        Assert.Equal(50f, poser.transform.position.y);
    }

    [Fact]
    public void OrthoCameraCtrl_TimedLerpIsLinearAndPlainSizeEases()
    {
        MakeGlobal();
        var go = new GameObject("ortho");
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5f;
        var ortho = go.AddComponent<OrthoCameraCtrl>();
        ortho.InitCache();
        ortho.Init();

        ortho.SetSizeLerp(9f, 1f);
        var sizes = new List<float>();
        for (int i = 0; i < 5; ++i) { Host.Step(0.25f); sizes.Add(cam.orthographicSize); }
        Assert.Equal(new[] { 5f, 6f, 7f, 9f, 9f }, sizes); // at the aim once the lerp time is up

        ortho.SetSize(-1f); // back to the initial size, 20% of the gap a frame
        bool stable = false;
        ortho.StartCoroutine(After(ortho.WaitForStable(), () => stable = true));
        Host.Step(0.25f);
        // From 9 toward 5, one 20% step gives 9 - 0.2 × 4 = 8.2.
        Assert.Equal(8.2f, cam.orthographicSize, 4);
        Host.Run(10f, 0.25f);
        Assert.Equal(5f, cam.orthographicSize);
        Assert.True(stable);

        Assert.True(ortho.SetSizeByX(16f));
        ortho.SkipLerp();
        // 16 is the half width: size × aspect = 9 × 16/9 = 16.
        Assert.Equal(9f, cam.orthographicSize, 4); // 16 / (16/9)

        ortho.SetSizeLerp(5f, 1f);
        ortho.ResetSize(3f); // skips the timed lerp: none is left for the next size
        ortho.SetSize(4f);
        Host.Step(0.25f);
        // From 3 toward 4, the 20% step gives 3 + 0.2 × 1 = 3.2.
        Assert.Equal(3.2f, cam.orthographicSize, 4);
    }

    class Target : ICameraTarget
    {
        public Vector3 pos;
        public Vector3 GetFocusPosition() => pos;
    }

    [Fact]
    public void Follow2dMainSub_FramesBothTargetsOnAWideScreen_AndShiftsWithTheLookAtPastMaxDistance()
    {
        var cam = new GameObject("camera").AddComponent<Camera>(); // 60 degrees, 16:9, at the origin facing +z
        var main = new Target { pos = new Vector3(-10, 0, 20) };
        var sub = new Target { pos = new Vector3(10, 0, 20) };
        // The targets sit at x ±10, 20 units ahead. The look-at is their midpoint, and the test
        // expects the main target on the view's left edge.
        var poser = new CameraFollow2dMainSub(cam, main, sub, Quaternion.identity, 0f, 100f, 0f, Vector2.one);
        poser.GetPositionAndLookAt(out var pos, out var lookAt);
        AssertNear(new Vector3(0, 0, 20), lookAt);
        cam.transform.position = pos;
        AssertNear(main.pos, cam.ViewportToWorldPoint(new Vector3(0, 0.5f, 20 - pos.z))); // on the left edge
        cam.transform.position = Vector3.zero;

        // With the sixth argument lowered from 100 to 5, the camera is held 5 units behind the
        // look-at, which shifts toward the main target.
        poser = new CameraFollow2dMainSub(cam, main, sub, Quaternion.identity, 0f, 5f, 0f, Vector2.one);
        poser.GetPositionAndLookAt(out pos, out lookAt);
        Assert.True(lookAt.x < -1f); // toward the main target
        AssertNear(lookAt + new Vector3(0, 0, -5), pos);
    }

    [Fact]
    public void Clone_SnapshotKeepsItsDirectionWhenTheOriginalTurns()
    {
        var pose = new CameraFirstPerson(null, Vector3.zero, Vector3.forward, -89, 89);
        var snap = pose.Clone();
        pose.GetDirCtrl().RotateRight(90);
        // The clone's direction is its own: turning the original 90° right leaves the snapshot
        // facing forward.
        AssertNear(Vector3.forward, snap.GetOnlyLookAt());
        AssertNear(Vector3.right, pose.GetOnlyLookAt());
    }

    [Fact]
    public void PoserCamera_FocusInViewportAndLimitOnHorizonUseTheViewsAxes()
    {
        MakeGlobal();
        var poser = MakePoser(Vector3.zero, 10f);
        poser.SetFocusInViewport(new Vector2(0.75f, 0.5f));
        Host.Step(0.25f);
        // Viewport x 0.75 is half way from the centre to the right edge. The half width at
        // distance 10 is 10 tan 30° × 16/9, so the camera moves left by half of that.
        AssertNear(new Vector3(-5f * Mathf.Tan(30f * Mathf.Deg2Rad) * 16f / 9f, 0, -10), poser.transform.position);

        poser.SetRotation(Quaternion.Euler(45, 0, 0)); // looks down at the ground from (0, 7.07, -7.07)
        poser.LimitOnHorizon(new Bounds(new Vector3(20, 0, 0), Vector3.one * 2));
        // The seen ground reaches 10·tan(0.7 of the horizontal half-angle) to the right.
        float half_h = Mathf.Atan(Mathf.Tan(30f * Mathf.Deg2Rad) * 16f / 9f) * 0.7f;
        // 19 is the near x edge of the bounds (centre 20, size 2); the look-at stops where the
        // seen ground reaches it.
        Assert.Equal(19f - 10f * Mathf.Tan(half_h), poser.GetLookAt().x, 3);
        Assert.Equal(0f, poser.GetLookAt().z, 3);
    }

    /// <summary>
    /// Waits for the coroutine to end and then runs then, so a test can record when WaitForStable
    /// finishes.
    /// </summary>
    static System.Collections.IEnumerator After(Coroutine c, System.Action then)
    {
        yield return c;
        then();
    }

    [Fact]
    public void FovyControl_KeepsTheWideViewOnAnotherAspect()
    {
        // The screen is set to 4:3 for this test and restored to 1920×1080 afterwards, since the
        // other tests compute with 16:9.
        Host.SetScreen(1440, 1080);
        try
        {
            var prefab = Host.NewPrefab("fovy", typeof(Camera), typeof(FovyControl));
            prefab.GetComponent<Camera>().fieldOfView = 60f;
            prefab.GetComponent<FovyControl>().InitCache();
            var cam = Object.Instantiate(prefab).GetComponent<Camera>();
            // At 4:3 the 16:9 horizontal view is kept: tan of the half angle grows by (16/9)/(4/3)
            // = 4/3, giving about 75.2° instead of 60°.
            float expected = 2f * Mathf.Atan(16f / 9f / (4f / 3f) * Mathf.Tan(30f * Mathf.Deg2Rad)) * Mathf.Rad2Deg;
            Assert.Equal(expected, cam.fieldOfView, 3);
        }
        finally { Host.SetScreen(1920, 1080); }
    }
}
