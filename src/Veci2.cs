/*
 * Holds an integer grid position as x and z, with value equality, componentwise arithmetic and
 * conversions to Unity's xy-plane vectors, where z becomes y.
 */
using System;
using UnityEngine;

/// <summary>
/// Integer grid position on the x-z plane. Mapped onto the xy plane (vector3Xy, tilemap cells),
/// z stands for y.
/// </summary>
[Serializable]
public struct Veci2
{
    public int x;
    public int z;

    public Veci2(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public static Veci2 zero => new Veci2(0, 0);
    public static Veci2 one => new Veci2(1, 1);
    public static Veci2 right => new Veci2(1, 0);
    public static Veci2 forward => new Veci2(0, 1);
    /// <summary>
    /// The int math in +, - and unary - wraps on overflow in an unchecked context, so -MinValue
    /// gives MinValue again.
    /// </summary>
    public static Veci2 MinValue => new Veci2(int.MinValue, int.MinValue);
    public static Veci2 MaxValue => new Veci2(int.MaxValue, int.MaxValue);

    /// <summary>
    /// These work per axis, so Min((1,5),(3,2)) is (1,2), which equals neither input.
    /// </summary>
    public static Veci2 Min(Veci2 a, Veci2 b) => new Veci2(Math.Min(a.x, b.x), Math.Min(a.z, b.z));
    public static Veci2 Max(Veci2 a, Veci2 b) => new Veci2(Math.Max(a.x, b.x), Math.Max(a.z, b.z));

    /// <summary>A cell index (x, y) as (x, z).</summary>
    public static Veci2 MakeWithXy(Vector3Int v) => new Veci2(v.x, v.y);

    /// <summary>
    /// z goes to y, so (2,7) becomes (2,7,0).
    /// </summary>
    public Vector3 vector3Xy => new Vector3(x, z, 0);
    public Vector3Int vector3IntXy => new Vector3Int(x, z, 0);

    public static Veci2 operator +(Veci2 a, Veci2 b) => new Veci2(a.x + b.x, a.z + b.z);
    public static Veci2 operator -(Veci2 a, Veci2 b) => new Veci2(a.x - b.x, a.z - b.z);
    public static Veci2 operator -(Veci2 a) => new Veci2(-a.x, -a.z);
    public static bool operator ==(Veci2 a, Veci2 b) => a.x == b.x && a.z == b.z;
    public static bool operator !=(Veci2 a, Veci2 b) => !(a == b);

    /// <summary>
    /// Equals matches ==, and the hash combines both fields, so equal values hash alike and Veci2
    /// can key a dictionary.
    /// </summary>
    public override bool Equals(object obj) => obj is Veci2 other && this == other;
    public override int GetHashCode() => HashCode.Combine(x, z);
}
