/*
 * Covers the global object and its helpers: tweet intents and quitting, scene reload through the
 * transition panel with per-scene init info, dp conversion and render textures in GlobalUi, the
 * FPS label and trigger forwarding. MakeGlobalWithUi registers a CanvasGlobal prefab that holds a
 * NothingTransition panel under Prefab/Ui/Canvas/CanvasGlobal. It then builds the global with
 * GlobalUi and keeps it across scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalTests : WorldTest
{
    /// <summary>
    /// Two distinct init-info types let the reload test check that TryGetSceneInitInfo&lt;T&gt;
    /// matches on type.
    /// </summary>
    class Info : ISceneInitInfo { }
    class OtherInfo : ISceneInitInfo { }

    public class Receiver : MonoBehaviour, IUseTriggerEnter2DDelegate
    {
        public GameObject mGo;
        public Collider2D mCollision;
        /// <summary>
        /// Records the sensor's GameObject and the other collider so the test can compare them by
        /// identity.
        /// </summary>
        public void ReceiveTriggerEnter2D(GameObject go, Collider2D collision) { mGo = go; mCollision = collision; }
    }

    static ExampleGlobal MakeGlobalWithUi()
    {
        var canvas = Host.NewPrefab("CanvasGlobal");
        var panel = new GameObject("TransitionPanel").AddComponent<NothingTransition>();
        panel.transform.SetParent(canvas.transform);
        panel.InitCache();
        Host.RegisterAsset("Prefab/Ui/Canvas/CanvasGlobal", canvas);
        var global = MakeGlobal();
        global.gameObject.AddComponent<GlobalUi>();
        // DontDestroyOnLoad keeps the global and its GlobalUi alive through the scene reloads
        // below.
        Object.DontDestroyOnLoad(global.gameObject);
        return global;
    }

    [Fact]
    public void TweetAndQuit_OpenTheIntentUrlAndReachOnApplicationQuit()
    {
        var global = MakeGlobal();
        // The text is form-encoded, with the space as '+', and hashtags are joined by commas. A
        // call without hashtags still emits an empty hashtags parameter, and each call adds one
        // opened URL in call order.
        global.Tweet("hello world", "a", "b");
        global.Tweet("x");
        Assert.Equal("https://twitter.com/intent/tweet?text=hello+world&hashtags=a,b&url=http://XXX.example/XXX", Host.openedUrls[0]);
        Assert.Equal("https://twitter.com/intent/tweet?text=x&hashtags=&url=http://XXX.example/XXX", Host.openedUrls[1]);

        // The quit flag is seen only after a frame. It is static, so it is reset afterwards so
        // that later tests do not start in the quit state.
        GlobalBase.QuitApplication();
        Frames(1);
        Assert.True(GlobalBase.isApplicationQuit);
        GlobalBase.isApplicationQuit = false;
    }

    [Fact]
    public void ReloadCurrentScene_ReloadsByDefaultTransitionClearsInitInfoAndDropsSecondCall()
    {
        // The scene factory makes a fresh Marker on every load, so telling the old Marker from the
        // new one shows that a real reload happened.
        Host.RegisterScene("Title", () => new GameObject("Marker"));
        Host.LoadScene("Title");
        var global = MakeGlobalWithUi();
        var info = new Info();
        global.MyLoadLevel("Title", info);
        Host.Run(3f);
        Assert.Same(info, global.TryGetSceneInitInfo<Info>());
        Assert.Null(global.TryGetSceneInitInfo<OtherInfo>());
        var marker = GameObject.Find("Marker");

        // A second reload while the first is still loading also returns true, but it is dropped
        // with a log message instead of starting another load.
        Assert.True(global.ReloadCurrentScene());
        Assert.True(global.ReloadCurrentScene());
        Assert.Contains(Host.logs, l => l.message.StartsWith("call MyLoadLvel() on other loading"));
        Host.Run(3f);
        // Once the reload finishes, the init info is cleared, the old Marker is destroyed, a new
        // one exists, and the previous level reads Title.
        Assert.False(global.IsLoadingLevel());
        Assert.Null(global.TryGetSceneInitInfo());
        Assert.True(marker == null);
        Assert.NotNull(GameObject.Find("Marker"));
        Assert.Equal("Title", global.GetPreLevel());
    }

    [Fact]
    public void GlobalUi_ConvertsDpByScreenDpiAndHasNoRenderTexturesUntilMade()
    {
        MakeGlobalWithUi();
        Host.SetScreen(1920, 1080, 320f);
        // With this screen, 160 dp comes out as 80 UI units, to three decimals.
        Assert.Equal(80f, GlobalUi.gi().DpToUiSize(160), 3);
        // No render texture exists yet, so the getter returns false with a null texture, and
        // DisableRenderTexScene must not throw.
        Assert.False(GlobalUi.gi().TryGetAndStartRenderTexUi(out var tex));
        Assert.Null(tex);
        GlobalUi.gi().DisableRenderTexScene();

        var before = new RenderTexture(4, 4, 0, RenderTextureFormat.ARGB32);
        RenderTexture.active = before;
        var target = new RenderTexture(8, 8, 0, RenderTextureFormat.ARGB32);
        // ClearRenderTexture clears only the target to transparent and then restores the
        // RenderTexture that was active before. m_ClearedTo holds the last clear color, and it
        // stays null on the untouched texture.
        SoldanexRender.ClearRenderTexture(target);
        Assert.Same(before, RenderTexture.active);
        Assert.Equal(Color.clear, target.m_ClearedTo);
        Assert.Null(before.m_ClearedTo);
    }

    [Fact]
    public void DebugPanels_FpsLabelAveragesEvery120FramesAndDevPanelStartsHidden()
    {
        MakeGlobal();
        // FpsLabel writes into a Text component on the same object.
        var fps = new GameObject("Fps", typeof(Text)).AddComponent<FpsLabel>();
        fps.InitCache();
        var dev = new GameObject("Dev").AddComponent<DevOverPanel>();
        // DevOverPanel deactivates its own object as soon as it is added.
        Assert.False(dev.gameObject.activeSelf);

        // For 119 frames only the frame time shows (16.67 ms at 60 fps). On the 120th frame, the
        // averaged FPS is put in front of it.
        Frames(119);
        Assert.Equal("   delta:16.67", fps.GetComponent<Text>().text);
        Frames(1);
        Assert.Equal("FPS:60.00   delta:16.67", fps.GetComponent<Text>().text);
    }

    [Fact]
    public void TriggerEnter2D_ReachesTargetsReceiveTriggerEnter2D()
    {
        var receiver = new GameObject("Receiver").AddComponent<Receiver>();
        var sensor = new GameObject("Sensor", typeof(BoxCollider2D)).AddComponent<TriggerEnter2DDelegate>();
        sensor.mTarget = receiver;
        var other = new GameObject("Other").AddComponent<BoxCollider2D>();

        // The sensor forwards its own GameObject and the entering collider to mTarget.
        Host.TriggerEnter2D(sensor.gameObject, other);
        Assert.Same(sensor.gameObject, receiver.mGo);
        Assert.Same(other, receiver.mCollision);
    }
}
