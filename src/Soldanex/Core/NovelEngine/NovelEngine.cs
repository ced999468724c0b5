using System.Collections.Generic;
using Soldanex.Core.NovelEngine;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Plays one novel script: parses it with KscParser, runs its commands in order, pushes its
/// messages to a NovelMessage and waits for Submit between pages. Built-in commands go to
/// NovelMessage and NovelAudio, every other command to the eventer's callbacks.
/// A process started by [fork] runs its own script in parallel on a forked presenter.
/// </summary>
public class NovelEngine : MonoBehaviour
{
    static NovelEngine sMainInstance;

    KscParser mScript;
    string mScriptName;
    List<string> mCommands;
    string mLastCommand = "";
    string mProcessId = "";
    INovelEventer mEventer;
    NovelMessage mMessage;
    NovelAudio mAudio;
    bool mIsWaitingNextPage;
    bool mIsForkedPresenter;
    NovelEngine mRoot;
    readonly Dictionary<string, NovelEngine> mChildren = new Dictionary<string, NovelEngine>();
    readonly Dictionary<string, List<string>> mMacros = new Dictionary<string, List<string>>();
    List<string> mMacroBody;

    public static NovelEngine GetMainInstance()
    {
        return sMainInstance;
    }

    public static NovelEngine LoadInstance(TextAsset novel, ISoldanexNovelMessagePresenter message_presenter)
    {
        if (sMainInstance != null)
        {
            Destroy(sMainInstance.gameObject);
        }
        var engine = Create(novel, message_presenter, "");
        sMainInstance = engine;
        return engine;
    }

    static NovelEngine Create(TextAsset novel, ISoldanexNovelMessagePresenter message_presenter, string process_id)
    {
        var go = new GameObject(string.IsNullOrEmpty(process_id) ? "NovelEngine" : "NovelEngine_" + process_id);
        var engine = go.AddComponent<NovelEngine>();
        engine.mRoot = engine;
        engine.mProcessId = process_id;
        engine.mScriptName = novel ? novel.name : "";
        engine.mScript = new KscParser(novel);
        engine.mCommands = engine.mScript.MakeCommandList();
        engine.mMessage = go.AddComponent<NovelMessage>();
        engine.mAudio = go.AddComponent<NovelAudio>();
        engine.mMessage.Init(engine, message_presenter);
        engine.mMessage.Reset();
        return engine;
    }

    public void SetNovelEventer(INovelEventer eventer)
    {
        mEventer = eventer;
    }

    public KscParser GetScript()
    {
        return mScript;
    }

    public string GetLastCommand()
    {
        return mLastCommand;
    }

    public NovelEngine GetChildProcess(string process_id)
    {
        mRoot.mChildren.TryGetValue(process_id, out var child);
        return child;
    }

    /// <summary>
    /// Starts a parallel process on a fork of this presenter (view index selects its window).
    /// </summary>
    public NovelEngine StartChildProcess(string process_id, TextAsset novel, int view_index = 0)
    {
        var presenter = mMessage.Presenter.Fork();
        presenter.SelectView(view_index);
        var child = Create(novel, presenter, process_id);
        child.mIsForkedPresenter = true;
        child.mRoot = mRoot;
        child.mEventer = mEventer;
        mRoot.mChildren[process_id] = child;
        return child;
    }

    void Start()
    {
        RunAsync().Forget();
    }

    void Update()
    {
        // Skip mode shows each message at once, which is what [nowait] asks for.
        bool is_skip = mMessage.IsNowait();
        var context = SoldanexNovelMessageOnUpdateContext.Borrow(is_skip, mIsWaitingNextPage);
        mMessage.OnPreUpdate(context);
        mMessage.MyUpdate(is_skip);
        mMessage.OnPostUpdate(context);
        context.Dispose();
    }

    void OnDestroy()
    {
        if (sMainInstance == this)
        {
            sMainInstance = null;
        }
    }

