/// <summary>How a value moves between two keys (SoldanexAnim tangents, SoldanexMath.CalcIpLerp).</summary>
public enum eIpType
{
    Auto = 0,
    Linear = 1,
    Manual = 2,
}
