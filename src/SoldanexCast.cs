using System;
using System.Globalization;

public static class SoldanexCast
{
    /// <summary>
    /// A script attribute string as T (string, number or bool). A type it cannot make or
    /// a string it cannot read throws NotSupportedException.
    /// </summary>
    public static T Parse<T>(string str)
    {
        var type = typeof(T);
        if (str == null)
        {
            return default(T);
        }
        try
        {
            return (T)Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
        {
            throw new NotSupportedException($"cannot parse \"{str}\" as {type.Name}", e);
        }
    }
}
