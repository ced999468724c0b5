using UnityEngine;

/// <summary>Cubic Bezier curve from p0 to p3, pulled toward p1 and p2.</summary>
public class Bezier
{
    public Vector3 p0;
    public Vector3 p1;
    public Vector3 p2;
    public Vector3 p3;

    public Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        this.p0 = p0;
        this.p1 = p1;
        this.p2 = p2;
        this.p3 = p3;
    }

    /// <summary>The point at t: p0 at 0, p3 at 1.</summary>
    public Vector3 GetPointAtTime(float t)
    {
        float s = 1.0f - t;
        return p0 * (s * s * s) + p1 * (3.0f * s * s * t) + p2 * (3.0f * s * t * t) + p3 * (t * t * t);
    }
}
