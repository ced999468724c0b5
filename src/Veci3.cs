/*
 * Holds an integer 3D position, rounded per axis from a Vector3, where halves go to even so 2.5
 * gives 2.
 */
using System;
using UnityEngine;

[Serializable]
public struct Veci3
{
    public int x;
    public int y;
    public int z;

    public Veci3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>Each axis rounded to the nearest integer.</summary>
    public static Veci3 Round(Vector3 v) => new Veci3(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), Mathf.RoundToInt(v.z));

    public Vector3 vector3 => new Vector3(x, y, z);
}
