/// <summary>Quality settings levels, by index in the project's quality list.</summary>
public enum eGameQualityLevel
{
    VeryLow = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    VeryHigh = 4,
    Ultra = 5,
}
