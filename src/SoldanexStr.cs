using System;
using UnityEngine;

public static class SoldanexStr
{
    /// <summary>Index of value among candidates; -1 (logged) when it is none of them.</summary>
    public static int GetEnumIdx(string value, params string[] candidates)
    {
        int idx = Array.IndexOf(candidates, value);
        if (idx < 0)
        {
            Debug.LogWarningFormat("\"{0}\" is not one of [{1}].", value, string.Join(",", candidates));
        }
        return idx;
    }

    /// <summary>
    /// The part after prefix, e.g. ("Novel/a/b", "Novel/") gives "a/b". Without the prefix the
    /// string is returned as is, with a warning.
    /// </summary>
    public static string GetSuffix(string str, string prefix)
    {
        if (str.StartsWith(prefix, StringComparison.Ordinal))
        {
            return str.Substring(prefix.Length);
        }
        Debug.LogWarningFormat("\"{0}\" does not start with \"{1}\".", str, prefix);
        return str;
    }

    public static bool StrHasSuffix(string str, string suffix)
    {
        return str.EndsWith(suffix, StringComparison.Ordinal);
    }

    /// <summary>The part before suffix when str ends with it, e.g. ("bgm_loop", "_loop") gives "bgm"; otherwise str.</summary>
    public static string TryGetPrefix(string str, string suffix)
    {
        if (StrHasSuffix(str, suffix))
        {
            return str.Substring(0, str.Length - suffix.Length);
        }
        return str;
    }

    /// <summary>The path without its file extension: "a/b.csv" gives "a/b".</summary>
    public static string UnExtension(string path)
    {
        int dot = path.LastIndexOf('.');
        if (dot > path.LastIndexOf('/'))
        {
            return path.Substring(0, dot);
        }
        return path;
    }
}
