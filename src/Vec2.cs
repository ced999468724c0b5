/*
 * Serializable pair of floats taken from a Vector2 or a Vector3, dropping z; toVector3 returns z
 * as 0 through Unity's implicit Vector2 conversion.
 */
#region

using System;
using UnityEngine;

#endregion

[Serializable]
public struct Vec2
{
    [SerializeField] float x;
    [SerializeField] float y;

    public Vec2(Vector2 v)
    {
        x = v.x;
        y = v.y;
    }

    public Vec2(Vector3 v)
    {
        x = v.x;
        y = v.y;
    }


    public Vector2 toVector2 => new Vector2(x, y);
    public Vector3 toVector3 => toVector2;
}
