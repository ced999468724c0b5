/*
 * Serves as the scene-wide hub that the rest of the game reaches through the static gi() accessor.
 * It runs scene changes as one async sequence: ease the transition in, load the scene in the
 * background, hold activation until the caller's task allows it, then ease out. Two flags tell
 * callers where that sequence has got to. Each frame, Update ticks the time manager and drives the
 * pending LoadLevelRequest, which is how the background load is started and advanced. It also
 * keeps the scene-init info handed to the latest load, tracks the novel engine currently playing,
 * and wraps a few platform calls for quitting, sharing and the window title.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using MelnoTix.Core.Collections;
using System.Linq;
using iTween = Mocha.Common.ITweenPlus;
using System.Globalization;
using Mocha.Common;
using UniRx.Async;
using Object = UnityEngine.Object;
using UnityEngine.InputSystem;

public abstract class GlobalBase : MonoBehaviour
{
    /// <summary>
    /// Set once the application starts quitting and never cleared, so code running during shutdown
    /// can check it.
    /// </summary>
    public static bool isApplicationQuit;

    public const float cInvFrameRate = 0.0166666675f;

    /// <summary>
    /// Win32 binding used by ChangeWindowTitle to retitle the window found by FindWindow.
    /// </summary>
    [DllImport("user32.dll",
    CharSet = CharSet.Unicode)]
    public static extern bool SetWindowText(IntPtr hwnd,
    String lpString);

    /// <summary>
    /// With a null class name, the Win32 lookup matches on the window title alone.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string className,
    string windowName);

    /// <summary>
    /// Assigned in Awake, so gi() returns null before any Awake has run, and the last GlobalBase to
    /// wake replaces earlier ones.
    /// </summary>
    private static GlobalBase instance;
    private string cSaveDir;
    private string cSaveFile;
    protected GlobalUi mGlobalUi;
    private NovelEngine mPlayingNovelEngine; 
    private string mPreLevel;
    private float mUIEaseTime;
    private bool mIsMyLoadingLevel;
    private bool mIsLevelStartEasing;
    private LoadLevelRequest mLoadLevelRequest;
    private ISceneInitInfo mSceneInitInfo;

    public static GlobalBase gi()
    {
        return instance;
    }

    protected virtual void Awake()
    {
        // UniTasks started with Forget, as MyLoadLevel does, report unobserved exceptions through
        // UniTaskScheduler; this line makes them log as errors.
        instance = this;
        UniTaskScheduler.UnobservedExceptionWriteLogType = LogType.Error;

        // Threads without an explicit culture format and parse numbers with invariant rules, so
        // "1.5" is read the same on every machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
    }
    protected virtual void OnApplicationQuit()
    {
        isApplicationQuit = true;
    }

    /// <summary>
    /// Fire-and-forget: returns before the load finishes, so callers poll IsLoadingLevel or
    /// IsLevelStartEasing to follow progress.
    /// </summary>
    public void MyLoadLevel(string level, MyLoadLevelOption option)
    {
        MyLoadLevelTsCore(level, option.mSceneActivateWaitTask, option.mSceneInitInfo,
            option.mTransition, option.mWipeInTime, option.mWipeOutTime, option.mWipeKeepTime)
            .Forget();
    }

    public void MyLoadLevel(string level, ISceneInitInfo scene_init_info = null, ISceneTransition transition = null,
        float wipe_in_time = -1.0f,
        float wipe_out_time = -1.0f, float wipe_keep_time = 0.0f)
    {
        MyLoadLevelTsCore(level, UniTask.CompletedTask, scene_init_info, transition, wipe_in_time,
            wipe_out_time, wipe_keep_time).Forget();
    }

    public string GetPreLevel()
    {
        return mPreLevel;
    }

    public async UniTask MyLoadLevelTs(string level, MyLoadLevelOption option)
    {
        await MyLoadLevelTsCore(level, option.mSceneActivateWaitTask, option.mSceneInitInfo,
            option.mTransition, option.mWipeInTime, option.mWipeOutTime, option.mWipeKeepTime);
    }

    public async UniTask MyLoadLevelTs(string level, ISceneInitInfo scene_init_info = null,
        ISceneTransition transition = null, float wipe_in_time = -1.0f, float wipe_out_time = -1.0f,
        float wipe_keep_time = 0.0f)
    {
        await MyLoadLevelTsCore(level, UniTask.CompletedTask, scene_init_info, transition, wipe_in_time,
           wipe_out_time, wipe_keep_time);
    }

    /// <summary>
    /// A call made while another load is in progress is dropped with a warning. The request is
    /// created before the ease-in, so Update starts LoadSceneAsync during the ease-in with
    /// activation held. The transition is only attached afterwards, so progress reports begin once
    /// the ease-in has finished.
    /// </summary>
    async UniTask MyLoadLevelTsCore(string level, UniTask scene_activate_wait_task,
        ISceneInitInfo scene_init_info = null, ISceneTransition transition = null, float wipe_in_time = -1.0f,
        float wipe_out_time = -1.0f, float wipe_keep_time = 0.0f)
    {
        if (IsLoadingLevel())
        {
            Debug.LogWarning("call MyLoadLvel() on other loading. " +
                             "please check IsLoadingLevel()");
            return;
        }
        mIsMyLoadingLevel = true;
        mSceneInitInfo = scene_init_info;

        // Recorded before loading, so GetPreLevel returns the scene being left.
        mPreLevel = SceneManager.GetActiveScene().name;

        if (transition == null)
        {
            transition = GlobalUi.gi().GetDefaultTransition();
        }
        mLoadLevelRequest = new LoadLevelRequest(level);

        await transition.StartEaseIn(wipe_in_time);

        mLoadLevelRequest.SetTransition(transition);

        // The keep timer starts now and runs alongside the load, so it sets a minimum hold: with a
        // 2 s keep and a 0.5 s load, the wipe stays about 1.5 s after loading.
        var wipe_keep_task = wipe_keep_time <= 0.0f ?
            UniTask.CompletedTask :
            SoldanexTime.Wait(wipe_keep_time);

        mIsLevelStartEasing = true;

        // The new scene cannot activate until the caller's task completes; the plain overloads
        // pass a completed task.
        await scene_activate_wait_task;
        mLoadLevelRequest.AllowActivation();

        //  Wait until level loaded
        await UniTask.WaitUntil(() => { return mLoadLevelRequest.IsDone(); });

        // Clearing the request stops Update from driving it.
        mLoadLevelRequest = null;

        EffectManager.gi().ClearEffectCache();

        transition.OnLoadEnd();

        var wait_transition = UniTask.WaitUntil(() => { return transition.IsEaseOutReady(); });

        await UniTask.WhenAll(wait_transition, wipe_keep_task);

        // Cleared before the ease-out, so IsLoadingLevel is already false, and a new load can
        // start, while IsLevelStartEasing is still true.
        mIsMyLoadingLevel = false;

        await transition.StartEaseOut(wipe_out_time);

        mIsLevelStartEasing = false;
    }

    public bool IsLevelStartEasing()
    {
        return mIsLevelStartEasing;
    }

    public bool IsLoadingLevel()
    {
        return mIsMyLoadingLevel;
    }

    protected virtual void Update()
    {
        // Runs every frame, whether or not a load is pending.
        TimeManager.gi().ExecUpdate();
        if (mLoadLevelRequest != null)
        {
            mLoadLevelRequest.MyUpdate();
        }
    }

    public void SetPlayingNovelEngine(NovelEngine playingNovelEngine)
    {
        mPlayingNovelEngine = playingNovelEngine;
    }

    public bool IsNovelPlaying()
    {
        return mPlayingNovelEngine != null;
    }

    public NovelEngine GetPlayingNovelEngine()
    {
        return mPlayingNovelEngine;
    }

    public void NotifyUIEaseTime(float time)
    {
        // Keeps the longest ease time reported so far.
        mUIEaseTime = Mathf.Max(time, mUIEaseTime);
    }

    public string GetLevelName()
    {
        return SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// Always returns true, even when the reload is dropped because another load is in progress.
    /// </summary>
    public bool ReloadCurrentScene()
    {
        MyLoadLevel(SceneManager.GetActiveScene().name);

        return true;
    }

    /// <summary>
    /// Returns null both when no info was given and when the stored info is not a T; the info stays
    /// until the next load replaces it.
    /// </summary>
    public T TryGetSceneInitInfo<T>() where T : class, ISceneInitInfo
    {
        if (mSceneInitInfo != null)
        {
            return mSceneInitInfo as T;
        }
        return default(T);
    }

    public ISceneInitInfo TryGetSceneInitInfo()
    {
        return mSceneInitInfo;
    }

    /// <summary>
    /// The message is URL-escaped; hashtags are joined with commas, unescaped. "&amp;hashtags=" is
    /// appended even with no tags, so Tweet("hi", "a", "b") yields text=hi&amp;hashtags=a,b
    /// followed by the url parameter.
    /// </summary>
    public void Tweet(string message, params string[] hash_tags)
    {
        var hash_tags_string = "&hashtags=";

        if (hash_tags.Length > 0)
        {
            hash_tags_string += string.Join(",", hash_tags);
        }

        var url = string.Format("&url={0}", "http://XXX.example/XXX");

        Application.OpenURL(
            string.Format("https://twitter.com/intent/tweet?text={0}{1}{2}",
                UnityWebRequest.EscapeURL(message), hash_tags_string, url));
    }

    public static void QuitApplication()
    {
        Application.Quit();
    }

    public void ChangeWindowTitle(String new_title)
    {
        // Looks the window up by a title equal to the product name, so this works only while the
        // window still has that title.
        var hwnd = FindWindow(null, Application.productName);
        SetWindowText(hwnd, new_title);
    }

    public abstract SaveDataBase SaveDataBase { get; }
}
