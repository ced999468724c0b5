using System;
using UnityEngine;

/// <summary>
/// Transform helpers. Paths are '/'-separated names and may hold ".." for the parent, so the
/// Brother and Parent attributes ("../name", "../") resolve here.
/// </summary>
public static class SoldanexTrans
{
    public static Transform Find(Transform root, string path)
    {
        var trans = root;
        foreach (var name in path.Split('/'))
        {
            if (trans == null)
            {
                return null;
            }
            if (name.Length == 0)
            {
                continue;
            }
            trans = name == ".." ? trans.parent : trans.Find(name);
        }
        return trans;
    }

    /// <summary>
    /// Find for a required object: a missing one is logged as an error.
    /// </summary>
    public static Transform FindSafe(Transform root, string path)
    {
        var ret = Find(root, path);
        if (ret == null)
        {
            Debug.LogErrorFormat(root, "{0} -> {1} is not found.", root.name, path);
        }
        return ret;
    }

    public static void LocalAllIdentity(Transform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    /// <summary>
    /// Calls process on root (unless skip_root) and on every descendant, parents before children.
    /// </summary>
    public static void RecursiveProcess(Transform root, Action<Transform> process, bool skip_root)
    {
        if (!skip_root)
        {
            process(root);
        }
        for (var i = 0; i < root.childCount; ++i)
        {
            RecursiveProcess(root.GetChild(i), process, false);
        }
    }
}
