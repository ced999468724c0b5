using UnityEngine;

/// <summary>
/// Directions on the xy plane. The four main ones run counter-clockwise from Up, so value * 90 is
/// the z rotation that turns up into that direction; the diagonals follow.
/// </summary>
public enum eDirection
{
    Up = 0,
    Left = 1,
    Down = 2,
    Right = 3,
    UpLeft = 4,
    DownLeft = 5,
    DownRight = 6,
    UpRight = 7,
}

public static class DirUtil
{
    static readonly eDirection[] cDir8 =
    {
        eDirection.Up, eDirection.UpLeft, eDirection.Left, eDirection.DownLeft,
        eDirection.Down, eDirection.DownRight, eDirection.Right, eDirection.UpRight,
    };

    /// <summary>The main direction nearest to v's x and y; a tie goes to up or down.</summary>
    public static eDirection VectorXyToDir(Vector3 v)
    {
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
        {
            return v.x > 0 ? eDirection.Right : eDirection.Left;
        }
        return v.y >= 0 ? eDirection.Up : eDirection.Down;
    }

    /// <summary>The nearest of eight directions, in 45° sectors around each.</summary>
    public static eDirection VectorXyToDir8(Vector3 v)
    {
        float from_up = SoldanexMath.Mod(Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg - 90.0f, 360.0f);
        return cDir8[Mathf.RoundToInt(from_up / 45.0f) % 8];
    }
}
