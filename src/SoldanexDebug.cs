using UnityEngine;

/// <summary>
/// Development-only logging. isDevelop gates the project's debug output; Warning logs when its
/// condition is false.
/// </summary>
public static class SoldanexDebug
{
    public static bool isDevelop = true;

    public static void Warning(bool condition, Object context, string format, params object[] args)
    {
        if (isDevelop && !condition)
        {
            Debug.LogWarningFormat(context, format, args);
        }
    }

    public static void Warning(bool condition, string format, params object[] args)
    {
        if (isDevelop && !condition)
        {
            Debug.LogWarningFormat(format, args);
        }
    }
}
