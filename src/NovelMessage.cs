/*
 * Component that forwards novel-script message commands to a message presenter and runs a
 * two-state show/hide loop for the message window. Awake adds an SmKeeperObj, whose keeper
 * GetSmKeeper exposes, and MyUpdate steps the state machine. Init must come before Reset, because
 * Reset calls the presenter and then puts the machine into the hide state. The Do methods turn tag
 * attributes into presenter calls. Nowait is only a local flag that callers read through IsNowait.
 */
using System.Collections.Generic;
using Constant;
using Soldanex.Core.NovelEngine;
using UnityEngine;

public class NovelMessage : MonoBehaviour, IUseSm
{
    /// <summary>
    /// Supplied by Init; most members dereference it, so they need Init to have run first.
    /// </summary>
    private ISoldanexNovelMessagePresenter mPresenter;

    public ISoldanexNovelMessagePresenter Presenter => mPresenter;

    /// <summary>
    /// Set by DoNowait, cleared by DoEndnowait and Reset; this class only stores it for IsNowait to
    /// report.
    /// </summary>
    private bool mIsNowait = false;

    private SmKeeperObj mSm;

    public void Awake()
    {
        // Added in Awake so the keeper exists before GetSmKeeper is asked for it.
        mSm = gameObject.AddComponent<SmKeeperObj>();
    }

    public void Init(NovelEngine engine, ISoldanexNovelMessagePresenter message_presenter)
    {
        mPresenter = message_presenter;
        mPresenter.Init();
    }

    public void Reset()
    {
        mIsNowait = false;
        mPresenter.Reset();
        // Restarts the window loop in the hide state, ExeHide, after the flag and presenter are
        // cleared.
        Sm.Set(this, ExeHide);
    }

    public void RegisterNovelMessageReceiver(IReceiveNovelMessage receiver)
    {
        mPresenter.RegisterNovelMessageReceiver(receiver);
    }

    public bool IsLogFullShown() => mPresenter.IsLogFullShown;
    public bool IsAddingMessage() => mPresenter.IsAddingMessage;
    public bool IsNowait() => mIsNowait;


    public void OnPreUpdate(SoldanexNovelMessageOnUpdateContext context)
    {
        mPresenter.OnPreUpdate(context);
        // Copies the context's skip flag onto the presenter after the presenter's own pre-update
        // step.
        mPresenter.IsSkipMode = context.IsSkipMode;
    }

    public void MyUpdate(bool isSkipMode)
    {
        Sm.Update(this);
    }

    public void OnPostUpdate(SoldanexNovelMessageOnUpdateContext context)
    {
        mPresenter.OnPostUpdate(context);
    }

    public void PushMessage(string message)
    {
        mPresenter.AppendMessage(message);
    }

    public UniRx.Async.UniTask DoWindowvisible(Dictionary<string, string> attr)
    {
        // Reads the visible attribute as a bool and returns the presenter's task, so callers can
        // await the window change.
        SoldanexDic.GetValueT(out bool flag, attr, "visible");
        return mPresenter.SetWindowVisibleAsync(flag);
    }

    /// <summary>
    /// [show_window]
    /// </summary>
    public UniRx.Async.UniTask DoShowWindow(Dictionary<string, string> attr)
    {
        return mPresenter.SetWindowVisibleAsync(true);
    }

    /// <summary>
    /// [hide_window]
    /// </summary>
    public UniRx.Async.UniTask DoHideWindow(Dictionary<string, string> attr)
    {
        return mPresenter.SetWindowVisibleAsync(false);
    }

    public void DoLabelProps(Dictionary<string, string> attr, int presenterIndex = 0)
    {
        mPresenter.SetLabelProperties(attr);
    }

    public void DoCm()
    {
        mPresenter.ClearMessage();
    }

    public void DoMessagese(Dictionary<string, string> attr, int presenterIndex = 0)
    {
        foreach (var pair in attr)
        {
            // Only the storage key matters: an empty value or non first registers null, then the
            // same value is still tried as a resource path, and a clip that loads replaces it.
            if (pair.Key == "storage")
            {
                if (pair.Value == "" || pair.Value == "non")
                {
                    mPresenter.RegisterMessageSe(null);
                }

                var audio = SoldanexResource.TryLoad<AudioClip>(pair.Value);
                if (audio)
                {
                    mPresenter.RegisterMessageSe(audio);
                }
            }
        }
    }

    public void DoNowait()
    {
        mIsNowait = true;
    }

    public void DoEndnowait()
    {
        mIsNowait = false;
    }

    /// <summary>
    /// Sets the presenter's LogSpeed directly; DoDelay calls this after parsing its attribute.
    /// </summary>
    public void DoDelayDirect(float speed)
    {
        mPresenter.LogSpeed = speed;
    }

    public void DoDelay(Dictionary<string, string> attr)
    {
        foreach (var pair in attr)
        {
            // Only a speed entry that parses as a float takes effect, e.g. speed=0.5 sets LogSpeed
            // to 0.5; other keys and unparsable values are ignored.
            if (pair.Key == "speed" && float.TryParse(pair.Value, out float delay_speed))
            {
                DoDelayDirect(delay_speed);
            }
        }
    }

    public void DoInmessagewait(Dictionary<string, string> attr)
    {
        // Passes the tag and time attributes to the presenter to register an inline wait.
        SoldanexDic.GetValueT(out float time, attr, "time");
        SoldanexDic.GetValueT(out string tag, attr, "tag");
        mPresenter.RegisterInlineWaitCommand(tag, time);
    }

    public void SetView(ISoldanexNovelMessageView view)
    {
        mPresenter.SetView(view);
    }


    public void SetViews(IEnumerable<ISoldanexNovelMessageView> views)
    {
        mPresenter.SetViews(views);
    }


    public SmKeeper GetSmKeeper()
    {
        return mSm.Get;
    }

    /// <summary>
    /// Hide state: asks the presenter for its hide-step task and whether to switch to showing. A
    /// pending task is handed to the machine with ExeShow or ExeHide as the next state. A finished
    /// task moves to ExeShow at once only when next_show is set; otherwise the state stays ExeHide.
    /// </summary>
    void ExeHide()
    {
        var task = mPresenter.OnHideUpdate(out bool next_show);
        if (!task.IsCompleted)
        {
            if (next_show)
            {
                Sm.SetTask(this, task, ExeShow);
            }
            else
            {
                Sm.SetTask(this, task, ExeHide);
            }
        }
        else if (next_show)
        {
            Sm.Set(this, ExeShow);
        }
    }

    /// <summary>
    /// Mirror of ExeHide for the shown window, with next_hide choosing the move back to ExeHide.
    /// </summary>
    void ExeShow()
    {
        var task = mPresenter.OnShowUpdate(out bool next_hide);
        if (!task.IsCompleted)
        {
            if (next_hide)
            {
                Sm.SetTask(this, task, ExeHide);
            }
            else
            {
                Sm.SetTask(this, task, ExeShow);
            }
        }
        else if (next_hide)
        {
            Sm.Set(this, ExeHide);
        }
    }
}
