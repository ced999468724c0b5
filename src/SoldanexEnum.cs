using System;
using UnityEngine;

/// <summary>
/// Enum parsing by member name (exact case, no numbers). The overloads differ in what an unknown
/// name gives: false, default, a logged default, or the given fallback.
/// </summary>
public static class SoldanexEnum
{
    static bool TryParseCore<T>(string name, out T value) where T : struct, Enum
    {
        if (!string.IsNullOrEmpty(name) && Enum.IsDefined(typeof(T), name))
        {
            value = Enum.Parse<T>(name);
            return true;
        }
        value = default(T);
        return false;
    }

    /// <summary>value is set only when name is a member.</summary>
    public static bool TryParse<T>(ref T value, string name) where T : struct, Enum
    {
        if (TryParseCore(name, out T parsed))
        {
            value = parsed;
            return true;
        }
        return false;
    }

    /// <summary>An unknown name sets value to fail_value.</summary>
    public static bool TryParse<T>(ref T value, string name, T fail_value) where T : struct, Enum
    {
        if (TryParseCore(name, out T parsed))
        {
            value = parsed;
            return true;
        }
        value = fail_value;
        return false;
    }

    /// <summary>An unknown name gives default(T) (the table's dummy entry) silently.</summary>
    public static T TryParse<T>(string name) where T : struct, Enum
    {
        TryParseCore(name, out T value);
        return value;
    }

    /// <summary>An unknown name is logged and gives default(T).</summary>
    public static T Parse<T>(string name) where T : struct, Enum
    {
        if (!TryParseCore(name, out T value))
        {
            Debug.LogErrorFormat("\"{0}\" is not a member of {1}.", name, typeof(T).Name);
        }
        return value;
    }

    /// <summary>An unknown name gives fallback.</summary>
    public static T Parse<T>(string name, T fallback) where T : struct, Enum
    {
        return TryParseCore(name, out T value) ? value : fallback;
    }

    public static string ToString<T>(T value) where T : struct, Enum
    {
        return value.ToString();
    }
}
