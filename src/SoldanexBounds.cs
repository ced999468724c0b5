using UnityEngine;

public static class SoldanexBounds
{
    /// <summary>The smallest box holding both points.</summary>
    public static Bounds CreateFrom2Poses(Vector3 a, Vector3 b)
    {
        var min = Vector3.Min(a, b);
        var max = Vector3.Max(a, b);
        return new Bounds((min + max) * 0.5f, max - min);
    }

    /// <summary>A zero-size box at the origin, which callers read as "no bounds".</summary>
    public static Bounds Empty()
    {
        return new Bounds(Vector3.zero, Vector3.zero);
    }
}