    async UniTask RunAsync()
    {
        bool is_main = string.IsNullOrEmpty(mProcessId);
        var global = GlobalBase.gi();
        if (is_main && global != null)
        {
            global.SetPlayingNovelEngine(this);
        }

        foreach (var command in mCommands)
        {
            await DoCommand(command);
        }
        if (IsReplacedOrDestroyed())
        {
            return;
        }
        enabled = false;

        if (is_main)
        {
            // Cleared before the eventer hears of the end, so it may load the next script there.
            if (sMainInstance == this)
            {
                sMainInstance = null;
            }
            global = GlobalBase.gi();
            if (global != null && global.GetPlayingNovelEngine() == this)
            {
                global.SetPlayingNovelEngine(null);
            }
            if (mEventer != null)
            {
                await mEventer.OnEndOrSuspend();
            }
        }
        else
        {
            mRoot.mChildren.Remove(mProcessId);
            if (mIsForkedPresenter)
            {
                mMessage.Presenter.Dispose();
            }
            if (mEventer != null)
            {
                await mEventer.OnSubProcessEnd(mProcessId);
            }
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// A replaced or destroyed engine runs no further command and calls no callback.
    /// </summary>
    bool IsReplacedOrDestroyed()
    {
        return this == null || (string.IsNullOrEmpty(mProcessId) && sMainInstance != this);
    }

    async UniTask DoCommand(string command)
    {
        if (IsReplacedOrDestroyed())
        {
            return;
        }
        if (mMacroBody != null && !Ksc.IsCommandNormalAndName(command, "endmacro"))
        {
            mMacroBody.Add(command);
            return;
        }
        if (Ksc.IsCommandMessageRaw(command))
        {
            mLastCommand = command;
            await ShowMessageAsync(command);
            return;
        }
        if (Ksc.IsCommandMessageLabel(command))
        {
            mLastCommand = "msg";
            // A label message reads its text from the localization table named after the script.
            await ShowMessageAsync(MyLocalize.Get(mScriptName, Ksc.CalcMessageLabel(command)));
            return;
        }
        if (!Ksc.IsCommandNormal(command))
        {
            return;
        }

        Ksc.CalcCommandNameAndAttributes(out string name, out Dictionary<string, string> attr, Ksc.UnSymbolCommand(command));
        if (name == null)
        {
            return;
        }
        mLastCommand = name;

        switch (name)
        {
            // NovelAudio
            case "playse": mAudio.DoPlaySe(attr); return;
            case "playbgm": mAudio.DoPlayBgm(attr); return;
            case "stopbgm": mAudio.DoStopBgm(attr); return;
            // NovelMessage
            case "windowvisible": await mMessage.DoWindowvisible(attr); return;
            case "show_window": await mMessage.DoShowWindow(attr); return;
            case "hide_window": await mMessage.DoHideWindow(attr); return;
            case "labelprops": mMessage.DoLabelProps(attr); return;
            case "cm": mMessage.DoCm(); return;
            case "messagese": mMessage.DoMessagese(attr); return;
            case "nowait": mMessage.DoNowait(); return;
            case "endnowait": mMessage.DoEndnowait(); return;
            case "delay": mMessage.DoDelay(attr); return;
            case "inmessagewait": mMessage.DoInmessagewait(attr); return;
            // Child process: [fork storage=script processid=id view=index]
            case "fork":
                SoldanexNovel.RequireKeys(name, attr, "storage", "processid");
                int view = 0;
                SoldanexDic.TryGetValueT(ref view, attr, "view");
                StartChildProcess(attr["processid"], SoldanexNovel.LoadScript(attr["storage"]), view);
                return;
            // Macro: [macro name=x] ... [endmacro] keeps the body; [x a=b] runs it with %a expanded.
            case "macro": mMacroBody = mMacros[attr["name"]] = new List<string>(); return;
            case "endmacro": mMacroBody = null; return;
        }

        if (mMacros.TryGetValue(name, out var body))
        {
            foreach (var body_command in body)
            {
                await DoCommand(Ksc.ExpandCommmandInMacro(body_command, attr));
            }
            return;
        }

        var callbacks = mEventer?.GetCallbacks();
        if (callbacks != null && callbacks.TryGetValue(name, out var callback))
        {
            attr["processid"] = mProcessId;
            await callback(attr);
            return;
        }

        SoldanexNovel.LogError("Unknown command [{0}]", name);
    }

    /// <summary>
    /// One message is one page: it replaces the shown text, is revealed letter by letter (Submit
    /// shows all of it), and the page waits for Submit.
    /// </summary>
    async UniTask ShowMessageAsync(string message)
    {
        message = message.Replace("\r", "");
        if (message.Trim().Length == 0)
        {
            return;
        }

        mMessage.DoCm();
        mMessage.PushMessage(message);
        if (mMessage.IsNowait())
        {
            mMessage.Presenter.ShowAll();
        }

        while (!mMessage.IsLogFullShown())
        {
            await UniTask.Yield();
            if (IsSubmitDown())
            {
                mMessage.Presenter.ShowAll();
                break;
            }
        }

        // The press that showed all does not also turn the page.
        mIsWaitingNextPage = true;
        do
        {
            await UniTask.Yield();
        } while (!IsSubmitDown());
        mIsWaitingNextPage = false;
    }

    static bool IsSubmitDown()
    {
        return MyInput.gi().GetSubmitDown();
    }
}
