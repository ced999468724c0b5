using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component lookups with logging. The first argument is the log context; Get and GetChild log an
/// error when nothing is found, the Try forms stay silent.
/// </summary>
public static class SoldanexComp
{
    public static T Get<T>(Object context, Component target) where T : Component
    {
        var ret = TryGet<T>(context, target);
        if (ret == null)
        {
            Debug.LogErrorFormat(context, "{0}: component {1} is not found on {2}.", context, typeof(T).Name, target);
        }
        return ret;
    }

    public static T TryGet<T>(Object context, Component target) where T : Component
    {
        if (target == null)
        {
            return null;
        }
        return target.GetComponent<T>();
    }

    public static T GetChild<T>(Component parent, string path) where T : Component
    {
        var ret = TryGetChild<T>(parent, path);
        if (ret == null)
        {
            Debug.LogErrorFormat(parent, "{0}: child {1} with {2} is not found.", parent, path, typeof(T).Name);
        }
        return ret;
    }

    public static T TryGetChild<T>(Component parent, string path) where T : Component
    {
        var child = SoldanexTrans.Find(parent.transform, path);
        return TryGet<T>(parent, child);
    }

    /// <summary>
    /// Looks at start, then its parents upward; the first T found wins.
    /// </summary>
    public static T GetInParentsOrMe<T>(Object context, Component start) where T : Component
    {
        for (var trans = start != null ? start.transform : null; trans != null; trans = trans.parent)
        {
            var ret = trans.GetComponent<T>();
            if (ret != null)
            {
                return ret;
            }
        }
        Debug.LogErrorFormat(context, "{0}: component {1} is not found in parents.", context, typeof(T).Name);
        return null;
    }

    /// <summary>
    /// Exactly num children named string.Format(path_format, start_idx + i); missing ones stay null
    /// and are logged. CacheBehaviour calls this by name for IdxChilds with a positive Num.
    /// </summary>
    public static T[] GetIdxChilds<T>(Transform parent, string path_format, int num, int start_idx) where T : Component
    {
        var ret = new T[num];
        for (var i = 0; i < num; ++i)
        {
            var path = string.Format(path_format, start_idx + i);
            ret[i] = TryGetChild<T>(parent, path);
            if (ret[i] == null)
            {
                Debug.LogErrorFormat(parent, "{0}: indexed child {1} with {2} is not found.", parent, path, typeof(T).Name);
            }
        }
        return ret;
    }

    /// <summary>
    /// Children named string.Format(path_format, idx) from start_idx up to the first missing one.
    /// With need, finding none is logged. CacheBehaviour calls this by name for IdxChilds.
    /// </summary>
    public static T[] GetIdxChildsAll<T>(Transform parent, string path_format, bool need, int start_idx) where T : Component
    {
        var list = new List<T>();
        string pre_path = null;
        for (var idx = start_idx; ; ++idx)
        {
            var path = string.Format(path_format, idx);
            // A format without {0} names one child only.
            var child = path == pre_path ? null : TryGetChild<T>(parent, path);
            if (child == null)
            {
                break;
            }
            list.Add(child);
            pre_path = path;
        }
        if (need && list.Count == 0)
        {
            Debug.LogErrorFormat(parent, "{0}: no indexed child {1} with {2} is found.", parent, path_format, typeof(T).Name);
        }
        return list.ToArray();
    }
}
