/*
 * Base for components that serve a loaded novel script. Subclasses supply the event callbacks, end
 * handling and the name-to-Transform lookup. This class loads the script and keeps the engine that
 * is playing. Its helpers turn a tag attribute into a scene object or component, and choose
 * between the main process and a child process. LoadNovel must run before GetProcess, because
 * GetProcess reads the engine that LoadNovel stores.
 */
#region

using System.Collections.Generic;
using Constant;
using Soldanex.Core.NovelEngine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
#endregion

public abstract class NovelEventerBase : CacheBehaviour, INovelEventer
{
    /// <summary>
    /// Set only by LoadNovel and read by PlayingNovel and GetProcess; it stays null until a novel
    /// is loaded.
    /// </summary>
    private NovelEngine mPlayingNovel;

    public abstract Dictionary<string, NovelEventCallback> GetCallbacks();

    //================================OverrideFunction
    public abstract UniRx.Async.UniTask OnEndOrSuspend();

    public virtual UniRx.Async.UniTask OnSubProcessEnd(string process_id)
    {
        /// <para>主にサブプロセス向けの関数です,サブプロセスの終了時に通知されてきます</para>
        return new UniRx.Async.UniTask();
    }

    public abstract Transform GetNovelObj(string obj_str);

    public NovelEngine PlayingNovel => mPlayingNovel;

    protected Transform GetNovelObjByKeyTrans(
        Dictionary<string, string> attr, string key)
    {
        SoldanexDic.GetValue(out string res, attr, key);
        return GetNovelObj(res);
    }

    protected T GetNovelObjByKey<T>(
        Dictionary<string, string> attr,
        string key) where T : class
    {
        // The attribute value is resolved as an object name through the subclass's GetNovelObj,
        // then component T is fetched from it; a missing object gives null silently, a missing
        // component gives null with a warning.
        var trans = GetNovelObjByKeyTrans(attr, key);
        if (trans == null)
            return null;

        var com = trans.GetComponent<T>();
        if (com == null)
        {
            SoldanexNovel.LogWarning(
                $"NovelObj[{trans.name}]にコンポーネント[{typeof(T)}]が見つからない");
            return null;
        }

        return com;
    }

    protected void RequireKeys(NovelEventCallback callback, Dictionary<string, string> attr,
        params string[] keys)
    {
        SoldanexNovel.RequireKeys(callback, attr, keys);
    }

    public virtual NovelEngine LoadNovel(TextAsset novel, ISoldanexNovelMessagePresenter message_presenter)
    {
        var loaded_novel = NovelEngine.LoadInstance(novel, message_presenter);
        loaded_novel.SetNovelEventer(this);
        // A later load replaces the stored engine, so GetProcess and PlayingNovel then refer to
        // the newly loaded script.
        mPlayingNovel = loaded_novel;
        return loaded_novel;
    }

    protected NovelEngine GetProcess(string process_id = "")
    {
        // A null or empty id means the main process, the engine stored by LoadNovel; any other id
        // is looked up as that engine's child process.
        if (string.IsNullOrEmpty(process_id))
            return mPlayingNovel;

        return mPlayingNovel.GetChildProcess(process_id);
    }

    protected static string GetProcessId(Dictionary<string, string> attr)
    {
        // Indexing throws KeyNotFoundException when there is no processid entry, so the attribute
        // must contain the key, even with an empty value.
        return attr["processid"];
    }

    protected static bool IsMainProcess(Dictionary<string, string> attr)
    {
        // An empty processid marks the main process, matching how GetProcess treats an empty id.
        return string.IsNullOrEmpty(GetProcessId(attr));
    }
}
