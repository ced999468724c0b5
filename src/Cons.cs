/// <summary>Target platforms; localization keys may carry the name as a suffix ("title_Switch").</summary>
public enum ePlatform
{
    Standalone = 0,
}

/// <summary>Project-wide constants.</summary>
public static class Cons
{
    /// <summary>Language codes, indexed by eLanguage.</summary>
    public static readonly string[] cLangCode = { "en", "ja" };

    /// <summary>The platform this build is for.</summary>
    public const ePlatform cPlatform = ePlatform.Standalone;

    /// <summary>Tints of enabled and disabled UI widgets, as 0xRRGGBBAA.</summary>
    public const uint cUiColorEnable = 0xFFFFFFFF;
    public const uint cUiColorDisable = 0x808080FF;
}
